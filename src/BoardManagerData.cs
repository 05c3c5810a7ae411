/*
 * Holds board-wide settings and asset references in one serialized asset. These include tile data
 * per biome, cover and floor, line-of-sight and movement rules, tide values, the reward prefabs
 * BoardManager spawns, rarity visuals and localized strings. Two lookups map a power quality to
 * rarity visuals and a power type to a choice-screen configuration.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;
using Coffee.UIExtensions;

using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Renrovio.CoolUtils;
using UnityEngine.Localization;

[CreateAssetMenu(fileName = "Board Manager Data", menuName = "Day of the Shell/Managers/Board Manager Data", order = -100)]
public class BoardManagerData : SerializedScriptableObject
{
    /// <summary>
    /// These dictionaries are serialized through Odin's SerializedScriptableObject, since Unity
    /// does not serialize Dictionary on its own.
    /// </summary>
    public Dictionary<TileBuilder.Biome, TileBiomeData> biomeDatas = new();
    public Dictionary<TileBuilder.Cover, TileCoverData> coverDatas = new();
    public Dictionary<TileBuilder.Floor, TileFloorData> floorDatas = new();

    public bool obstaclesBlockLOS;
    public bool limitLOS;
    public int lineOfSightDistance;
    public int freeMoveMaxMovement;
    public int freeMoveVisualsSpeedBonus;
    [Range(0, 100)] public int fogGradientStrength;
    public bool bestAdjTileSightForPlayer;
    public bool bestAdjTileSightForEnemies;
    public bool leanOnlyFromCover;
    public float seeBehindDelay;
    public enum MudCost
    {
        OnEntry,
        OnExit,
        FiftyFifty
    } 
    public MudCost mudSlowsDown;
    public Tooltip.Content attackZoneTooltip;
    public bool allowMultipleRerolls;
    public PowerChoiceData powerChoiceData;
    public PowerChoiceData scrollChoiceData;
    public PowerChoiceData weaponChoiceData;

    [Serializable]
    public class QualityData
    {
        [Serializable]
        public class ItemBackground
        {
            public Sprite normal;
            public Sprite hovered;
            public Sprite pressed;
            public Sprite disabled;
        }
        public LocalizedString name;
        public Color color;
        public UIParticle fxOnSelect;
        public ItemBackground itemBackgroundForSale;
        public ItemBackground itemBackgroundOwned;
        
        /// <summary>
        /// The localized string is resolved synchronously and then passed through Utils.Format.
        /// </summary>
        public string GetName()
        {
            return Utils.Format(name.GetLocalizedString());
        }
    }
    public QualityData commonData;
    public QualityData rareData;
    public QualityData epicData;
    public QualityData favoriteWeaponData;

    public float finalRadius;
    public int tideSteps;
    public int tideSpeed;
    public float portalAltitude;
    public float deepWaterAltitude;
    public int tideProtectionTurns;
    public bool destroyTransparentCubes;

    /// <summary>
    /// Used both for Arcana rewards and by BoardManager.CreateArcana.
    /// </summary>
    public EventTrigger majorPowerPrefab;
    public EventTrigger majorPowerUpgradePrefab;
    public EventTrigger relicsPrefab;
    public EventTrigger parchmentPrefab;
    public EventTrigger minorPowerPrefab;
    public EventTrigger weaponPrefab;
    public EventTrigger mangoPrefab;
    public EventTrigger mangoMediumPrefab;
    public EventTrigger mangoBigPrefab;
    public EventTrigger moonShardPrefab;
    public EventTrigger moonShardMediumPrefab;
    public EventTrigger moonShardBigPrefab;
    public EventTrigger coinsPrefab;
    public EventTrigger coinsMediumPrefab;
    public EventTrigger coinsBigPrefab;
    /// <summary>
    /// Chosen by GetCoinsPrefab only for size -1, which ComputeRewardSize never returns.
    /// </summary>
    public EventTrigger coinsEndOfLevelPrefab;
    public EventTrigger bossSoulPrefab;

    public EventTrigger statBuffAttackPrefab;
    public EventTrigger statBuffEvasionPrefab;
    public EventTrigger statBuffCritPrefab;

    public GameObject darknessPrefab;
    public GameObject hazardInfoBoxPrefab;
    public PowerUpLootData powerUpLootData;

    /// <summary>
    /// Replaces the hub's world lighting after a victorious run, except in demo builds.
    /// </summary>
    public WorldData hubVictoryLighting;

    public EventTrigger fireScrollPrefab;
    public EventTrigger iceScrollPrefab;
    public EventTrigger thunderScrollPrefab;

    public EventTrigger firePowerPrefab;
    public EventTrigger icePowerPrefab;
    public EventTrigger thunderPowerPrefab;

    /// <summary>
    /// CreateReward picks a random entry whose name is not yet in save.skinsFound.
    /// </summary>
    public List<SkinReward> skinPrefabs;

    // STRINGS
    public LocalizedString mangoName;
    public LocalizedString mangoDescription;
    public LocalizedString mangoFlavorText;
    public LocalizedString calamityTitle;
    public LocalizedString calamityNumber;
    public LocalizedString calamityDescriptionNormal;
    public LocalizedString calamityDescription;

    /// <summary>
    /// ScriptableObjects receive no per-frame Update message from Unity, so this refreshes the fog
    /// only when something calls it.
    /// </summary>
    public void Update()
    {
        Fog.Update();
    }
    public QualityData GetRarityData(Power.PowerQuality quality, Power power)
    {
        // Rare weapons use favoriteWeaponData instead of rareData, and unknown qualities fall back
        // to commonData. The power is dereferenced only for Rare, so other qualities work even
        // with a null power.
        return quality switch
        {
            Power.PowerQuality.Common => commonData,
            Power.PowerQuality.Rare => power.type == Power.Type.Weapon? favoriteWeaponData : rareData,
            Power.PowerQuality.Epic => epicData,
            _ => commonData
        };
    }

    public PowerChoiceData GetPowerChoiceData(Power.Type type)
    {
        // Types not listed, including major powers, fall back to powerChoiceData.
        return type switch
        {
            Power.Type.MinorPower => powerChoiceData,
            Power.Type.Scroll => scrollChoiceData,
            Power.Type.Weapon => weaponChoiceData,
            _ => powerChoiceData
        };
    }
}
