/*
 * Holds the persistent player profile: currencies, permanent hub-upgrade values, drop rates,
 * per-power progress, lifetime achievements and the current run. The constructor creates the lists
 * and dictionaries before any load, except dropRates, which the two AddDropRate methods create on
 * first use. RecomputeAllHubUpgrades zeroes every upgrade-derived field and rebuilds drop rates
 * from the base table through those Add methods. It then lets each upgrade with a level above zero
 * reapply itself, and finally refills hero health and refreshes the HUD. Fields tagged
 * ES3NonSerializable are not written to the save file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using Steamworks;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class Save
{
    /// <summary>
    /// Not written to the save file because of ES3NonSerializable.
    /// </summary>
    [ES3NonSerializable] 
    public bool editGeneral;
    public int moonShards; //currency 1
    public int bossSouls; //currency 2
    
    //UPGRADES PERMANENTS
    public List<TeamModifier> permanentStatModifiers;
    
    public List<string> seenLevelsLastRun;
    
    public List<string> lastPlayedPowers;
    
    public List<string> skinsFound;
    
    //meta
    public List<string> playedDialogues;
    
    /// <summary>
    /// Each entry's dropsPerLevel is stored as a fraction: the Add methods divide their percent
    /// argument by 100, so adding 25 twice yields 0.5.
    /// </summary>
    public List<LootData> dropRates;

    public ProcDifRoom.DifficultyValue currentDifficulty;

    public List<string> bugReportDatetimes;
    public bool lastRunWasVictory;

    public string currentSkin;
    public Power.WeaponType currentFavoriteWeapon;
    
    public Power.WeaponType lastRunWeapon;
    public Power.WeaponType lastRunUnlockedWeapon;
    
    public int previousCalamity;
    
    /// <summary>
    /// Not written to the save file because of ES3NonSerializable.
    /// </summary>
    [ES3NonSerializable] 
    public bool editUpgrades;

    public int purchasedUpgrades;
    
    public bool enablePowerAtRunStart;
    public int endOfMapRegen;
    public int powerRerolls;
    /// <summary>
    /// Unity's FormerlySerializedAs lets data serialized under the name powerSacrificeRegen load
    /// into this field.
    /// </summary>
    [FormerlySerializedAs("powerSacrificeRegen")]
    public int powerSkipGold;
    public int coinsAtRunStart;
    public int extraMerchantSlots;
    public int unlockWeapons;
    public List<string> unlockedTags;
    
    public int rarePowerChance;
    public int epicPowerChance;
    public int weaponCristalBuffChance;
    public int weaponCristalBuffDamage;

    public int challengePortalUnlocked;
    
    public int levelUpMediumCoinCollectibleChance;
    public int levelUpBigCoinCollectibleChance;
    public int levelUpMediumCrystalCollectibleChance;

    public int levelUpBigCrystalCollectibleChance;
    public int levelUpBigCristalCollectibleOnBossChance;
    public int levelUpMediumMangoCollectibleChance;
    public int levelUpBigMangoCollectibleChance;

    public int smugglerMango;
    public int altarMango;

    public int unlockSkins;

    public int smugglerDiscountPercent;
    public int unlockWeaponUpgrades;
    /// <summary>
    /// Cleared by RecomputeAllHubUpgrades and refilled only by the upgrades it reactivates.
    /// </summary>
    public Dictionary<Power.WeaponType, int> weaponLevel;

    public Dictionary<string, Power.PowerQuality> _cachedWeaponSelection;
    
    //LIFETIME REVIEW
    public Achievements lifetimeAchievements;
    
    public CheatSave cheats;
    public RunSave currentRun;

    /// <summary>
    /// Creates the dictionary on first read if it is null, so callers never receive null.
    /// </summary>
    public Dictionary<string, Power.PowerQuality> cachedWeaponSelection => _cachedWeaponSelection ?? (_cachedWeaponSelection = new Dictionary<string, Power.PowerQuality>());
    /// <summary>
    /// Null when there is no current run; the dictionary belongs to the run, not to the profile.
    /// </summary>
    public Dictionary<string, Power.PowerQuality> cachedPowerSelection => currentRun?.cachedPowerSelection;

    private string _playerId = null;
    /// <summary>
    /// Assigns a new GUID string the first time it is read while empty, then returns that same
    /// value for this instance.
    /// </summary>
    public string playerId => !string.IsNullOrEmpty(_playerId) ? _playerId : _playerId = Guid.NewGuid().ToString();

    /// <summary>
    /// Looks up the entry that is both a PowerUp reward and has this id, creating one at zero if
    /// absent. Passing 50 adds 0.5 drops per level.
    /// </summary>
    public void AddDropRatePercentPowerUp(string powerUpID,float dropsPerLevel)
    {
        dropRates ??= new List<LootData>();
        LootData loot = dropRates.FirstOrDefault(ld => ld.rewardType == RewardSpawner.Reward.PowerUp && powerUpID == ld.powerUp);
        if (loot == null)
        {
            loot = new LootData(RewardSpawner.Reward.PowerUp,0,powerUpID);
            dropRates.Add(loot);
        }
        loot.dropsPerLevel += dropsPerLevel/100f;
    }
    /// <summary>
    /// Matches on reward type alone, so each reward type is meant to keep a single entry; new
    /// entries get an empty power-up id.
    /// </summary>
    public void AddDropRatePercent(RewardSpawner.Reward reward,float dropsPerLevel)
    {
        dropRates ??= new List<LootData>();
        LootData loot = dropRates.FirstOrDefault(ld => ld.rewardType == reward);
        if (loot == null)
        {
            loot = new LootData(reward,0,"");
            dropRates.Add(loot);
        }
        loot.dropsPerLevel += dropsPerLevel/100f;
    }
    
    
    /// <summary>
    /// Every derived value is reset before upgrades reapply, so reapplying adds to zero instead of
    /// stacking on the previous totals.
    /// </summary>
    public void RecomputeAllHubUpgrades()
    {
        permanentStatModifiers.Clear();
        
        enablePowerAtRunStart = false;
    
        endOfMapRegen = 0;
        powerRerolls = 0;
        powerSkipGold = 0;
        coinsAtRunStart = 0;
        extraMerchantSlots = 0;
        unlockWeapons = 0;
        unlockedTags.Clear();
        
        rarePowerChance = 0;
        epicPowerChance = 0;
        weaponCristalBuffChance = 0;
        weaponCristalBuffDamage = 0;

        challengePortalUnlocked = 0;
        
        levelUpMediumCoinCollectibleChance = 0;
        levelUpBigCoinCollectibleChance = 0;
        levelUpMediumCrystalCollectibleChance = 0;

        levelUpBigCrystalCollectibleChance = 0;
        levelUpBigCristalCollectibleOnBossChance = 0;
        levelUpMediumMangoCollectibleChance = 0;
        levelUpBigMangoCollectibleChance = 0;

        smugglerMango = 0;
        altarMango = 0;
        
        unlockSkins = 0;

        smugglerDiscountPercent = 0;
        unlockWeaponUpgrades = 0;
        weaponLevel.Clear();
        
        dropRates?.Clear(); // created lazily by the Add methods
        // Base rates are stored as fractions, so they are multiplied by 100 here to undo the Add
        // methods' division: 0.2 becomes 20, which is stored back as 0.2.
        Managers.U.data.baseDropRates.ForEach(ld =>{
            if(ld.rewardType == RewardSpawner.Reward.PowerUp)
                AddDropRatePercentPowerUp(ld.powerUp,ld.dropsPerLevel*100);
            else
                AddDropRatePercent(ld.rewardType,ld.dropsPerLevel*100);
            
        });

        // Upgrades at level zero contribute nothing. The others write into the fields that were
        // just zeroed.
        Managers.L.data.allUpgrades.ForEach(p =>
        {
            if (p.save.level > 0)
                p.ReactivateUpgrade();
        });
        
        Managers.L.data.allWeaponUpgrades.ForEach(p =>
        {
            if (p.save.level > 0)
                p.ReactivateUpgrade();
        });

        // Runs after all upgrades are reapplied, so health is set to the resulting maxHealth
        // before the HUD redraws.
        Managers.HERO.SetHealth((int)Managers.HERO.maxHealth, false);
        Managers.UI.hUD.UpdateStats();
    }

    /// <summary>
    /// A single stat change for one team. The empty constructor lets a serializer create the object
    /// before filling its fields.
    /// </summary>
    [Serializable]
    public class TeamModifier{
        public UnitData.Team team;
        public UnitStats.Name stat;
        public float value;

        public TeamModifier()
        {
        }
        public TeamModifier(UnitData.Team team, UnitStats.Name stat, float value)
        {
            this.team = team;
            this.stat = stat;
            this.value = value;
        }
    }
    
    /// <summary>
    /// Per-power progress record, stored in powers under the power's string key.
    /// </summary>
    [Serializable]
    public class PowerData
    {
        public bool seenInGame;
        public bool seenInShop;
        public bool usedOnce;
        public int level;

        public PowerData()
        {
            
        }
        public PowerData(bool seenInGame, bool seenInShop, bool usedOnce, int level)
        {
            this.seenInGame = seenInGame;
            this.seenInShop = seenInShop;
            this.usedOnce = usedOnce;
            this.level = level;
        }
    }
    public Dictionary<String, PowerData> powers = new Dictionary<String, PowerData>();

    /// <summary>
    /// Creates empty collections so a fresh profile can be used or loaded into at once. The
    /// last-run weapons start at None.
    /// </summary>
    public Save()
    {
        seenLevelsLastRun = new List<string>();
        unlockedTags = new List<string>();
        lifetimeAchievements = new Achievements();
        playedDialogues = new List<string>();
        lifetimeAchievements.milestoneTags = new List<string>();
        lifetimeAchievements.achievements = new Dictionary<Achievements.Type, int>();
        permanentStatModifiers = new List<TeamModifier>();
        lastPlayedPowers = new List<string>();
        currentRun = new RunSave();
        bugReportDatetimes = new List<string>();
        cheats = new CheatSave();
        skinsFound = new List<string>();
        weaponLevel = new Dictionary<Power.WeaponType, int>();
        lastRunWeapon = Power.WeaponType.None;
        lastRunUnlockedWeapon = Power.WeaponType.None;
        
        _cachedWeaponSelection = new Dictionary<string, Power.PowerQuality>();
    }
    
}
