/*
 * Unlocks a permanent ability in the save data. Only POWER_AT_RUN_START is handled, by setting a
 * save flag; any other value just logs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PowerEffectUnlockAbility : PowerEffect
{
    public enum Ability
    {
        NONE, COVERS, POWER_AT_RUN_START
    }

    public Ability unlockedAbility;

    public override bool CanActivate()
    {
        bool flag;
        // CanActivate is false only once POWER_AT_RUN_START is already enabled in the save, and
        // any other ability can always activate.
        if (unlockedAbility == Ability.POWER_AT_RUN_START)
        {
            flag = Managers.S.save.enablePowerAtRunStart;
        }
        else
        {
            flag = false;
        }
        return !flag;
    }

    public override void Activate()
    {
        Action action;
        if (unlockedAbility == Ability.POWER_AT_RUN_START)
        {
            action = () =>
            {
                Managers.S.save.enablePowerAtRunStart = true;
            };
        }
        else
        {
            // NONE and COVERS reach this branch and only log a message.
            action = () =>
            {
                Debug.Log($"unknown ability : {unlockedAbility}");
            };
        }
        action();
    }

    // An unlocked ability has no levels, so upgrading changes nothing.
    public override void Upgrade()
    {
        
    }
}
