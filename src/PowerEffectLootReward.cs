/*
 * Raises a saved drop-rate percentage for the named power-up reward. Activation adds dropsPerLevel
 * and each upgrade adds the power's xPerLevel, both scaled by 100, so 0.05 becomes 5.
 */
using UnityEngine;

public class PowerEffectLootReward : PowerEffect
{
    public string powerUpReward;
    public float dropsPerLevel;

    public override bool CanActivate()
    {
        return true;
    }

    public override void Activate()
    {
        Managers.S.save.AddDropRatePercentPowerUp(powerUpReward, dropsPerLevel * 100f);

    }

    public override void Upgrade()
    {
        Managers.S.save.AddDropRatePercentPowerUp(powerUpReward, power.xPerLevel * 100f);
    }

}
