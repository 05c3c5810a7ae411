/*
 * Applies a power by changing either a basic unit stat for one team or an advanced stat, with
 * isBasicStat picking the branch. Basic stats are checked against the global min and max stat
 * tables before activation. They are then stored as permanent save modifiers for Upgrade-type
 * powers or as run modifiers otherwise, and are also applied to units already on the board.
 * Advanced stats go to named save fields or weapon levels, and any other goes to the current run's
 * advanced-stat table, which code such as Orb reads with GetAdvancedStat. Activate adds the full
 * amount and Upgrade adds the per-level amount through the same paths.
 */
using Renrovio.CoolUtils;
using System.Linq;
using UnityEngine;

public class PowerEffectChangeStat : PowerEffect {
    
    // Kinda hardcoded, here because, eventually we will change how stats are added to 1 single dictionary for adv stats,
    // making the difference between basic and advanced stats obsolete
    public bool isBasicStat;
    /// <summary>
    /// Values with no case in ActivateAdvancedStat, such as OrbDamage or BleedChance, are stored
    /// per run through AddAdvancedStat.
    /// </summary>
    public enum AdvancedStat {
        None,
        EndOfMapRegen,
        DoublePearlChance,
        PowerReroll,
        PowerSkipGold,
        MarkDamage,
        BossDamage,
        StunChance,
        DamageToAdjacent,
        DamageIfLowHealth,
        DamageToEnemiesBehind,
        BleedDamage,
        BleedChance,
        DamageFromCover,
        HealOnHit,
        CanChain,
        TempDamageOnTwoComboChain,
        CoinsOnTwoComboChain,
        HealthOnThreeComboChain,
        OrbDamage,
        HealthOnPickUpOrb,
        StunWithOrb,
        DamageToFlanking,
        PrecisionIfFlanking,
        PrecisionIfCovered,
        GoldOnKillFlanking,
        FlankingMeleeBonusDamage,
        FlankingSelfExposedBonusDamage,
        FlankingSelfCoveredBonusDamage,
        InterruptStun,
        GoldOnInterrupt,
        DamageOnStun,
        InterruptGroupStun,
        InterruptChainBonus,
        MaxOwlCount,
        TurretExposedMultiplier,
        TurretPrecision,
        TurretHeal,
        TurretDestruction,
        CoinsAtRunStart,
        ExtraMerchantSlots,
        EnemiesDropCritBuff,
        EnemiesDropSpeedBuff,
        EnemiesDropDamageBuff,
        MovementDamageBuff,
        FullMovementPrecisionBuff,
        MovementContactDamageBuff,
        MovementCoverBuff,
        LinkMark,
        LinkMarkCritical,
        LinkMarkVisibleBonus,
        LinkMarkFullBonus,
        LinkMarkPrecisionDebuff,
        Destruction,
        DestructionSurpriseAttack,
        DestructionMovement,
        DestructionAdrenaline,
        DestructionVengeance,
        MovementContactPlayAgain,
        LinkMarkFlatDamage,
        LinkMarkPercentPropagation,
        CoinLootPercent,
        FragmentLootPercent,
        MangoLootPercent,
        UnlockWeapons,
        CollisionDamage,
        FreezeDuration,
        ShieldDuration,
        ExplosionRadius,
        ExplosionDamage,
        LightningBoltDamage,
        LightningBoltChainChance,
        EvasionPercent,
        EvasionDuration,
        FreeReroll,
        MangoMoreHealChance,
        FullHealAfterSecretLevel,
        SmugglerDiscountPercent,
        RarePowerChance,
        EpicPowerChance,
        RareScrollChance,
        EpicScrollChance,
        WeaponCristalBuffChance,
        WeaponCristalBuffDamage,
        ChallengePortalUnlocked,
        LevelUpMediumCoinCollectibleChance,
        LevelUpBigCoinCollectibleChance,
        LevelUpBigCristalCollectibleOnBossChance,
        LevelUpMediumMangoCollectibleChance,
        LevelUpBigMangoCollectibleChance,
        SmugglerMango,
        AltarMango,
        UnlockSkins,
        UnlockWeaponUpgrades,
        SmugglerDiscountFlat,
        LevelUpMediumCrystalCollectibleChance,
        LevelUpBigCrystalCollectibleChance,
        AddPushDistance,
        RevolverUpgrade,
        CrossbowUpgrade,
        RifleUpgrade,
        SwordUpgrade,
        ThrowingKnifeUpgrade,
        WinchesterUpgrade,
    }
    /// <summary>
    /// Resolved at activation into amount; for basic stats it is also the change tested in
    /// CanActivate.
    /// </summary>
    public Variable value;
    public AdvancedStat advancedStat;
    public UnitStats.Name basicStat;
    public UnitData.Team target;
    /// <summary>
    /// Rounded values taken in Activate: amount from value, amountPerLevel from the power's
    /// xPerLevel.
    /// </summary>
    [HideInInspector]
    public int amount;
    [HideInInspector]
    public int amountPerLevel;

