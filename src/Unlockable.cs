/*
 * Shows one of two objects depending on whether a save-based condition marks this spot as locked.
 * UpdateVisible recomputes the state and can be called again after the save changes.
 */
using UnityEngine;

public class Unlockable : MonoBehaviour
{
    public UnlockCondition unlockCondition;
    public GameObject disableIfLocked, disableIfUnlocked;

    public enum UnlockCondition
    {
        None,
        AltarMango,
        SmugglerMango,
        WeaponUnlock,
        RedPortals,
        WeaponUpgrades,
        WeaponOfChoice,
     }

    public void Start()
    {
        UpdateVisible();
    }

    public void UpdateVisible()
    {
        bool isLocked;
        // None and RedPortals have no case and fall to default, so they never lock. The mango
        // cases lock only when the save value is above 0 and the current level has not taken a
        // mango.
        switch (unlockCondition)
        {
            case UnlockCondition.AltarMango:
                isLocked = Managers.S.save.altarMango > 0 && !Managers.S.currentRun.currentLevelTookMango;
                break;
            case UnlockCondition.SmugglerMango:
                isLocked = Managers.S.save.smugglerMango > 0 && !Managers.S.currentRun.currentLevelTookMango;
                break;
            case UnlockCondition.WeaponUnlock:
                isLocked = Managers.S.save.unlockWeapons > 0;
                break;
            case UnlockCondition.WeaponUpgrades:
                isLocked = Managers.S.save.unlockWeaponUpgrades > 0;
                break;
            case UnlockCondition.WeaponOfChoice:
                isLocked = Managers.S.save.weaponCristalBuffChance > 0;
                break;
            default:
                isLocked = false;
                break;
        }

        // Unassigned references are skipped. disableIfLocked ends active exactly when isLocked is
        // true, and disableIfUnlocked when it is false.
        if (disableIfLocked)
            disableIfLocked.SetActive(isLocked);

        if (disableIfUnlocked)
            disableIfUnlocked.SetActive(!isLocked);
    }
}
