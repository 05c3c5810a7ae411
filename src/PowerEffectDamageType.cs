/*
 * Changes the current run's damage typing when a power fires. In ReplaceBaseDamage mode it
 * overwrites the run's base attack damage type. Otherwise it adds a rounded amount to a
 * per-damage-type buff table, creating the entry if it is absent. Upgrading only grows that table
 * entry by the power's rounded per-level amount, and only in AddDamage mode.
 */
using Renrovio.CoolUtils;
using UnityEngine;

public class PowerEffectDamageType : PowerEffect
{
    public enum TypeDamageUpgrade
    {
        ReplaceBaseDamage,
        AddDamage
    }

    public PowerEffect.VariableType damageTypeVariable;
    public PowerEffectDamageType.TypeDamageUpgrade upgradeType;
    public PowerEffect.Variable value;

    public override bool CanActivate()
    {
        return true;
    }

    public override void Activate()
    {
        if (upgradeType == PowerEffectDamageType.TypeDamageUpgrade.ReplaceBaseDamage)
        {
            Managers.S.currentRun.attackBaseDamageType = damageTypeVariable.GetValue(power);
        }
        else
        {
            // An existing buff stacks, so a stored 3 plus a value of 2 becomes 5.
            if (Managers.S.currentRun.damageTypeBuffs.TryGetValue(damageTypeVariable.GetValue(power), out int value))
            {
                value = value + MathUtils.Round(this.value.GetValue(power));
                Managers.S.currentRun.damageTypeBuffs[damageTypeVariable.GetValue(power)] = value;
            }
            else
            {
                Managers.S.currentRun.damageTypeBuffs.TryAdd(damageTypeVariable.GetValue(power), MathUtils.Round(this.value.GetValue(power)));
            }
        }
    }

    public override void Upgrade()
    {
        // A ReplaceBaseDamage effect has no amount to scale, so upgrading it does nothing.
        if (upgradeType == PowerEffectDamageType.TypeDamageUpgrade.AddDamage)
        {
            if (Managers.S.currentRun.damageTypeBuffs.TryGetValue(damageTypeVariable.GetValue(power), out int value))
            {
                value = value + MathUtils.Round(power.xPerLevel);
                Managers.S.currentRun.damageTypeBuffs[damageTypeVariable.GetValue(power)] = value;
            }
            else
            {
                Managers.S.currentRun.damageTypeBuffs.TryAdd(damageTypeVariable.GetValue(power), MathUtils.Round(power.xPerLevel));
            }
        }
    }
}