    /// <summary>
    /// Advanced stats always pass. For a basic stat, every unit on the target team must stay within
    /// the min and max tables once the value is added, e.g. a stat of 4 plus 2 against a max of 5
    /// fails. A team with no units passes, because All is true on an empty sequence.
    /// </summary>
    public override bool CanActivate() {
        return !isBasicStat || Managers.U.units.Where(u => u.data.team == target)
            .Select(u => u.GetStat(basicStat).value + value.GetValue(power))
            .All(i => Managers.U.data.minStats.GetStat(basicStat) <= i && i <= Managers.U.data.maxStats.GetStat(basicStat));
    }

    public override void Activate() {
        // Upgrade reads the amountPerLevel set here, so Activate must run before an upgrade adds
        // anything.
        amount = value.GetValue(power).Round();
        amountPerLevel = power.xPerLevel.Round();
        if (isBasicStat) {
            // Upgrade-type powers persist in the save; any other type lasts only for the run.
            if(power.type == Power.Type.Upgrade)
                ActivatePermanentBasicStat();
            else
                ActivateTemporaryBasicStat();
        }
        else {
            ActivateAdvancedStat();
            SetTypeDamageForStat();
            // Prices are reloaded after every advanced-stat change, whichever stat it was.
            Managers.UI.inRunMerchant.ReloadPrices();
        }
    }
    
    /// <summary>
    /// Same routing as Activate, but it adds amountPerLevel instead of amount.
    /// </summary>
    public override void Upgrade() {
        if (isBasicStat) {
            if(power.type == Power.Type.Upgrade)
                ActivatePermanentBasicStat(true);
            else
                ActivateTemporaryBasicStat(true);
        }
        else {
            ActivateAdvancedStat(true);
            SetTypeDamageForStat();
            Managers.UI.inRunMerchant.ReloadPrices();
        }
    }

    public void SetTypeDamageForStat() {
        // TryAdd keeps the first damage type recorded for a stat; later powers on the same stat do
        // not overwrite it.
        Managers.S.currentRun.powerDamageType.TryAdd(advancedStat, power.damageType);
    }

    public void ActivateTemporaryBasicStat(bool isUpgrade = false) {
        var currValue = isUpgrade ? amountPerLevel : amount;
        // The modifier goes into the run's list and is also added directly to each unit of the
        // target team now on the board.
        Managers.S.currentRun.temporaryStatModifiers.Add(new Save.TeamModifier(target, basicStat, currValue));
        Managers.U.units.Where(u => u.data.team == target)
            .ForEach(u => {
                u.GetStat(basicStat).AddThisRun(currValue, StatModifier.SourceType.RELIC);
                if (basicStat == UnitStats.Name.MaxHealth) {
                    // Increase current health in line with increasing max health
                    u.PostIncreaseMaxHealth(currValue);
                }
            });    
    }

    public void ActivatePermanentBasicStat(bool isUpgrade = false) {
        var currValue = isUpgrade ? amountPerLevel : amount;
        // Mirrors the temporary path but records in the save's permanent list and adds with
        // AddPermanent.
        Managers.S.save.permanentStatModifiers.Add(new Save.TeamModifier(target, basicStat, currValue));
        Managers.U.units.Where(u => u.data.team == target)
                .ForEach(u => {
                    u.GetStat(basicStat).AddPermanent(currValue, StatModifier.SourceType.RELIC);
                    if (basicStat == UnitStats.Name.MaxHealth) {
                        // A permanent max health raise refills current health to the new maximum,
                        // truncated by the int cast. The temporary path passes only the increase
                        // to PostIncreaseMaxHealth.
                        u.currentHealth = (int)u.maxHealth;
                    }
                });
    }

