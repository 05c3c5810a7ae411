/*
 * Serializable state of one run: progress, rewards, coins, owned powers and the stats derived from
 * them, damage types, cached selections and mixed bags. The constructor allocates the collections,
 * loads default advanced stats and marks the run initialized. ClearPowers puts the power-related
 * state back to those defaults and re-initializes the hero's stats if a hero exists. Level
 * progress, coins and caches are not touched by it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;


[System.Serializable]
public class RunSave
{
    [HideInInspector]
    public bool isInitialized;

    public bool editLevels;
    public int currentRoom;
    public bool currentlyInChallengeArea;
    public string currentLevel;
    public string currentVariant;
    public List<string> seenLevels;

    public bool isTutorialRun;

    public int ascensionLevel;

    public RewardSpawner.Reward nextLevelReward;

    public bool editStats;
    public int usedRerolls;
    public int lostHp;

    public int coins;
    public List<Save.TeamModifier> temporaryStatModifiers;

    /// <summary>
    /// SerializeField makes Unity serialize this private list.
    /// </summary>
    [SerializeField]
    List<string> _availablePowers;

    public List<RewardSpawner.Reward> currentRewardBag;

    public bool usedLastChanceShield;

    public bool editPowers;

    public Dictionary<PowerEffectChangeStat.AdvancedStat, int> advancedStats;

    public List<ConditionalTriggerPower> conditionalTriggers;
    public List<ConditionalEffectPower> conditionalBonus;

    public Dictionary<PowerEffectChangeStat.AdvancedStat, string> powerDamageType;
    public Dictionary<string, int> damageTypeBuffs;
    public string attackBaseDamageType;

    public List<string> powerUnlockedTags;

    public Dictionary<string, Power.PowerQuality> cachedPowerSelection;
    public List<UniversalMerchantOpener.PowerItemData> cachedMerchantItems;
    public int cachedUsedRerolls;

    public bool currWeaponUsesAmmo;
    public int currAmmoMax;
    public Power.WeaponType unlockedWeapon;

    public bool currentLevelIsWin;
    public bool currentLevelIsLose;
    public bool currentLevelTookMango;

    public Dictionary<RewardSpawner.Reward, List<int>> enemyLootMixedBags;
    public Dictionary<string, List<int>> enemyPowerupLootMixedBags;
    public List<Power.PowerQuality> powerRarityMixedBag;

    public Achievements achievements;
    public RunAnalyticsSave analytics;

    /// <summary>
    /// TryAdd inserts the value when the stat is absent; otherwise the value is added to the
    /// current one. Example: CollisionDamage defaults to 5, so adding 2 gives 7.
    /// </summary>
    public void AddAdvancedStat(PowerEffectChangeStat.AdvancedStat stat, int value)
    {
        if (!advancedStats.TryAdd(stat, value))
            advancedStats[stat] += value;
    }

    /// <summary>
    /// A stat with no entry reads as 0.
    /// </summary>
    public int GetAdvancedStat(PowerEffectChangeStat.AdvancedStat stat)
    {
        if (!advancedStats.ContainsKey(stat))
            return 0;
        return advancedStats[stat];
    }

    /// <summary>
    /// A stat with no damage-type entry reads as "base".
    /// </summary>
    public string GetDamageType(PowerEffectChangeStat.AdvancedStat stat)
    {
        if (!powerDamageType.ContainsKey(stat))
            return "base";
        return powerDamageType[stat];
    }

    /// <summary>
    /// SetDefaultAdvancedStatsValues replaces advancedStats with a new dictionary. Anything still
    /// holding the old dictionary keeps the emptied one. InitStats runs last so the hero's stats
    /// are rebuilt from the reset values.
    /// </summary>
    public void ClearPowers()
    {
        powers.Clear();
        advancedStats.Clear();
        SetDefaultAdvancedStatsValues();
        conditionalTriggers.Clear();
        conditionalBonus.Clear();
        powerDamageType.Clear();
        damageTypeBuffs.Clear();
        attackBaseDamageType = "";
        temporaryStatModifiers.Clear();
        if (Managers.HERO != null)
        {
            Managers.HERO.InitStats();
        }
    }

    public Dictionary<string, Save.PowerData> powers = new Dictionary<string, Save.PowerData>();

    /// <summary>
    /// An entry whose level is 0 or below counts as not owned.
    /// </summary>
    public bool HasPower(string powerName)
    {
        return powers.ContainsKey(powerName) && powers[powerName].level > 0;
    }

    /// <summary>
    /// Builds a new dictionary rather than filling the current one. Eight stats get starting
    /// values, for example EvasionPercent 50 and ExplosionRadius 2.
    /// </summary>
    private void SetDefaultAdvancedStatsValues()
    {
        advancedStats = new Dictionary<PowerEffectChangeStat.AdvancedStat, int>();
        advancedStats.Add(PowerEffectChangeStat.AdvancedStat.LightningBoltDamage, 4);
        advancedStats.Add(PowerEffectChangeStat.AdvancedStat.CollisionDamage, 5);
        advancedStats.Add(PowerEffectChangeStat.AdvancedStat.EvasionDuration, 1);
        advancedStats.Add(PowerEffectChangeStat.AdvancedStat.EvasionPercent, 50);
        advancedStats.Add(PowerEffectChangeStat.AdvancedStat.ShieldDuration, 2);
        advancedStats.Add(PowerEffectChangeStat.AdvancedStat.FreezeDuration, 2);
        advancedStats.Add(PowerEffectChangeStat.AdvancedStat.ExplosionDamage, 5);
        advancedStats.Add(PowerEffectChangeStat.AdvancedStat.ExplosionRadius, 2);
    }

    /// <summary>
    /// The nested collections of achievements are allocated here too. isInitialized is set only
    /// after everything else is in place.
    /// </summary>
    public RunSave()
    {
        seenLevels = new List<string>();
        damageTypeBuffs = new Dictionary<string, int> ();
        attackBaseDamageType = "base";
        powerDamageType = new Dictionary<PowerEffectChangeStat.AdvancedStat, string>();
        SetDefaultAdvancedStatsValues();
        temporaryStatModifiers = new List<Save.TeamModifier>();
        conditionalTriggers = new List<ConditionalTriggerPower>();
        conditionalBonus = new List<ConditionalEffectPower>();
        _availablePowers = new List<string>();
        powerUnlockedTags = new List<string>();

        currentRewardBag = new List<RewardSpawner.Reward>();
        achievements = new Achievements();
        achievements.milestoneTags = new List<string>();
        achievements.achievements = new Dictionary<Achievements.Type, int>();
        analytics = new RunAnalyticsSave();

        cachedPowerSelection = new Dictionary<string, Power.PowerQuality>();
        unlockedWeapon = Power.WeaponType.None;
        
        enemyLootMixedBags = new();
        enemyPowerupLootMixedBags = new();
        powerRarityMixedBag = new();
        
        isInitialized = true;
    }
}
