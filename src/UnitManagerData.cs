/*
 * Inspector-edited data asset holding combat tuning, loot rates, ascension scaling, localized stat
 * and feedback texts, and effect prefabs used by units. Most members are plain serialized values;
 * the logic here is the ascension bonus, the pickup effect choice and the color bands.
 */
using Renrovio.CoolUtils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Localization;
using Vector3 = UnityEngine.Vector3;
 
[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Managers/Level Manager Data", fileName = "Level Manager Data")]
public class UnitManagerData : Sirenix.OdinInspector.SerializedScriptableObject
{
  public DamageTypeData damageData;

  /// <summary>
  /// The Range attributes bound these values in the inspector slider only.
  /// </summary>
  [Range(0, 30)] public float precisionLossPerTile;
  [Range(0, 100)] public float damageRandom;
  [Range(0, 360)] public float coverAngle;
  public int coverEvasionBonus;
  public bool coverStartsOnUnit;
  public bool missesAlwaysHitCover;
  public int coverDestructionDamage;
  public Tooltip.Content attackNextTurnTooltip;
  public float delayAfterMiss;
  public bool displayHourglassOnLastTurn;

  public List<ColorRange> precisionColors;
  public List<ColorRange> enemyPrecisionColors;

  public List<ColorRange> framerateColors;

  public bool enemiesCanDropLoot;
  public List<LootData> baseDropRates;
  public int dropRateMixedBagSize;
  public int AscensionEnemyHealthBonus() => AscensionBonus(enemyHealthBonusPerAscension);
  public int AscensionFragmentBonus() => AscensionBonus(fragmentDropBonusPerAscension);
  public int AscensionBossSoulsBonus() => AscensionBonus(bossSoulsDropBonusPerAscension);

  /// <summary>
  /// Reading the chain left to right, the per-ascension bonus is compounded over the run's
  /// ascension level, one is subtracted, and the rest is multiplied by 20, rounded and multiplied
  /// by 5, so results land on steps of 5. For example a bonus of 10 at level 2 gives 1.1 squared
  /// minus 1 = 0.21, times 20 = 4.2, rounded to 4, times 5 = 20. This reads Managers.S.currentRun,
  /// so it needs an active run.
  /// </summary>
  public int AscensionBonus(int bonusPerAscension) => 1.AddPercent(bonusPerAscension).Pow(Managers.S.currentRun.ascensionLevel).Minus(1f).Times(20f).Round().Times(5);

  public int enemyHealthBonusPerAscension;
  public int fragmentDropBonusPerAscension;
  public int bossSoulsDropBonusPerAscension;
  public List<UnitFamilyLine> familyLines;

  public LocalizedString statNameHealth;
  public LocalizedString statNameMoveSpeed;
  public LocalizedString statNamePrecision;
  public LocalizedString statNameDamage;
  public LocalizedString statNameEvasion;
  public LocalizedString statNameArmor;
  public LocalizedString statNameCrit;
  public LocalizedString statNameCritMult;
  public LocalizedString statDescriptionMoveSpeed;
  public LocalizedString statDescriptionPrecision;
  public LocalizedString statDescriptionDamage;
  public LocalizedString statDescriptionEvasion;
  public LocalizedString statDescriptionCrit;
  public UnitStats minStats;
  public UnitStats maxStats;
  
  public LocalizedString blockedFeedbackText;
  public LocalizedString coverFeedbackText;
  public LocalizedString missFeedbackText;
  public LocalizedString darknessFeedbackText;
  public LocalizedString resistantFeedbackText;
  public LocalizedString untargetableFeedbackText;
  public LocalizedString slowFeedbackText;
  public LocalizedString markFeedbackText;
  public float resistantEnemiesPerMap;
  
  public RuntimeAnimatorController defaultHeroAnimator;

  public GameObject weaponFXPrefab;
  public GameObject powerupFXPrefab, powerupMinorFXPrefab, healFXPrefab, startTurnFX, collisionDamageFX,  protectedFX, protectedBurstFX, protectedPowerLineFX, protectedBrokenFX;
  /// <summary>
  /// Major powers and weapons have their own prefabs; every other Power.Type falls back to the
  /// minor powerup effect.
  /// </summary>
  public GameObject PickupFx(Power.Type type) {
    switch (type) {
      case Power.Type.MajorPower: return powerupFXPrefab;
      case Power.Type.Weapon: return weaponFXPrefab;
      default: return powerupMinorFXPrefab;
    }
  }
  public bool preventAttackingNonMeleeTargetWithMeleeWeapon;

  [System.Serializable]
  public class ColorRange
  {
    public int minValue, maxValue;
    public Color color = Color.white;
    /// <summary>
    /// The lower bound is exclusive and the upper inclusive: with 0 and 50, a value of 0 is outside
    /// and 50 is inside, so adjacent bands such as 0–50 and 50–100 do not overlap.
    /// </summary>
    public bool Contains(float i) => minValue < i && i <= maxValue;
  }
}
