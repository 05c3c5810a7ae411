/*
 * AIAttackData and AIBehavior hold serialized, inspector-edited settings for an AI unit's attacks,
 * movement and buff or summon casts. AIPatternMakerUtils answers yes/no questions about the unit
 * held in its static field, so that field must be assigned before any check runs. TileChoice picks
 * a movement tile in three stages. First, filters drop every tile that fails any of them; then
 * each criterion, in list order, keeps only the tiles with its highest score; finally the selector
 * returns the remaining tile with the lowest score. Reversal flags flip a filter's result or
 * negate a score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Renrovio;
using Renrovio.CoolUtils;
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class AIAttackData
{

    public AIBehavior.AttackMode attackMode = AIBehavior.AttackMode.Tile;
    /// <summary>
    /// range is read with a 0.1 tolerance by AIPatternMakerUtils.HeroInRange, with no tolerance by
    /// the HeroInRange filter and criterion, and as a target distance by the range selectors.
    /// </summary>
    [Space]
    public float range = 4;
    public Attack.LOSBehavior losBehavior;
    public Attack.TargetType targetType;
    public bool checkMissOnEachTargetSeparately;
    public bool neverMissEntitiesBeforeTarget;
    public bool continueAfterTarget;
    
    public bool overridePrecision;
    public int overriddenPrecision = 100;
    
    public int shootCount = 1;
    
    public AIBehavior.AOEShape aoeShape;
    public float aoeRadius = 1f;
    public bool friendlyFire;
    public int damageToOtherAllies = 1;
    public bool canDamageThemself;
    public bool cancelIfLoseRange = true;
    public bool cancelIfLoseLOS = true;
    public bool onCancelSkipTurn;
    public GameObject spawnHazardOnProjectileImpact;
    public bool onDamagedActivateAOEOnThemselves;
    public bool ifHitsUnitExplodesDirectly;
    
    public bool attackWarningIsAOE;
    public AIBehavior.AOEShape aoeWarningShape;
    public int aoeWarningRadius = 1;

    public bool targetSelf;
    public bool targetHeroAdjacentTile;
    public bool targetAdjTileIfHazardOnHero;
    public bool dieWhenAttacking;

    public bool attackHasCastFeedback;
    public bool noAttackHighlight;
    public bool noShootHighlight;

    public bool dontLean;
}

[Serializable]
public class AIBehavior
{
    public AIPatternMaker.Pattern pattern;
    public bool lockActionDecisionBeforeDelay;
    public bool forceSelectedActionOutOfIdle;
    /// <summary>
    /// Odin's ShowIf only hides the field in the inspector; a hidden field keeps whatever value it
    /// had.
    /// </summary>
    [ShowIf(nameof(forceSelectedActionOutOfIdle))]
    public UnitControllerAI.Action actionOutOfIdle;
    [Space]
    public TileChoice movement;
    public bool digWhenMoving;

    public List<AIAttackData> attacks;

    public enum AttackMode
    {
        None,
        Tile,
        AOE,
        DelayedAOE
    }
    
    public enum AOEShape
    {
        Diamond,
        Circle,
        Square,
        Cross,
        X,
    }
    
    public CastType castType;
    [ShowIf(nameof(castType), CastType.Buff)]
    public List<StatBonusData> statBonusOnBuffingAction;
    [ShowIf(nameof(castType), CastType.Buff)]
    public int maxBuffCount;
    [ShowIf(nameof(showBuff))]
    public StatBonusData.BuffType buffType;
    /// <summary>
    /// Inspector visibility condition shared by the buff fields; it matches the inline
    /// ShowIf(castType, Buff) used on the others.
    /// </summary>
    bool showBuff => castType == CastType.Buff;
    [ShowIf(nameof(showBuff))]
    public bool buffItsOwner;
    [ShowIf(nameof(showBuffSameArchetype))]
    public bool buffSameArchetypes;
    /// <summary>
    /// buffSameArchetypes is offered only for Buff casts that do not buff their own owner.
    /// </summary>
    bool showBuffSameArchetype => castType == CastType.Buff && !buffItsOwner;
    [ShowIf(nameof(showBuff))]
    public bool buffCanStack;
    [ShowIf(nameof(showBuff))]
    public bool hasMaxBuffRange;
    [ShowIf(nameof(showBuff))]
    public int AOEBuffRadius;
    [ShowIf(nameof(showBuff))]
    public GameObject buffActionFX;
    [ShowIf(nameof(castType), CastType.Invoc)]
    public List<Unit> invocPrefab;
    [ShowIf(nameof(castType), CastType.Invoc)]
    public GameObject invocFX;
    [ShowIf(nameof(castType), CastType.Invoc)]
    public bool invocDieOnInvokerDeath;
    [ShowIf(nameof(castType), CastType.Invoc)]
    public int invocCountOnCast = 1;
    [ShowIf(nameof(castType), CastType.Invoc)]
    public int maxInvocCount = -1;
    [ShowIf(nameof(castType), CastType.Invoc)]
    public bool invokeBonesOnly;

    public enum CastType
    {
        None,
        Buff,
        Invoc
    }
}

public static class AIPatternMakerUtils {

    /// <summary>
    /// Every method here reads this unit, and CanStatBuff and CanBuffAnyTarget also read its ai, so
    /// it must be set before any call.
    /// </summary>
    public static Unit unit;
    /// <summary>
    /// Read only by TileChoice's OnPathToHero selector; when it is null or empty, every tile scores
    /// as off the path.
    /// </summary>
    public static List<Tile> currBestPathToHero;

    public static bool InFog()
    {
        return unit.tile.isInFog;
    }

    public static bool AdjacentToAnyCover()
    {
        // Uses cardinal neighbours and counts any cover tile. AdjacentToVisibleActiveCover instead
        // uses AdjacentTiles and counts only tiles outside fog that give cover from the hero.
        return TileUtils.CardinallyAdjacentTiles(unit.tile).Any(t => t.isCover);
    }

    public static bool AdjacentToVisibleActiveCover()
    {
        return TileUtils.AdjacentTiles(unit.tile).Any(t => !t.isInFog && t.HasCoverFrom(Managers.HERO));
    }

    public static bool Covered()
    {
        return unit.HasCoverFrom(Managers.HERO);
    }

    public static bool HeroInRange()
    {
        // The 0.1 slack lets a float distance at or just past the range still count; with range 4,
        // a distance of 4.05 passes and 4.2 does not.
        return Managers.HERO.DistanceTo(unit) <= unit.currentAttackData.range + .1f;
    }
    
    public static bool HeroIsClose(int distance)
    {
        return Managers.HERO.DistanceTo(unit) <= distance + .1f;
    }

    public static bool HeroHasCover()
    {
        return Managers.HERO.HasCoverFrom(unit);
    }

    public static bool CoverInMoveReach()
    {
        return unit.tilesInWalkRange.Any(t => t.HasCoverFrom(Managers.HERO));
    }

    public static bool CanStatBuff()
    {
        return unit.ai.canStatBuff && unit.data.behavior.castType == AIBehavior.CastType.Buff;
    }

    public static bool HeroHasFullCover()
    {
        var heroTile = Managers.HERO.tile;
        // Checks for a missing hero tile before ComputeCoverFrom is called on it.
        if (heroTile == null) return false;

        // Only High cover counts as full, so any lower cover returns false.
        return heroTile.ComputeCoverFrom(unit.tile).cover.cover is TileBuilder.Cover.High;
    }
    
    public static bool OneActionOutOf(int i)
    {
        // True every i-th turn counted from zero; with i = 3, it holds when turnsPlayed is 0, 3, 6
        // and so on.
        return unit.turnsPlayed % i == 0;
    }

    public static bool CanBuffAnyTarget()
    {
        return unit.ai.CanBuffAnyTarget();
    }
}


[Serializable]
public class TileChoice
{
    [Serializable]
    public class Filter
    {
        public Option option;
        [HideInInspector]
        public bool reversed;

        [ShowInInspector] [ShowIf("@false")] [ColorPalette] 
        Color GetColor => !reversed ? new Color(.7f, 1, .7f) : new Color(1, .7f, .7f);

        public enum Option
        {
            InFog,
            NextToCover,
            Covered,
            HeroInRange,
            HeroCovered
        }
    }

    [Serializable]
    public class Criterion
    {
        public Option option;
        [HideInInspector]
        public bool reversed;
        
        [ShowInInspector] [ShowIf("@false")] [ColorPalette] 
        Color GetColor => !reversed ? new Color(.7f, 1, .7f) : new Color(1, .7f, .7f);

        /// <summary>
        /// Criteria offer the filter checks plus HeroInSight.
        /// </summary>
        public enum Option
        {
            InFog,
            NextToCover,
            Covered,
            HeroInRange,
            HeroCovered,
            HeroInSight
        }
    }

    [Serializable]
    public class Selector
    {
        public Option option;
        [HideInInspector]
        public bool reversed;
        
        [ShowInInspector] [ShowIf("@false")] [ColorPalette] 
        Color GetColor => !reversed ? new Color(.7f, 1, .7f) : new Color(1, .7f, .7f);

        public enum Option
        {
            DistanceToHero,
            DistanceToRangeTilesFromHero,
            DistanceToRangeMinusOneTilesFromHero,
            OnPathToHero
        }
    }
    
    public List<Filter> filters;
    public List<Criterion> criteria;
    public Selector selector;

    /// <summary>
    /// Evaluates one yes/no check for a candidate tile and flips it when reversed. An option
    /// outside the enum throws.
    /// </summary>
    public bool GetFilter(Filter filter, Tile tile, Unit unit)
    {
        bool output;
        switch (filter.option)
        {
            case Filter.Option.InFog:
                output = tile.isInFog;
                break;
            case Filter.Option.NextToCover:
                output = tile.CardinallyAdjacentTiles().Any(t => t.isCover);
                break;
            case Filter.Option.Covered:
                output = tile.HasCoverFrom(Managers.HERO);
                break;
            case Filter.Option.HeroInRange:
                // No tolerance here, unlike HeroInRange: with range 4, a tile at distance 4.05
                // fails.
                output = unit.currentAttackData.range >= tile.DistanceTo(Managers.HERO);
                break;
            case Filter.Option.HeroCovered:
                output = Managers.HERO.HasCoverFrom(tile);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return output.ReversedIf(filter.reversed);
    }
    
    /// <summary>
    /// Turns the check into 1 or 0, and into -1 or 0 when reversed. Choose keeps the highest, so a
    /// reversed criterion keeps tiles where the check is false.
    /// </summary>
    public float GetCriterion(Criterion criterion, Tile tile, Unit unit)
    {
        int output;
        switch (criterion.option)
        {
            case Criterion.Option.InFog:
                output = tile.isInFog.ToInt();
                break;
            case Criterion.Option.NextToCover:
                output = tile.CardinallyAdjacentTiles().Any(t => t.isCover).ToInt();
                break;
            case Criterion.Option.Covered:
                output = tile.HasCoverFrom(Managers.HERO).ToInt();
                break;
            case Criterion.Option.HeroInRange:
                output = (unit.currentAttackData.range >= tile.DistanceTo(Managers.HERO)).ToInt();
                break;
            case Criterion.Option.HeroCovered:
                output = Managers.HERO.HasCoverFrom(tile).ToInt();
                break;
            case Criterion.Option.HeroInSight:
                // Scores 1 unless the hero's tile has High cover as seen from this tile.
                output = (Managers.HERO.tile.ComputeCoverFrom(tile).cover.cover != TileBuilder.Cover.High).ToInt();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return output.NegativeIf(criterion.reversed);
    }
    
    /// <summary>
    /// Lower is better because Choose takes the lowest score; reversing negates the score, so the
    /// largest raw value wins.
    /// </summary>
    public float GetSelector(Selector selector, Tile tile, Unit unit)
    {
        float output;
        switch (selector.option)
        {
            case Selector.Option.OnPathToHero:
                output = OnPathToHeroSelector(tile, unit);
                break;
            case Selector.Option.DistanceToHero:
                output = tile.DistanceTo(Managers.HERO);
                break;
            case Selector.Option.DistanceToRangeTilesFromHero:
                // Distance from the ideal firing ring. With range 4, a tile 2.5 away scores 1.5
                // and a tile exactly 4 away scores 0.
                output = (unit.currentAttackData.range - tile.DistanceTo(Managers.HERO)).Abs();
                break;
            case Selector.Option.DistanceToRangeMinusOneTilesFromHero:
                // Targets one tile inside the rounded-down range. With range 4, a tile 3 away
                // scores 0 and one 5 away scores 2.
                output = (unit.currentAttackData.range.RoundDown() - 1 - tile.DistanceTo(Managers.HERO)).Abs();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return output.NegativeIf(selector.reversed);
    }

    /// <summary>
    /// Scores a tile by its position along currBestPathToHero. This reads the selector field, not a
    /// parameter, and GetSelector negates the result again when reversed.
    /// </summary>
    private float OnPathToHeroSelector(Tile tile, Unit unit)
    {
        if (AIPatternMakerUtils.currBestPathToHero == null || AIPatternMakerUtils.currBestPathToHero.IsEmpty() || !AIPatternMakerUtils.currBestPathToHero.Contains(tile)) {
            // Tiles off the path score past every path index in the selector's direction, so the
            // lowest-value pick takes every path tile ahead of them, reversed or not.
            return float.MaxValue.NegativeIf(selector.reversed);
        }
        // With path [A, B, C] and candidates B and C, the scores are 1 and 2, so B wins. Reversed,
        // they become -1 and -2, so C, the tile furthest along, wins.
        return AIPatternMakerUtils.currBestPathToHero.IndexOf(tile);
    }

    /// <summary>
    /// An empty filter list keeps every tile, since All is true on an empty list. Earlier criteria
    /// take precedence because later ones only break ties among the survivors.
    /// </summary>
    public Tile Choose(List<Tile> list, Unit u)
    {
        var output = list.Where(t => filters.All(f => GetFilter(f, t, u))).ToList();
        // Example with criteria Covered then HeroInRange and tiles A (covered, in range), B
        // (covered, out of range) and C (uncovered, in range): the first pass keeps A and B, and
        // the second keeps A.
        criteria.ForEach(c =>
                         {
                             var highest = output.GetHighest(t => GetCriterion(c, t, u));
                             output.Remove(t => GetCriterion(c, t, u) < highest);
                         });
        return output.WithLowest(t => GetSelector(selector, t, u));
    }
}
