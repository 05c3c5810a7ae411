/*
 * Holds designer-set data for the power system: the frames and names used when offering power
 * choices, a ScriptableObject of shared effect prefabs and art, and two serializable rule types
 * for conditional bonuses and triggered results. At runtime the rule types read the current run
 * through Managers to work out how strong they are. Each rule type stores powerName, looks up the
 * owning power's level, and scales its amount, threshold or trigger chance by that level. Dynamic
 * getters overwrite their stored field before returning, so the last computed value stays on the
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Localized names and per-quality frame sets for the power selection screen.
/// </summary>
[Serializable]
public class PowerChoiceData
{
    /// <summary>
    /// Sprites and an effect material for one rarity tier, applied to a UI button through
    /// AddToButton.
    /// </summary>
    [Serializable]
    public class Rarity
    {
        public Sprite normalFrame;
        public Sprite hoveredFrame;
        public Sprite selectedFrame;
        public Material fxBehindFrameMaterial;

        /// <summary>
        /// Highlighted and selected both use hoveredFrame, pressed uses selectedFrame, and disabled
        /// uses normalFrame. The base image is then set to normalFrame so the idle look matches the
        /// tier. This needs button.targetGraphic to be set and to carry an Image component.
        /// </summary>
        public void AddToButton(Button button)
        {
            SpriteState spriteState = new();
            spriteState.highlightedSprite = hoveredFrame;
            spriteState.pressedSprite = selectedFrame;
            spriteState.selectedSprite = hoveredFrame;
            spriteState.disabledSprite = normalFrame;
            
            button.spriteState = spriteState;
            button.targetGraphic.GetComponent<Image>().sprite = normalFrame;
        }
    }

    public LocalizedString name;
    public LocalizedString upgradeName;

    public LocalizedString powerSelectMenuTitle;
    
    public Rarity common;
    public Rarity rare;
    public Rarity epic;

    /// <summary>
    /// Picks the upgrade wording when asUpgrade is true, then passes the localized text through
    /// Utils.Format.
    /// </summary>
    public string GetName(bool asUpgrade = false)
    {
        return Utils.Format((asUpgrade ? upgradeName : name).GetLocalizedString());
    }

    /// <summary>
    /// Any quality other than Common, Rare or Epic falls back to the common tier rather than
    /// returning null.
    /// </summary>
    public Rarity GetRarity(Power.PowerQuality quality)
    {
        return quality switch
        {
            Power.PowerQuality.Common => common,
            Power.PowerQuality.Rare => rare,
            Power.PowerQuality.Epic => epic,
            _ => common,
        };
    }
}

/// <summary>
/// Project-wide asset of effect prefabs, projectiles, card materials and dialog frames, grouped by
/// power under inspector headers. It appears at the top of the asset creation menu because of order
/// -100.
/// </summary>
[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Power Data")]
public class PowerData : ScriptableObject
{
    [Header("Critics")]
    public GameObject criticsFXHit;
    
    [Header("Shell Interrupt")]
    public GameObject InterruptFXVisual;
    public GameObject InterruptFXSpawn;
    public GameObject InterruptFXBurst;
    
    public GameObject InterruptOutOfStun;
    
    [Header("Beacon of Fortitude")]
    public GameObject TurretOwl;

    public Projectile TurretOwlProjectile;

    [Header("Flanking Beak")]
    
    public Projectile flankingProjectilePrefab;
    
    
    [Header("Get Marked / Marked Ones")]
    public GameObject getMarkedFX;
    public GameObject isMarkedFX;
    public GameObject markingConnectionLineFX;
    public GameObject markingHitFX;
    
    [Header("Staff of Soothing Winds")] 
    public GameObject cineticBurstFX;
    public GameObject lightningBoltFX;
    public GameObject lightningBoltChainingFX;
    public GameObject explosionFX_3tiles;
    public GameObject explosionFX_5tiles;
    public GameObject explosionFX_7tiles;
    public GameObject explosionFX_9tiles;
    /// <summary>
    /// Defaults to true. explosionsHitPlayer defaults to false.
    /// </summary>
    public bool explosionsPush = true;
    public bool explosionsHitPlayer;

    [Header("Cryomancy Gloves")] 
    public GameObject iceShieldFX;
    public GameObject iceShieldBurstFX;
    public GameObject iceShieldFXDestroyed;
    
    [Header("Dodge Bonus")]
    public GameObject evasiveAuraFX;
    public GameObject evasiveBurstFX;
    
    [Header("Evasive Moves")]
    public GameObject bullsEyeTargetFX;
    public Color bullsEyeFresnel;
    
    [Header("Rewards")]
    public GameObject RewardBuffGenericFX;
    
    [Header("Card Upgrade")] 
    public Material commonCardMaterial;
    public Material rareCardMaterial;
    public Material epicCardMaterial;

    [Header("Dialog")] 
    public Sprite commonInRunMerchantFrameBase;
    public Sprite commonInRunMerchantFrameHover;
    public Sprite commonInRunMerchantFrameActive;
    public Sprite rareInRunMerchantFrameBase;
    public Sprite rareInRunMerchantFrameHover;
    public Sprite rareInRunMerchantFrameActive;
    public Sprite epicInRunMerchantFrameBase;
    public Sprite epicInRunMerchantFrameHover;
    public Sprite epicInRunMerchantFrameActive;

    public LocalizedString playAgainString;
}

/// <summary>
/// A conditional bonus for a power: when condition holds, bonusType is applied with a strength from
/// GetAmount, and some conditions compare against GetConditionThreshold.
/// </summary>
[Serializable]
public class ConditionalEffectPower
{
    /// <summary>
    /// Values are explicit and not in declaration order; Unity stores enums by number, so existing
    /// numbers must stay fixed and new members need unused numbers.
    /// </summary>
    public enum EffectCondition
    {
        NoCondition = 28,

        HasEnemyInMelee = 0,
        
        IsFullLife = 1,
        LowLife = 29,

        AttackFromCover = 2,
        
        AttackExposedSelf = 3,

        MissedAnEnemy = 14,

        AttackCoveredEnemy = 4,

        AttackExposedEnemy = 5,

        DestroyedCoverLastTurn = 12,
        
        EnemyMissedLastTurn = 13,
        
        UsedAllMovementLastTurn = 6,
        
        WaitedLastTurn = 7,

        AttackedLastTurn = 8,
        
        DidntAttackLastTurn = 24,

        MovedLastTurn = 11,
        
        AttackingFullHealthEnemy = 9,
        AttackingInjuredEnemy = 26,

        IsOnDifficultTerrain = 10,
        
        TargetIsAligned = 15,
        TargetIsDiagonallyAligned = 16,
        
        TargetIsFar = 17,
        TargetIsClose = 18,
        
        TargetIsAdjacent = 30,
        
        TargetBelowHealthPercentThreshold = 19,
        
        TargetEnemyIsAttacking = 20,
        TargetIsFrozen = 25,
        
        TargetHasAdjacentEnemy = 27,
        
        HeroIsEvasive = 21,
        HeroHasBullsEye = 22,
        HeroHasIceShield = 23,
        
        FirstAttacksOfCombat = 31,
        FirstTurnsOfCombat = 32,
        
        DamageEnemyCount = 33,
    }
    
    /// <summary>
    /// Explicit numbers for the same reason as EffectCondition: saved assets refer to the number.
    /// </summary>
    public enum EffectBonus
    {
        Damage = 0,
        DamageMultiplier = 5,

        Precision = 1,
        
        CriticsChance = 4,
        
        OneShotCover = 2,
        
        StatusEffect = 3,

        MultipleHit = 6,
        
        IgnoreMudCost = 7,
    }
    
    public EffectCondition condition;
    public PowerEffect.Variable conditionThreshold;
    [HideInInspector] public int thresholdAmount;
    [HideInInspector] public bool thresholdAmountIsDynamic;
    public bool thresholdScalesWithLevel;
    /// <summary>
    /// True for exactly the seven conditions that compare against a number (distance, health
    /// percent, low life, first attacks or turns, damaged enemy count); the others are plain
    /// yes-or-no checks.
    /// </summary>
    public bool needConditionThreshold => condition is EffectCondition.TargetIsFar or EffectCondition.TargetIsClose or EffectCondition.TargetBelowHealthPercentThreshold or EffectCondition.LowLife or EffectCondition.FirstAttacksOfCombat or EffectCondition.FirstTurnsOfCombat or EffectCondition.DamageEnemyCount;
    
    public EffectBonus bonusType;
    
    public PowerEffect.VariableType damageTypeVariable;
    [HideInInspector] public string damageType;
    [HideInInspector] public float amount;
    [HideInInspector] public bool amountIsDynamic;
    public PowerEffect.Variable amountVariable;

    public StatBonusData.StatusType status;

    [HideInInspector] public float amountPerLevel;

    /// <summary>
    /// Not serialized, so these start null on every instance, including deserialized ones, until
    /// code assigns them.
    /// </summary>
    [NonSerialized, HideInInspector] public UnityEvent2 OnStartPreview = null;
    [NonSerialized, HideInInspector] public UnityEvent2 OnStopPreview = null;
    [NonSerialized, HideInInspector] public UnityEvent2 OnTrigger = null;
    [NonSerialized, HideInInspector] public UnityEvent2 OnStartPreviewNoTrigger = null;
    
    /// <summary>
    /// Key used both to index Managers.S.currentRun.powers and to resolve the power through
    /// Utils.ToPower.
    /// </summary>
    [HideInInspector]public string powerName;

    /// <summary>
    /// The run's level for this power minus the power's minimumRarity as an int, clamped at zero.
    /// If powerName is null or ToPower returns null, nothing is subtracted. Example: level 3 with a
    /// minimumRarity that converts to 1 gives 2.
    /// </summary>
    public int GetCurrentLevel()
    {
        return Mathf.Max(0, Managers.S.currentRun.powers[powerName].level - (int)(powerName != null ? Utils.ToPower(powerName)?.minimumRarity : null).GetValueOrDefault());
    }

    /// <summary>
    /// With amountIsDynamic, amount is first overwritten from amountVariable, and the per-level
    /// step is scaled by the variable's kind: coins divided by 100 for MONEY (not rounded here),
    /// max minus current health, consecutive attacks minus one, or damaged enemy count. When
    /// thresholdScalesWithLevel is set, level scaling goes to the threshold and amount is returned
    /// as is. Otherwise amount grows by the step for every level above 1. Example: amount 5,
    /// amountPerLevel 2, level 3 gives 5 + 2 × 2 = 9.
    /// </summary>
    public float GetAmount()
    {
        if (amountIsDynamic)
        {
            amount = amountVariable.GetValue(Utils.ToPower(powerName));

            float amountToBeAdded = amountPerLevel;
            
            if (amountVariable.type == PowerEffect.Variable.Type.MONEY)
                amountToBeAdded = amountPerLevel * Managers.S.currentRun.coins / 100f;
            
            // The step is multiplied by missing health, so it is zero at full health and grows as
            // the hero takes damage.
            if (amountVariable.type == PowerEffect.Variable.Type.MISSING_HEALTH)
                amountToBeAdded = amountPerLevel *
                                 (Managers.HERO.GetMaxHealth() - Managers.HERO.GetCurrentHealth());
            
            if (amountVariable.type == PowerEffect.Variable.Type.CONSECUTIVE_ATTACKS)
                amountToBeAdded = amountPerLevel * (Managers.HERO.player.currentConsecutiveAttackCount - 1);
            
            if (amountVariable.type == PowerEffect.Variable.Type.TOTAL_DAMAGED_ENEMIES)
                amountToBeAdded = amountPerLevel * Managers.U.CountDamagedEnemies();
            
            return thresholdScalesWithLevel ? amount : amount + (GetCurrentLevel() - 1) * amountToBeAdded;
        }

        return thresholdScalesWithLevel ? amount : amount + (GetCurrentLevel() - 1) * amountPerLevel;
    }
    
    /// <summary>
    /// Mirror of GetAmount with the opposite switch: the threshold grows with level only when
    /// thresholdScalesWithLevel is set, and the added part is rounded to an int. Example: threshold
    /// 3, amountPerLevel 1.5, level 3 gives 3 + Round(3) = 6. Both getters share amountPerLevel as
    /// their step.
    /// </summary>
    public int GetConditionThreshold()
    {
        if (thresholdAmountIsDynamic)
        {
            // Overwrites the stored thresholdAmount, so later reads of the field see this dynamic
            // value.
            thresholdAmount = conditionThreshold.GetValue(Utils.ToPower(powerName)).Round();

            float amountToBeAdded = amountPerLevel;
            
            if (conditionThreshold.type == PowerEffect.Variable.Type.MONEY)
                amountToBeAdded = amountPerLevel * Managers.S.currentRun.coins / 100f;
            
            if (conditionThreshold.type == PowerEffect.Variable.Type.MISSING_HEALTH)
                amountToBeAdded = amountPerLevel *
                                  (Managers.HERO.GetMaxHealth() - Managers.HERO.GetCurrentHealth());
            
            if (conditionThreshold.type == PowerEffect.Variable.Type.CONSECUTIVE_ATTACKS)
                amountToBeAdded = amountPerLevel * (Managers.HERO.player.currentConsecutiveAttackCount - 1);
            
            if (conditionThreshold.type == PowerEffect.Variable.Type.TOTAL_DAMAGED_ENEMIES)
                amountToBeAdded = amountPerLevel * Managers.U.CountDamagedEnemies();
            
            return !thresholdScalesWithLevel ? thresholdAmount : thresholdAmount + ((GetCurrentLevel() - 1) * amountToBeAdded).Round();
        }

        return !thresholdScalesWithLevel ? thresholdAmount : thresholdAmount + ((GetCurrentLevel() - 1) * amountPerLevel).Round();
    }
}

/// <summary>
/// A triggered power: when triggerCondition fires and the static and attack conditions pass,
/// trigger is performed with the chance from GetChanceTriggering and the strength from GetAmount.
/// </summary>
[Serializable]
public class ConditionalTriggerPower
{
    /// <summary>
    /// Explicit numbers keep saved assets bound to the same member; new entries take the next
    /// unused number.
    /// </summary>
    public enum TriggerCondition
    {
        OnAttackTry = 7,
        OnAttackSuccess = 8,
        OnAttackMiss = 9,
        OnElementTouch = 10,
        OnElementDamage = 11,
        AfterElementTouch = 12,
        AfterAttackTry = 0,
        AfterAttackSuccess = 1,
        AfterTakeDamage = 2,
        OnKillEnemy = 3,
        OnMove = 4,
        AfterMove = 14,
        OnDodge = 5,
        OnEnemyMiss = 19,
        OnCritics = 6,
        OnHitCover = 13,
        OnDestroyCover = 15,
        OnWait = 16,
        OnPickCollectible = 17,
        OnTurnStart = 18,
        OnFreezeEnemy = 20,
        OnUnfrozenEnemy = 21,
        OnFinishLevel = 22,
        OnUpgradePower = 23,
        OnSkipPower = 24,
        OnGainPower = 25,
        OnRerollPower = 26,
        OnHitMultipleEnemiesAtOnce = 27,
        OnWorldEnd = 28,
    }

    public enum StaticCondition
    {
        HasEnemyAdjacent = 0,
        IsFullLife = 1,
        IsOnDifficultTerrain = 2,
        UsedAllMovementLastTurn = 3,
        WaitedLastTurn = 4,
        AttackedLastTurn = 5,
        MovedLastTurn = 6
    }
    
    public enum TriggerResult
    {
        BuffStat = 0,
        Heal = 1,
        GainGold = 2,
        DealDamage = 3,
        PlayAnotherTurn = 4,
        DestroyCover = 5,
        MoveEntity = 6,
        SpawnHazard = 7,
        LightningBolt = 8,
        Explosion = 9,
        LootObject = 10
    }

    /// <summary>
    /// Turns off level scaling in GetAmount, GetConditionThreshold and GetChanceTriggering alike.
    /// </summary>
    public bool dontScaleThisTriggerWithLevel;
    
    public TriggerCondition triggerCondition;
    /// <summary>
    /// Only meaningful when triggerHasParameter is true, that is for OnHitMultipleEnemiesAtOnce.
    /// </summary>
    public int triggerParameter;
    public bool requireSpecificDamageType;
    public PowerEffect.VariableType damageTypeVariable;
    public bool requireAttackCondition;
    
    /// <summary>
    /// Initialized so a fresh instance has an empty list rather than null.
    /// </summary>
    public List<StaticCondition> staticConditions = new();
    
    public ConditionalEffectPower.EffectCondition condition;
    
    public PowerEffect.Variable conditionThreshold;
    [HideInInspector] public int thresholdAmount;
    [HideInInspector] public bool thresholdAmountIsDynamic;
    public bool thresholdScalesWithLevel;

    public bool usedAllMovement;
    public bool killedEnemyWasAdjacent;
    
    public bool triggerOnRevivedEnemies;
    public bool killedEnemyWasAttacking;
    public bool killedEnemyWasFullLifeAtTurnStart;
    public bool killedEnemyWasInjuredAtTurnStart;
    
    /// <summary>
    /// Upper cap, in percent, applied to every value GetChanceTriggering returns.
    /// </summary>
    public int maxTriggerPercentage = 100;
    
    public bool triggerRandomly;
    /// <summary>
    /// Keeps values saved under the old field name when assets are loaded.
    /// </summary>
    [FormerlySerializedAs("percentChanceTriggering")]
    [HideInInspector] public float chanceTriggering = 100;
    public PowerEffect.Variable chanceTriggeringVariable;
    [HideInInspector] public bool chanceTriggeringIsDynamic;

    [HideInInspector] public float amount;
    [HideInInspector] public bool amountIsDynamic;
    [HideInInspector] public float amountPerLevel;
    /// <summary>
    /// When set, GetChanceTriggering copies the stored amount into the chance variable's
    /// dynamicFactor before evaluating it.
    /// </summary>
    public bool chanceTriggeringUseXandScalesWithLevel;
    
    /// <summary>
    /// When set, levels raise the trigger chance instead of the amount: GetAmount skips its level
    /// step and GetChanceTriggering applies it.
    /// </summary>
    [HideInInspector] public bool levelUpOnlyChanceTriggering;
    
    public TriggerResult trigger;
    
    public GameObject vfxOnTrigger;
    public float vfxOnTriggerYOffset;
    public GameObject vfxOnAffectedTiles;
    public float vfxOnAffectedTilesYOffset;
    public GameObject vfxOnAffectedEnemies;
    public float vfxOnAffectedEnemiesYOffset;

    [HideInInspector] public string damageType;
    
    [HideInInspector] public string dealDamageType;
    public TargetParameters targetParameters;
    
    public bool useVariableAmountForBuff;
    public PowerEffect.Variable amountVariable;
    public PowerEffect.VariableType dealDamageTypeVariable;
    public bool hitsCover;
    public EntityMoveEffect moveEffect;
    public HazardSpawnEffect hazardEffect;
    public LootEffect lootEffect;
    
    public List<StatBonusData> statBonus;
    public bool cannotCumulateNextAttackBuff;

    [NonSerialized, HideInInspector] public UnityEvent2 OnStartPreview = null;
    [NonSerialized, HideInInspector] public UnityEvent2 OnStopPreview = null;
    [NonSerialized, HideInInspector] public UnityEvent2 OnTrigger = null;
    [NonSerialized, HideInInspector] public UnityEvent2 OnStartPreviewNoTrigger = null;
    
    [HideInInspector]public string powerName;
    
    public int GetCurrentLevel()
    {
        return Mathf.Max(0, Managers.S.currentRun.powers[powerName].level - (int)(powerName != null ? Utils.ToPower(powerName)?.minimumRarity : null).GetValueOrDefault());
    }

    /// <summary>
    /// Same flow as the effect version, except the MONEY coin ratio goes through RoundDown before
    /// it is multiplied. Level scaling is skipped when any of levelUpOnlyChanceTriggering,
    /// thresholdScalesWithLevel or dontScaleThisTriggerWithLevel is set. Example: amount 10,
    /// amountPerLevel 3, level 2 and none of those flags gives 13.
    /// </summary>
    public float GetAmount()
    {
        if (amountIsDynamic)
        {
            amount = amountVariable.GetValue(Utils.ToPower(powerName));

            float amountToBeAdded = amountPerLevel;
            
            if (amountVariable.type == PowerEffect.Variable.Type.MONEY)
                amountToBeAdded = amountPerLevel * (Managers.S.currentRun.coins / 100f).RoundDown();
            
            if (amountVariable.type == PowerEffect.Variable.Type.MISSING_HEALTH)
                amountToBeAdded = amountPerLevel *
                                 (Managers.HERO.GetMaxHealth() - Managers.HERO.GetCurrentHealth());
            
            if (amountVariable.type == PowerEffect.Variable.Type.CONSECUTIVE_ATTACKS)
                amountToBeAdded = amountPerLevel * (Managers.HERO.player.currentConsecutiveAttackCount - 1);
            
            if (amountVariable.type == PowerEffect.Variable.Type.TOTAL_DAMAGED_ENEMIES)
                amountToBeAdded = amountPerLevel * Managers.U.CountDamagedEnemies();
            
            return levelUpOnlyChanceTriggering || thresholdScalesWithLevel || dontScaleThisTriggerWithLevel ? amount : amount + (GetCurrentLevel() - 1) * amountToBeAdded;
        }

        return levelUpOnlyChanceTriggering || thresholdScalesWithLevel || dontScaleThisTriggerWithLevel ? amount : amount + (GetCurrentLevel() - 1) * amountPerLevel;
    }

    /// <summary>
    /// The steps run in order: seed dynamicFactor from amount, refresh chanceTriggering from the
    /// variable, then add level scaling. Reordering would evaluate the variable with a stale
    /// factor. The result is always capped at maxTriggerPercentage.
    /// </summary>
    public float GetChanceTriggering()
    {
        if (chanceTriggeringUseXandScalesWithLevel) {
            // Uses whatever amount currently holds, which is the value left by the last dynamic
            // GetAmount call or the serialized one.
            chanceTriggeringVariable.dynamicFactor = amount;
        }
        
        if (chanceTriggeringIsDynamic)
        {
            chanceTriggering = chanceTriggeringVariable.GetValue(Utils.ToPower(powerName));
        }

        // With no level-based chance scaling, the stored or freshly computed chance is returned
        // with only the cap applied.
        if (!levelUpOnlyChanceTriggering || dontScaleThisTriggerWithLevel)
        {
            return Mathf.Min(maxTriggerPercentage, chanceTriggering);
        }
        
        // Overwrites chanceTriggering with the factor plus per-level step, times missing health,
        // then continues to the final return below.
        if (chanceTriggeringVariable.type == PowerEffect.Variable.Type.MISSING_HEALTH)
            chanceTriggering = ((chanceTriggeringVariable.dynamicFactor + (GetCurrentLevel() - 1) * amountPerLevel) * (Managers.HERO.GetMaxHealth() - Managers.HERO.GetCurrentHealth())).RoundDown();

        // For money the factor plus step is multiplied by coins over 100 and stored; the returned
        // value then adds the level step times the rounded-down coin ratio, and is capped.
        if (chanceTriggeringVariable.type == PowerEffect.Variable.Type.MONEY)
        {
            chanceTriggering = ((chanceTriggeringVariable.dynamicFactor + (GetCurrentLevel() - 1) * amountPerLevel) *
                          (Managers.S.currentRun.coins / 100f)).RoundDown();
            return Mathf.Min(maxTriggerPercentage, chanceTriggering + (GetCurrentLevel() - 1) * amountPerLevel * (Managers.S.currentRun.coins / 100f).RoundDown());
        }

        // Example: chanceTriggering 20, amountPerLevel 5, level 3, cap 100 gives min(100, 20 + 2 ×
        // 5) = 30.
        return Mathf.Min(maxTriggerPercentage, chanceTriggering + (GetCurrentLevel() - 1) * amountPerLevel);
    }

    /// <summary>
    /// Same as the effect version, except dontScaleThisTriggerWithLevel also blocks the level step,
    /// and the MONEY ratio is rounded down first.
    /// </summary>
    public int GetConditionThreshold()
    {
        if (thresholdAmountIsDynamic)
        {
            thresholdAmount = conditionThreshold.GetValue(Utils.ToPower(powerName)).Round();

            float amountToBeAdded = amountPerLevel;
            
            if (conditionThreshold.type == PowerEffect.Variable.Type.MONEY)
                amountToBeAdded = amountPerLevel * (Managers.S.currentRun.coins / 100f).RoundDown();
            
            if (conditionThreshold.type == PowerEffect.Variable.Type.MISSING_HEALTH)
                amountToBeAdded = amountPerLevel *
                                  (Managers.HERO.GetMaxHealth() - Managers.HERO.GetCurrentHealth());
            
            if (conditionThreshold.type == PowerEffect.Variable.Type.CONSECUTIVE_ATTACKS)
                amountToBeAdded = amountPerLevel * (Managers.HERO.player.currentConsecutiveAttackCount - 1);
            
            if (conditionThreshold.type == PowerEffect.Variable.Type.TOTAL_DAMAGED_ENEMIES)
                amountToBeAdded = amountPerLevel * Managers.U.CountDamagedEnemies();
            
            return !thresholdScalesWithLevel || dontScaleThisTriggerWithLevel ? thresholdAmount : thresholdAmount + ((GetCurrentLevel() - 1) * amountToBeAdded).Round();
        }

        return !thresholdScalesWithLevel || dontScaleThisTriggerWithLevel ? thresholdAmount : thresholdAmount + ((GetCurrentLevel() - 1) * amountPerLevel).Round();
    }
    
    private bool isMovementTrigger => triggerCondition is TriggerCondition.AfterMove or TriggerCondition.OnMove;
    
    /// <summary>
    /// The attack, element and cover triggers, where a damage type is available to compare against
    /// damageTypeVariable.
    /// </summary>
    public bool triggerRequiresDamageTypeCheck => triggerCondition is TriggerCondition.OnElementDamage or TriggerCondition.OnElementTouch or TriggerCondition.OnCritics or TriggerCondition.OnAttackSuccess or TriggerCondition.OnKillEnemy or TriggerCondition.AfterElementTouch or TriggerCondition.AfterAttackSuccess or TriggerCondition.OnHitCover or TriggerCondition.OnAttackMiss or TriggerCondition.OnDestroyCover or TriggerCondition.OnAttackTry or TriggerCondition.AfterAttackTry;
    /// <summary>
    /// The is-pattern with or binds before &amp;&amp;, so this is requireAttackCondition together
    /// with the same trigger list as triggerRequiresDamageTypeCheck.
    /// </summary>
    public bool requiresConditionCaching => requireAttackCondition && triggerCondition is TriggerCondition.OnElementDamage or TriggerCondition.OnElementTouch or TriggerCondition.OnCritics or TriggerCondition.OnAttackSuccess or TriggerCondition.OnKillEnemy or TriggerCondition.AfterElementTouch or TriggerCondition.AfterAttackSuccess or TriggerCondition.OnHitCover or TriggerCondition.OnAttackMiss or TriggerCondition.OnDestroyCover or TriggerCondition.OnAttackTry or TriggerCondition.AfterAttackTry;
    public bool triggerHasParameter => triggerCondition is TriggerCondition.OnHitMultipleEnemiesAtOnce;

    /// <summary>
    /// BuffStat needs an amount only when useVariableAmountForBuff is set; Heal, DealDamage,
    /// GainGold and MoveEntity always do.
    /// </summary>
    private bool needAmount => (useVariableAmountForBuff && trigger == TriggerResult.BuffStat) || trigger is TriggerResult.Heal or TriggerResult.DealDamage or TriggerResult.GainGold or TriggerResult.MoveEntity;
    /// <summary>
    /// Same seven conditions as ConditionalEffectPower.needConditionThreshold, applied to this
    /// trigger's extra condition.
    /// </summary>
    public bool needConditionThreshold => condition is ConditionalEffectPower.EffectCondition.TargetIsFar or ConditionalEffectPower.EffectCondition.TargetIsClose or ConditionalEffectPower.EffectCondition.TargetBelowHealthPercentThreshold or ConditionalEffectPower.EffectCondition.LowLife or ConditionalEffectPower.EffectCondition.FirstAttacksOfCombat or ConditionalEffectPower.EffectCondition.FirstTurnsOfCombat or ConditionalEffectPower.EffectCondition.DamageEnemyCount;
    private bool canCreateVFX => true;
}