    public void IncrementWeaponLevel(Power.WeaponType type) {
        // TryAdd starts a missing weapon at level 1, and an existing entry goes up by one, e.g. 2
        // becomes 3.
        if (!Managers.S.save.weaponLevel.TryAdd(type, 1))
            Managers.S.save.weaponLevel[type] += 1;
    }
    
    
    public void ActivateAdvancedStat(bool isUpgrade = false) {
        // Each case builds a delegate that applies the integer to its target: listed stats add to
        // save fields or drop-rate percents, the six weapon upgrades ignore the integer and raise
        // that weapon's level by exactly one, and the default sends the stat to the current run.
        var fun = advancedStat switch {
            AdvancedStat.EndOfMapRegen => new System.Action<int> (i => Managers.S.save.endOfMapRegen += i),

            AdvancedStat.PowerReroll => new System.Action<int> (i => Managers.S.save.powerRerolls += i),
            AdvancedStat.PowerSkipGold => new System.Action<int> (i => Managers.S.save.powerSkipGold += i),

            AdvancedStat.CoinsAtRunStart => new System.Action<int>(i => Managers.S.save.coinsAtRunStart += i),
            AdvancedStat.ExtraMerchantSlots => new System.Action<int>(i => Managers.S.save.extraMerchantSlots += i),
            AdvancedStat.CoinLootPercent => new System.Action<int>(i => Managers.S.save.AddDropRatePercent(RewardSpawner.Reward.Coins,i)),
            AdvancedStat.FragmentLootPercent => new System.Action<int>(i => Managers.S.save.AddDropRatePercent(RewardSpawner.Reward.MoonShards,i)),
            AdvancedStat.MangoLootPercent => new System.Action<int>(i => Managers.S.save.AddDropRatePercent(RewardSpawner.Reward.HealthPack, i)),
            
            
            AdvancedStat.UnlockWeapons => new System.Action<int>(i => Managers.S.save.unlockWeapons += i),
            AdvancedStat.SmugglerDiscountPercent => new System.Action<int>(i => Managers.S.save.smugglerDiscountPercent += i),
            AdvancedStat.RarePowerChance => new System.Action<int>(i => Managers.S.save.rarePowerChance += i),
            AdvancedStat.EpicPowerChance => new System.Action<int>(i => Managers.S.save.epicPowerChance += i),
            AdvancedStat.WeaponCristalBuffChance => new System.Action<int>(i => Managers.S.save.weaponCristalBuffChance += i),
            AdvancedStat.WeaponCristalBuffDamage =>  new System.Action<int>(i => Managers.S.save.weaponCristalBuffDamage += i),
            AdvancedStat.ChallengePortalUnlocked => new System.Action<int>(i => Managers.S.save.challengePortalUnlocked += i),
            AdvancedStat.LevelUpMediumCoinCollectibleChance => new System.Action<int>(i => Managers.S.save.levelUpMediumCoinCollectibleChance += i),
            AdvancedStat.LevelUpBigCoinCollectibleChance => new System.Action<int>(i => Managers.S.save.levelUpBigCoinCollectibleChance += i),
            AdvancedStat.LevelUpBigCristalCollectibleOnBossChance => new System.Action<int>(i => Managers.S.save.levelUpBigCristalCollectibleOnBossChance += i),
            AdvancedStat.LevelUpMediumMangoCollectibleChance => new System.Action<int>(i => Managers.S.save.levelUpMediumMangoCollectibleChance += i),
            AdvancedStat.LevelUpBigMangoCollectibleChance => new System.Action<int>(i => Managers.S.save.levelUpBigMangoCollectibleChance += i),
            AdvancedStat.SmugglerMango => new System.Action<int>(i => Managers.S.save.smugglerMango += i),
            AdvancedStat.AltarMango => new System.Action<int>(i => Managers.S.save.altarMango += i),

            AdvancedStat.UnlockSkins => new System.Action<int>(i => Managers.S.save.unlockSkins += i),

            AdvancedStat.UnlockWeaponUpgrades => new System.Action<int>(i => Managers.S.save.unlockWeaponUpgrades += i),
            AdvancedStat.LevelUpMediumCrystalCollectibleChance => new System.Action<int>(i => Managers.S.save.levelUpMediumCrystalCollectibleChance += i),
            AdvancedStat.LevelUpBigCrystalCollectibleChance => new System.Action<int>(i => Managers.S.save.levelUpBigCrystalCollectibleChance += i),
            AdvancedStat.RevolverUpgrade => new System.Action<int>(i => IncrementWeaponLevel(Power.WeaponType.Revolver)),
            AdvancedStat.CrossbowUpgrade => new System.Action<int>(i => IncrementWeaponLevel(Power.WeaponType.Crossbow)),
            AdvancedStat.RifleUpgrade => new System.Action<int>(i => IncrementWeaponLevel(Power.WeaponType.Rifle)),
            AdvancedStat.SwordUpgrade => new System.Action<int>(i => IncrementWeaponLevel(Power.WeaponType.Sword)),
            AdvancedStat.ThrowingKnifeUpgrade => new System.Action<int>(i => IncrementWeaponLevel(Power.WeaponType.ThrowingKnife)),
            AdvancedStat.WinchesterUpgrade => new System.Action<int>(i => IncrementWeaponLevel(Power.WeaponType.Winchester)),
            _ => new System.Action<int>(i => Managers.S.currentRun.AddAdvancedStat(advancedStat, i))
        };
        
        // On activation the integer is amount, on upgrade amountPerLevel, e.g. amount 10 and
        // xPerLevel 2.4 add 10 first and 2 on each upgrade.
        fun.Invoke(isUpgrade ? amountPerLevel : amount);
    }
}
