/*
 * Extension helpers for AI-controlled enemies. They build the enemy's pending attack from its
 * current attack data and work out which tiles that attack threatens. They also draw and remove
 * the aim lines and area previews shown to the player, and run stun, mark and bleed effects.
 * GetAOEAttack and GetDelayedAOEAttack store an Attack whose source the zone helpers and the
 * curved highlight then read, so the attack should be built first. GetAttackZones fills the
 * covered, low-covered and flanked lists in a fixed order, because the flanked list is derived
 * from the covered one. Stun state lives in stunnedTurn, currentlyStunned, delayLeft and
 * stunProtection on the controller, and is compared against Managers.U.currentPhase.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Febucci.UI;
using Renrovio;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using MoreMountains.Tools;
using UnityEngine;

/// <summary>
/// Static class so each method can be called as an extension on UnitControllerAI,
/// DestructibleObject or Unit.
/// </summary>
public static class EnemyUtils
{

    /// <summary>
    /// Creates the info box on first request and caches it in e.infoBox, so later calls reuse it. A
    /// dead unit gets null even if a box was cached before, and no new box is made for it.
    /// </summary>
    public static AIInfoBox GetInfoBox(this UnitControllerAI e)
    {
        return e.unit.isDead ? null : e.infoBox ?? (e.infoBox = Managers.UI.GetNewAIInfoBox(e.unit));
    }

    /// <summary>
    /// Same caching for a destructible object. Health of zero or below counts as destroyed and
    /// yields null.
    /// </summary>
    public static AIInfoBox GetInfoBox(this DestructibleObject e)
    {
        return e.currentHealth <= 0 ? null : e.infoBox ?? (e.infoBox = Managers.UI.GetNewAIInfoBox(e));
    }

    /// <summary>
    /// Builds an immediate area attack. Targeting follows a priority: targetSelf wins, then a
    /// random tile next to the hero, else the hero's tile. The shape selects the footprint of
    /// aoeRadius around that tile, and an unlisted shape throws ArgumentOutOfRangeException.
    /// </summary>
    public static void GetAOEAttack(this UnitControllerAI e)
    {
        var target = e.unit.currentAttackData.targetSelf
            ? e.unit.tile
            : e.unit.currentAttackData.targetHeroAdjacentTile
                ? TileUtils.AdjacentTiles(Managers.HERO.tile).Random()
                : Managers.HERO.tile;


        e.unit.attack = new Attack(e.unit, target, e.unit.currentAttackData.aoeShape switch {
            AIBehavior.AOEShape.Diamond => GeometryUtils.Diamond(target, e.unit.currentAttackData.aoeRadius), 
            AIBehavior.AOEShape.Circle => GeometryUtils.Circle(target, e.unit.currentAttackData.aoeRadius), 
            AIBehavior.AOEShape.Square => GeometryUtils.Square(target, e.unit.currentAttackData.aoeRadius), 
            AIBehavior.AOEShape.Cross => GeometryUtils.Cross(target, e.unit.currentAttackData.aoeRadius), 
            AIBehavior.AOEShape.X => GeometryUtils.XShape(target, e.unit.currentAttackData.aoeRadius), 
            _ => throw new ArgumentOutOfRangeException()
        }, target, Managers.HERO);
        // Set after construction so the Attack carries the behaviour's friendly-fire flag and
        // target filter.
        e.unit.attack.friendlyFire = e.unit.currentAttackData.friendlyFire;
        e.unit.attack.targetType = e.unit.currentAttackData.targetType;
    }


    /// <summary>
    /// Picks a tile next to target, loosening the filter in steps. First it wants tiles with no
    /// unit, no cover, no current hazard and a hazard counter of zero. If none exist, any tile
    /// without cover will do, and if still none, any adjacent tile. The choice among the survivors
    /// is random.
    /// </summary>
    public static Tile GetRandomEmptyAdjacentTile(Tile target)
    {
        var tiles = TileUtils.AdjacentTiles(target).Where(t => t.unit == null && t.cover == null && t.currentHazards.IsEmpty() && t.targetedByAHazard <= 0);

        if (tiles.IsEmpty())
        {
            tiles = TileUtils.AdjacentTiles(target).Where(t => t.cover == null);
            if (tiles.IsEmpty()) tiles = TileUtils.AdjacentTiles(target);
        }
        return tiles.Random();
    }

    /// <summary>
    /// Builds a telegraphed attack. It aims next to the hero when targetHeroAdjacentTile is set, or
    /// when targetAdjTileIfHazardOnHero is set and the hero's tile already holds a hazard or is
    /// aimed at by one. Otherwise it aims at the hero's tile. Adjacency goes through
    /// GetRandomEmptyAdjacentTile, so occupied or hazard tiles are avoided where possible.
    /// </summary>
    public static void GetDelayedAOEAttack(this UnitControllerAI e)
    {
        
        var target = e.unit.currentAttackData.targetHeroAdjacentTile || (e.unit.currentAttackData.targetAdjTileIfHazardOnHero && (Managers.HERO.tile.targetedByAHazard > 0 || !Managers.HERO.tile.currentHazards.IsEmpty())) ? 
                GetRandomEmptyAdjacentTile(Managers.HERO.tile)
                 : Managers.HERO.tile;
        

        // Checked after the adjacency choice so that targetSelf overrides it.
        if (e.unit.currentAttackData.targetSelf) target = e.unit.tile;

        // The zone is the warning shape at aoeWarningRadius when attackWarningIsAOE is set, else a
        // one-item list holding only the target tile.
        e.unit.attack = new Attack(e.unit, target, e.unit.currentAttackData.attackWarningIsAOE ? (e.unit.currentAttackData.aoeWarningShape switch {
            AIBehavior.AOEShape.Diamond => GeometryUtils.Diamond(target, e.unit.currentAttackData.aoeWarningRadius), 
            AIBehavior.AOEShape.Circle => GeometryUtils.Circle(target, e.unit.currentAttackData.aoeWarningRadius),
            AIBehavior.AOEShape.Square => GeometryUtils.Square(target, e.unit.currentAttackData.aoeWarningRadius),
            AIBehavior.AOEShape.Cross => GeometryUtils.Cross(target, e.unit.currentAttackData.aoeWarningRadius),
            AIBehavior.AOEShape.X => GeometryUtils.XShape(target, e.unit.currentAttackData.aoeWarningRadius),
            _ => throw new ArgumentOutOfRangeException()
        }) : target.ToSingletonList(), target, Managers.HERO);
        e.unit.attack.friendlyFire = e.unit.currentAttackData.friendlyFire;
        e.unit.attack.targetType = e.unit.currentAttackData.targetType;
        
        // Raises the tile's hazard counter. GetRandomEmptyAdjacentTile and the hero-hazard test
        // above both read it, so a later delayed attack aimed next to the hero passes over this
        // tile while cleaner ones remain.
        target.targetedByAHazard += 1;
    }


    /// <summary>
    /// Builds a single-target attack from the unit's own tile and the hero's tile, passing null
    /// where the area builders pass a zone list; friendly fire and target type are copied as in the
    /// other builders.
    /// </summary>
    public static void GetTileAttack(this UnitControllerAI e)
    {
        if (e.unit.currentAttackData.cancelIfLoseRange && e.unit.currentAttackData.attackMode is AIBehavior.AttackMode.Tile && GeometryUtils.DistanceTo(Managers.HERO, e.unit) > e.unit.currentAttackData.range)
        {
            e.unit.attack = null;
        }

        if (e.unit.currentAttackData.cancelIfLoseLOS && e.unit.currentAttackData.attackMode is AIBehavior.AttackMode.Tile && !LOSUtils.HasLineOfSightTo(e.unit.tile, Managers.HERO.tile))
        {
            e.unit.attack = null;
        }

        e.unit.attack = new Attack(e.unit, e.unit.tile, Managers.HERO.tile, null);
        e.unit.attack.friendlyFire = e.unit.currentAttackData.friendlyFire;
        e.unit.attack.targetType = e.unit.currentAttackData.targetType;
    }


    /// <summary>
    /// Spawns a new aim line under the shared highlight holder and returns it for the caller to
    /// keep. For Tile attacks it also spawns the matching blocked segment, stored in the
    /// second-shot field when secondShot is true, and aims the line at the hero's chest. For AOE
    /// and DelayedAOE it draws a curved arc toward the hero's tile instead.
    /// </summary>
    public static LineRenderer CreateShootHighlight(this UnitControllerAI e, bool secondShot = false)
    {

        var shootHighlight = Managers.B.enemyShootHighlight.Instantiate(Managers.B.enemyShootHighlightHolder);
        shootHighlight.SetMaterialParam("_isChara", 0f);

        if (e.unit.currentAttackData.attackMode is AIBehavior.AttackMode.Tile)
        {
            if (secondShot)
            {
                e.shootHighlightBlocked2 = Managers.B.enemyShootHighlightBlocked.Instantiate(Managers.B.enemyShootHighlightHolder);
                e.shootHighlightBlocked2.SetMaterialParam("_isChara", 0f);
            }
            else
            {

                e.shootHighlightBlocked = Managers.B.enemyShootHighlightBlocked.Instantiate(Managers.B.enemyShootHighlightHolder);
                e.shootHighlightBlocked.SetMaterialParam("_isChara", 0f);
            }

            // The blocked segment must already exist here, because SetStraightShootHighlight
            // writes to it when cover or darkness cuts the line.
            e.SetStraightShootHighlight(shootHighlight, Managers.HERO.chest, secondShot);
        }

        switch (e.unit.currentAttackData.attackMode)
        {
            case AIBehavior.AttackMode.AOE:
            case AIBehavior.AttackMode.DelayedAOE:
                e.SetCurvedShootHighlight(shootHighlight, Managers.HERO.tile);
                break;
        }

        return shootHighlight;
    }

    /// <summary>
    /// Removes each aim visual the controller holds. The blocked text warning fades over 0.25 s and
    /// its field is cleared. The two lines, the two blocked segments and the area preview have
    /// their GameObjects destroyed, and Unity's implicit bool checks skip any of them that are
    /// absent.
    /// </summary>
    public static void DestroyShootHighlight(this UnitControllerAI e)
    {
        if (e.blockedWarning != null)
        {
            e.blockedWarning.FadeOut(0.25f);
            e.blockedWarning = null;
        }

        if (e.shootHighlight)
        {
            UnityEngine.Object.Destroy(e.shootHighlight.gameObject);
        }
        
        if (e.shootHighlight2)
        {
            UnityEngine.Object.Destroy(e.shootHighlight2.gameObject);
        }

        if (e.shootHighlightBlocked)
        {
            UnityEngine.Object.Destroy(e.shootHighlightBlocked.gameObject);
        }
        
        if (e.shootHighlightBlocked2)
        {
            UnityEngine.Object.Destroy(e.shootHighlightBlocked2.gameObject);
        }

        if (e.aoePreview)
        {
            UnityEngine.Object.Destroy(e.aoePreview.gameObject);
        }
    }

    /// <summary>
    /// Refreshes aim feedback for a new target tile. The info box crosshair updates even when no
    /// line exists, unless the behaviour hides attack highlights. The line then follows the target:
    /// an arc in area modes, a straight line in Tile mode.
    /// </summary>
    public static void UpdateShootHighlight(this UnitControllerAI e, Tile target)
    {
        if (!e.unit.currentAttackData.noAttackHighlight)
            e.infoBox?.SetCrosshairPercent(target);
        
        if (e.shootHighlight == null) return;


        switch (e.unit.currentAttackData.attackMode)
        {
            case AIBehavior.AttackMode.AOE:
            case AIBehavior.AttackMode.DelayedAOE:
                e.SetCurvedShootHighlight(e.shootHighlight, target);
                break;
        }

        if (e.unit.currentAttackData.attackMode is AIBehavior.AttackMode.Tile)
        {
            e.UpdateStraightShootHighlight(target);
        }
    }

    /// <summary>
    /// Returns 0 when the enemy has no info box, otherwise the box's precision for that tile.
    /// </summary>
    public static int GetPrecisionToTile(this UnitControllerAI e, Tile target)
    {
        if (e.infoBox == null)
            return 0;

        return e.infoBox.GetPrecision(target);
    }

    /// <summary>
    /// Shows or hides both straight lines together and turns the blocked segments off whenever the
    /// lines are shown. A shown line puts the unit in AIM, turns it toward the target and redraws
    /// to half a unit above the tile's high position. A hidden line puts it back in IDLE and
    /// returns before any redraw.
    /// </summary>
    public static void UpdateStraightShootHighlight(this UnitControllerAI e, Tile target)
    {
        var shouldDisplay = e.CanDisplayStraightShootHighlight(target);
        e.shootHighlight.enabled = shouldDisplay;
        if (e.shootHighlight2) e.shootHighlight2.enabled = shouldDisplay;
        if (shouldDisplay) e.shootHighlightBlocked.enabled = false;
        if (shouldDisplay && e.shootHighlightBlocked2) e.shootHighlightBlocked2.enabled = false;
        
        e.unit.SetAnimState(shouldDisplay ? Unit.AnimState.AIM : Unit.AnimState.IDLE);


        if (!shouldDisplay) return;

        e.unit.LookTowards(target);
        e.SetStraightShootHighlight(e.shootHighlight, target.highPos.AddY(0.5f));
        
        if (e.shootHighlight2)
            e.SetStraightShootHighlight(e.shootHighlight2, target.highPos.AddY(0.5f), true);
    }
    

    /// <summary>
    /// The line needs the enemy to act next turn and to be visible. A null target passes once those
    /// hold; otherwise the tile must be in attackZone, so a hero standing just outside it hides the
    /// line.
    /// </summary>
    public static bool CanDisplayStraightShootHighlight(this UnitControllerAI e, Tile target)
    {

        if (!e.playNextTurn) return false;
        if (!e.unit.isVisible) return false;
        if (target == null) return true;

        if (!e.attackZone.Contains(target)) return false;

        return true;
    }
    /// <summary>
    /// Draws the straight aim line from the gun, using gunPos2 for the second shot, to target, and
    /// splits it when something blocks. Cover is not computed at all for TargetType.Everything.
    /// There are three cases: high cover, darkness, and open ground or low cover.
    /// </summary>
    public static void SetStraightShootHighlight(this UnitControllerAI e, LineRenderer lr, Vector3 target, bool secondShot = false)
    {
        var start = secondShot ? e.unit.gunPos2 : e.unit.GetCurrentGunPos();

        var source = e.unit.tile;
        DarknessArea darknessArea = null;
        var tileWithCover = e.unit.currentAttackData.targetType is Attack.TargetType.Everything ? null : LOSUtils.ComputeCoverFrom(target.ToPos().ToTile(), source, out darknessArea);

        // High cover cuts the shot where the cover position projects onto the gun-to-target line,
        // so the split lies on the line even when the cover sits off to one side. Example: start
        // (0,0,0), target (4,0,0) and cover at (2,0,1) give a projection of (2,0,0). The main line
        // then runs to x=2 and the blocked segment from x=2 to 4.
        if (tileWithCover != null && tileWithCover.cover.cover is TileBuilder.Cover.High)
        {
            var v1 = target - start;
            var v2 = tileWithCover.coverPos - start;

            var projection = start + Vector3.Project(v2, v1);

            lr.material.SetFloat("_isCover", 1);
            lr.Set(new List<Vector3>() { start, projection });

            if (secondShot)
            {
                e.shootHighlightBlocked2.Set(new List<Vector3>() { projection, target });
                e.shootHighlightBlocked2.material.SetFloat("_isCover", 1);
            }
            else
            {
                e.shootHighlightBlocked.Set(new List<Vector3>() { projection, target });
                e.shootHighlightBlocked.material.SetFloat("_isCover", 1);
            }

            // Both segments are hidden when the target lies 1.5 units or less from the enemy.
            lr.enabled = e.DistanceTo(target) > 1.5f;

            if (secondShot)
            {
                e.shootHighlightBlocked2.enabled = e.DistanceTo(target) > 1.5f;
            }
            else
            {
                e.shootHighlightBlocked.enabled = e.DistanceTo(target) > 1.5f;
            }

            // A single permanent cover warning is reused and moved to the new cover tile rather
            // than created again on every redraw.
            if (!e.blockedWarning)
            {
                e.blockedWarning = TextFeedback.NewPermanent().Init(tileWithCover, Managers.U.data.coverFeedbackText.GetLocalizedString(), TextFeedback.Color.BLUE);
            }
            else
            {
                e.blockedWarning.AnchorToTile(e.blockedWarning, tileWithCover);
            }
        }
        else if (darknessArea)
        {
            var v1 = target - e.unit.gunPos;
            var v2 = darknessArea.tile.highPos - start;

            var projection = start + Vector3.Project(v2, v1);

            lr.material.SetFloat("_isCover", 1);
            lr.Set(new List<Vector3>() { start, projection });
            if (secondShot)
            {
                e.shootHighlightBlocked2.Set(new List<Vector3>() { projection, target });
                e.shootHighlightBlocked2.material.SetFloat("_isCover", 1);
                e.shootHighlightBlocked2.enabled = e.DistanceTo(target) > 1.5f;
            }
            else
            {
                e.shootHighlightBlocked.Set(new List<Vector3>() { projection, target });
                e.shootHighlightBlocked.material.SetFloat("_isCover", 1);
                e.shootHighlightBlocked.enabled = e.DistanceTo(target) > 1.5f;
            }

            lr.enabled = e.DistanceTo(target) > 1.5f;

            if (e.blockedWarning) {
                e.blockedWarning.FadeOut(0.25f);
                e.blockedWarning = null;
            }
            e.blockedWarning = TextFeedback.NewPermanent().Init(darknessArea.tile, Managers.U.data.darknessFeedbackText.GetLocalizedString(), TextFeedback.Color.BLACK);
        }
        else
        {

            // Nothing blocks the shot, so the line goes straight to target. Low cover only sets
            // the material flag, marking the shot as covered without splitting it.
            if (tileWithCover?.cover?.cover == TileBuilder.Cover.Low)
            {
                lr.material.SetFloat("_isCover", 1);
            }
            else
            {
                lr.material.SetFloat("_isCover", 0);
            }

            lr.Set(new List<Vector3>() { start, target });

            if (e.blockedWarning != null)
            {
                e.blockedWarning.FadeOut(0.25f);
                e.blockedWarning = null;
            }

            lr.enabled = e.DistanceTo(target) > 1.5f;

            e.shootHighlightBlocked.enabled = false;
            
            if (secondShot)
            {
                e.shootHighlightBlocked2.enabled = false;
            }
        }
    }
    

    /// <summary>
    /// Draws the lob arc for area attacks from parabola points sampled at the fractions from
    /// ListUtils.UnitFractions(e, 15). The arc runs from the gun to half a unit above the built
    /// attack's source tile; target only decides whether the preview shows. It returns early when
    /// no attack is built. The area preview is created once at the source and afterwards only
    /// toggled, and the material flag is set when the target is out of the zone.
    /// </summary>
    public static void SetCurvedShootHighlight(this UnitControllerAI e, LineRenderer lr, Tile target)
    {
        if (e == null || e.unit == null || e.unit.attack == null) return;
        var source = e.unit.attack.source;
        lr.Set(ListUtils.UnitFractions(e, 15).Select(f => Vector3Utils.ParabolaTo(e.unit.GetCurrentGunPos(), source.highPos.AddY(0.5f), 4f, f)).ToList());
        
        if (e.aoePreview == null)
        {
            e.aoePreview = Managers.B.enemyAOEPreviewPrefab.Instantiate(Managers.B.enemyShootHighlightHolder, source.highPos);
        }
                    
        var inRange = e.attackZone.Contains(target);

        e.aoePreview.SetActive(inRange);
        lr.material.SetFloat("_isCover", ((!inRange).ToInt()));
    }

    
    /// <summary>
    /// Recomputes the three derived zones. When the behaviour hides highlights, each list is
    /// created if missing and emptied, so readers never get null or stale tiles. Otherwise order
    /// matters: GetFlankedAttackZone subtracts coveredAttackZone, so the covered list must be
    /// assigned first.
    /// </summary>
    public static void GetAttackZones(this UnitControllerAI e)
    {
        if (e?.unit?.currentAttackData == null) return;
        if (e.unit.currentAttackData.noAttackHighlight)
        {
            e.coveredAttackZone ??= new List<Tile>();
            e.coveredAttackZone.Clear();
            
            e.lowCoveredAttackZone ??= new List<Tile>();
            e.lowCoveredAttackZone.Clear();
            
            e.flankedAttackZone ??= new List<Tile>();
            e.flankedAttackZone.Clear();
            return;
        }
        
        var attackZone = e.GetAttackZone();
        e.coveredAttackZone = e.GetCoveredAttackZone(ref attackZone);
        e.lowCoveredAttackZone = e.GetLowCoveredAttackZone(ref attackZone);
        e.flankedAttackZone = e.GetFlankedAttackZone(ref attackZone);
    }


    /// <summary>
    /// CoversOnly attacks get an empty zone. Otherwise the attack mode picks the zone builder, and
    /// an unlisted mode throws.
    /// </summary>
    public static List<Tile> GetAttackZone(this UnitControllerAI e)
    {
        if (e.unit.currentAttackData.targetType == Attack.TargetType.CoversOnly)
            return new List<Tile>();

        return e.unit.currentAttackData.attackMode switch {
            AIBehavior.AttackMode.Tile => e.GetTileAttackZone(),
            AIBehavior.AttackMode.AOE => e.GetAOEAttackZone(),
            AIBehavior.AttackMode.DelayedAOE => e.GetDelayedAOEAttackZone(),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Uses the same target and shape choice as GetAOEAttack but only returns the tiles, storing no
    /// attack, and the adjacent pick is re-rolled on each call. Null attack data makes the switched
    /// value null, which reaches the discard arm and throws.
    /// </summary>
    public static List<Tile> GetPossibleAOEAttackZone(this UnitControllerAI e)
    {
        var target = e.unit.currentAttackData?.targetSelf == true
        ? e.unit.tile
        : e.unit.currentAttackData?.targetHeroAdjacentTile == true
            ? TileUtils.AdjacentTiles(Managers.HERO.tile).Random()
            : Managers.HERO.tile;
        
        return e.unit.currentAttackData?.aoeShape switch {
            AIBehavior.AOEShape.Diamond => GeometryUtils.Diamond(target, e.unit.currentAttackData.aoeRadius),
            AIBehavior.AOEShape.Circle => GeometryUtils.Circle(target, e.unit.currentAttackData.aoeRadius),
            AIBehavior.AOEShape.Square => GeometryUtils.Square(target, e.unit.currentAttackData.aoeRadius),
            AIBehavior.AOEShape.Cross => GeometryUtils.Cross(target, e.unit.currentAttackData.aoeRadius),
            AIBehavior.AOEShape.X => GeometryUtils.XShape(target, e.unit.currentAttackData.aoeRadius),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Starts from a circle of the weapon range around the enemy. Without cancelIfLoseRange it adds
    /// a circle of the board's line-of-sight distance around the hero; with it, fogged tiles are
    /// dropped. With cancelIfLoseLOS only tiles the enemy can see are kept. Example: range 3 with
    /// cancelIfLoseRange set gives the radius-3 circle minus fogged tiles.
    /// </summary>
    public static List<Tile> GetTileAttackZone(this UnitControllerAI e)
    {
        return GeometryUtils.Circle(e.unit.tile, e.unit.currentAttackData.range)
                .Union(e.unit.currentAttackData.cancelIfLoseRange ? new List<Tile>() : GeometryUtils.Circle(Managers.HERO.tile, Managers.B.data.lineOfSightDistance))
                .Where(t => !e.unit.currentAttackData.cancelIfLoseRange || !t.isInFog)
                .Where(t => !e.unit.currentAttackData.cancelIfLoseLOS || LOSUtils.HasLineOfSightTo(e.unit.tile, t))
                .ToList();
    }


    /// <summary>
    /// Returns the area around the built attack's source, or an empty list when there is no attack
    /// data or no attack yet. It should therefore be called after GetAOEAttack.
    /// </summary>
    public static List<Tile> GetAOEAttackZone(this UnitControllerAI e)
    {
        if (e?.unit?.currentAttackData == null || e?.unit?.attack?.source == null) return new List<Tile>();
        
        return e.unit.currentAttackData.aoeShape switch {
            AIBehavior.AOEShape.Diamond => GeometryUtils.Diamond(e.unit.attack.source, e.unit.currentAttackData.aoeRadius),
            AIBehavior.AOEShape.Circle => GeometryUtils.Circle(e.unit.attack.source, e.unit.currentAttackData.aoeRadius),
            AIBehavior.AOEShape.Square => GeometryUtils.Square(e.unit.attack.source, e.unit.currentAttackData.aoeRadius),
            AIBehavior.AOEShape.Cross => GeometryUtils.Cross(e.unit.attack.source, e.unit.currentAttackData.aoeRadius),
            AIBehavior.AOEShape.X => GeometryUtils.XShape(e.unit.attack.source, e.unit.currentAttackData.aoeRadius),
            _ => throw new ArgumentOutOfRangeException()
        };
    }
    /// <summary>
    /// With attackWarningIsAOE, returns the warning shape around the attack's source. Otherwise it
    /// falls through to a one-tile list holding only the source. When there is no attack or source
    /// it returns null rather than an empty list.
    /// </summary>
    public static List<Tile> GetDelayedAOEAttackZone(this UnitControllerAI e)
    {
        if (e?.unit?.currentAttackData != null)
        {
            if (e?.unit?.attack?.source != null)
            {
                if (e.unit.currentAttackData.attackWarningIsAOE)
                {
                    return e.unit.currentAttackData.aoeWarningShape switch {
                        AIBehavior.AOEShape.Diamond => GeometryUtils.Diamond(e.unit.attack.source, e.unit.currentAttackData.aoeWarningRadius),
                        AIBehavior.AOEShape.Circle => GeometryUtils.Circle(e.unit.attack.source, e.unit.currentAttackData.aoeWarningRadius),
                        AIBehavior.AOEShape.Square => GeometryUtils.Square(e.unit.attack.source, e.unit.currentAttackData.aoeWarningRadius),
                        AIBehavior.AOEShape.Cross => GeometryUtils.Cross(e.unit.attack.source, e.unit.currentAttackData.aoeWarningRadius),
                        AIBehavior.AOEShape.X => GeometryUtils.XShape(e.unit.attack.source, e.unit.currentAttackData.aoeWarningRadius),
                        _ => throw new ArgumentOutOfRangeException()
                    };
                }
            }
        }
        
        if (e is null) return null;
        if (e.unit is null) return null;
        if (e.unit.attack == null) return null;
        if (e.unit.attack.source is null) return null;
        
        return e.unit.attack.source.ToSingletonList();
    }

    /// <summary>
    /// Only the two cover-aware target types get a list; any other type gets an empty one. A zone
    /// tile is kept when ComputeCoverFrom finds a cover tile between it and the attacker. The
    /// attacker is the attack's source if one is built, else the unit's tile, and the darkness
    /// output is discarded.
    /// </summary>
    public static List<Tile> GetCoveredAttackZone(this UnitControllerAI e, ref List<Tile> attackZone)
    {
        if ((e != null ? e.unit?.currentAttackData?.targetType : null) != Attack.TargetType.UnitsWithCover
            && (e != null ? e.unit?.currentAttackData?.targetType : null) != Attack.TargetType.TargetOrTheirCoverAndEverythingBefore)
            return new List<Tile>();

        var attacker = e.unit.attack?.source ?? e.unit.tile;
        var result = new List<Tile>(attackZone.Count);
        
        for (int i = 0; i < attackZone.Count; i++)
        {
            var t = attackZone[i];
            if (t == null) continue;
            
            var src = attacker;
            DarknessArea unused;
            var hi = LOSUtils.ComputeCoverFrom(t, src, out unused);
            if (hi != null) result.Add(t);
        }

        return result;
    }
    
    /// <summary>
    /// Uses the same cover test, narrowed to tiles whose cover builder reports Low, so these tiles
    /// are a subset of the covered list.
    /// </summary>
    public static List<Tile> GetLowCoveredAttackZone(this UnitControllerAI e, ref List<Tile> attackZone)
    {
        if((e != null ? e.unit?.currentAttackData?.targetType : null) != Attack.TargetType.UnitsWithCover 
           && (e != null ? e.unit?.currentAttackData?.targetType : null) != Attack.TargetType.TargetOrTheirCoverAndEverythingBefore)
            return new List<Tile>();
 
        var attacker = e.unit.attack?.source ?? e.unit.tile;
        var result = new List<Tile>(attackZone.Count);
        
        for (int i = 0; i < attackZone.Count; i++)
        {
            var t = attackZone[i];
            if (t == null) continue;
       
            var src = attacker;
            DarknessArea unused;
            var hi = LOSUtils.ComputeCoverFrom(t, src, out unused);
            if (hi == null) continue;
            var hasLow = hi.builder != null && hi.builder.GetCover() == TileBuilder.Cover.Low;
            if (hasLow) result.Add(t);
        }

        return result;
    }

    /// <summary>
    /// Returns the zone tiles not in coveredAttackZone, read from the controller, so
    /// GetCoveredAttackZone must have run first. Example: zone {A,B,C} with covered {B} gives
    /// {A,C}.
    /// </summary>
    public static List<Tile> GetFlankedAttackZone(this UnitControllerAI e, ref List<Tile> attackZone)
    {
        var nonNull = attackZone.NotNull();
        if (nonNull == null) return null;
        return nonNull.Except(e.coveredAttackZone).ToList();
    }

    /// <summary>
    /// Idle animation speed is the product of two factors: 2 when acting next turn (else 1) and 0.3
    /// while a stun visual exists (else 1). Example: stunned and queued gives 2 × 0.3 = 0.6. The
    /// next-turn tooltip is added or removed to match playNextTurn.
    /// </summary>
    public static void SetPlayNextTurnFeedbacks(this UnitControllerAI e)
    {
        var feedbackSpeed = e.stunFeedback == null ? 1 : 0.3f;
        var turnSpeed = e.playNextTurn ? 2 : 1;
        e.unit.SetIdleSpeed(turnSpeed * feedbackSpeed);

        if (e.playNextTurn)
        {
            e.unit.tooltipTrigger.AddContent(Managers.U.data.attackNextTurnTooltip);
        }
        else
        {
            e.unit.tooltipTrigger.RemoveContent(Managers.U.data.attackNextTurnTooltip);
        }
    }

    /// <summary>
    /// Tweens the dissolve shader parameter to 1 over 1.5 s. After 1 s it clears the tile's entity
    /// only if that tile still points at this unit, so another unit standing there is left alone,
    /// then destroys the GameObject and the controller.
    /// </summary>
    public static void Dissolve(this UnitControllerAI e)
    {
        e.unit.TweenMaterialParamTo("_dissolve", 1, 1.5f);
        
        e.Wait(1, () => {
            if (e.unit.tile?.unit == e.unit)
            {
                e.unit.tile.entity = null;
                e.unit.tile = null;
            }

            UnityEngine.Object.Destroy(e.gameObject);
            UnityEngine.Object.Destroy(e);
        });
    }

    /// <summary>
    /// The guard keeps repeat calls from adding a second icon; the spawn effect is not stored.
    /// </summary>
    public static void SetCanBeInterruptedFeedback(this UnitControllerAI e)
    {
        if (e.canInterruptFeedback != null) return;
        e.canInterruptFeedback = Managers.U.powerData.InterruptFXVisual.Instantiate(e.unit.feedbackHolder, e.unit.overHead + 0.5f * Vector3.up);
        Managers.U.powerData.InterruptFXSpawn.Instantiate(e.unit.feedbackHolder, e.unit.overHead + 0.5f * Vector3.up);
    }

    /// <summary>
    /// Shrinks the icon with a bounce over 0.5 s, then destroys it. The field is cleared at once,
    /// so a new icon can be set while the tween plays.
    /// </summary>
    public static void RemoveCanBeInterruptedFeedback(this UnitControllerAI e)
    {
        if (e.canInterruptFeedback == null) return;

        e.canInterruptFeedback.ScaleTo(0f, 0.5f, Style.BounceOut).ThenDestroy(e.canInterruptFeedback);
        e.canInterruptFeedback = null;
    }

    /// <summary>
    /// Turns the interrupt icon into the stunned state after 0.35 s. The icon drops one unit over
    /// 0.2 s, then a burst plays at the chest and the stun material ramps in. The animator freezes
    /// once the unit is neither hurt nor dead, and the freeze sound starts. Stun uses this path
    /// instead of its usual visuals.
    /// </summary>
    public static void SetStunInterruptedFeedback(this UnitControllerAI e)
    {
        if (e.canInterruptFeedback == null) return;
        
        e.Wait(0.35f, () => {
            e.canInterruptFeedback.MoveLocalBy(Vector3.down, 0.2f).Then(() => {
                UnityEngine.Object.Destroy(e.canInterruptFeedback);
                Managers.U.powerData.InterruptFXBurst.Instantiate(e.unit.feedbackHolder, e.unit.chest);
                
                e.When(() => e.unit.animState != Unit.AnimState.HURT && !e.unit.isDead, () => e.unit.animator.speed = 0);
                e.unit.TweenMaterialParamTo("_isStunned", 1, 0.5f);
                e.unit.unitSounds.StartFreeze();
                
                e.canInterruptFeedback = null;
            });
        });
    }

    /// <summary>
    /// Runs only when the unit is stunned this phase or was last phase. It plays the leave-stun
    /// effect, restores animator speed to 1 and ramps the stun material out. Unstun calls it when
    /// no regular stun icon exists.
    /// </summary>
    public static void OutOfInterruptStunFeedback(this UnitControllerAI e)
    {
        if (!e.IsStunned() && !e.WasStunnedLastTurn()) return;
        
        Managers.U.powerData.InterruptOutOfStun.Instantiate(e.unit.feedbackHolder, e.unit.chest);
        e.unit.animator.speed = 1;
        e.unit.TweenMaterialParamTo("_isStunned", 0, 0.5f);
    }
    
    /// <summary>
    /// Maps a status to the unit flag that shows it. PROTECTED and ICE_SHIELD both read
    /// isProtected, STUN is false for units without an AI controller, and unknown statuses throw.
    /// </summary>
    public static bool AlreadyHasStatus(this Unit u, StatBonusData.StatusType status)
    {
        return status switch {
            StatBonusData.StatusType.PROTECTED => u.isProtected,
            StatBonusData.StatusType.STUN => u.ai?.currentlyStunned == true,
            StatBonusData.StatusType.ICE_SHIELD => u.isProtected,
            StatBonusData.StatusType.EVASIVE => u.evasive,
            StatBonusData.StatusType.BULLS_EYE => u.bullsEye,
            StatBonusData.StatusType.NEXT_ATTACK_STUNS => u.nextAttackStuns,
            _ => throw new ArgumentOutOfRangeException(nameof(status), status, null)
        };
    }

    /// <summary>
    /// Marking an already marked enemy does nothing. Otherwise it fires OnMarked, shows red MARKED
    /// text for 0.75 s, plays the apply effect and keeps the overhead marker in markFeedback for
    /// Unmark.
    /// </summary>
    public static void Mark(this UnitControllerAI e)
    {
        if (e.markFeedback != null) return;
        
        e.unit.OnMarked.Invoke();
        
        TextFeedback.NewTransient(0.75f).Init(e.unit, "MARKED", TextFeedback.Color.RED);

        Managers.U.applyMarkPrefab.Instantiate(e.unit.feedbackHolder, e.unit.chest);
        e.markFeedback = Managers.U.markedPrefab.Instantiate(e.unit.feedbackHolder, e.unit.overHead);
    }
    
    
    /// <summary>
    /// Does nothing when the enemy is not marked; otherwise the marker shrinks away and the field
    /// is cleared at once.
    /// </summary>
    public static void Unmark(this UnitControllerAI e)
    {
        if (e.markFeedback == null) return;
        
        e.markFeedback.ScaleTo(0f, 0.5f, Style.BounceOut).ThenDestroy(e.markFeedback);
        e.markFeedback = null;
    }

    /// <summary>
    /// Reads the run's StunChance stat as a percent, and 0 skips the roll. Example: 25 gives a
    /// one-in-four roll. A success still passes through TryStun's checks, so the stun can still be
    /// refused.
    /// </summary>
    public static void TryApplyStunChance(this UnitControllerAI e)
    {
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.StunChance) == 0)
            return;
        if (!RandomUtils.PercentChance(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.StunChance)))
            return;
        
        e.TryStun();
    }

    /// <summary>
    /// Refuses while the enemy is the unit currently playing, has stun protection left or is
    /// digging; returns whether Stun ran.
    /// </summary>
    public static bool TryStun(this UnitControllerAI e)
    {
        if (Managers.U.playingUnit == e.unit) return false;
        if (e.stunProtection > 0) return false;
        if (e.isDigging) return false;
        e.Stun();
        return true;
    }

    /// <summary>
    /// Bosses and elites freeze for 2, others for the run's FreezeDuration stat. stunnedTurn
    /// becomes currentPhase + duration − 2, so phase 10 with duration 2 gives 10, and IsStunned
    /// holds while the phase is at most 10. The duration is added to delayLeft, and bosses and
    /// elites gain duration + 2 stun protection, for example 4.
    /// </summary>
    public static void Stun(this UnitControllerAI e)
    {
        // A queued attack's aim visuals are removed first, before the unit null check.
        if (e.nextTurnAction == UnitControllerAI.Action.Attack) e.DestroyShootHighlight();
        if (e.unit == null) return;
        var duration = e.unit.isBossOrElite ? 2 : Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.FreezeDuration);
        
        e.unit.OnGetStunned.Invoke();
        PowerUtilsPlayer.OnEnemyStun(e.unit);
        e.stunnedTurn = Managers.U.currentPhase + duration - 2;
        e.currentlyStunned = true;

        if (e.unit.isBossOrElite) e.stunProtection += duration + 2;
        e.delayLeft += duration;

        // When the interrupt icon is showing, SetStunInterruptedFeedback plays the stun visuals in
        // place of the usual material ramp, icon and effect.
        if (e.canInterruptFeedback == null)
        {
            e.unit.TweenMaterialParamTo("_isStunned", 1, 0.5f);
            if (e.stunFeedback == null)
            {
                e.stunFeedback = Managers.U.stunnedPrefab.Instantiate(e.unit.feedbackHolder, e.unit.head);
            }
            
            Managers.U.stunPrefab.Instantiate(e);
        }
        else
        {
            e.SetStunInterruptedFeedback();
        }

        e.SetPlayNextTurnFeedbacks();
    }

    /// <summary>
    /// Unstuns only when stunnedTurn is above 0 and the current phase has passed it; returns
    /// whether it did.
    /// </summary>
    public static bool TryUnstun(this UnitControllerAI e)
    {
        if (e.stunnedTurn <= 0) return false;
        if (e.IsStunned()) return false;
        e.Unstun();
        return true;
    }

    /// <summary>
    /// True while stunnedTurn is non-negative and not behind the current phase. For example,
    /// stunnedTurn 10 counts at phase 10 but not at 11.
    /// </summary>
    public static bool IsStunned(this UnitControllerAI e)
    {
        return e.stunnedTurn >= 0 && e.stunnedTurn >= Managers.U.currentPhase;
    }

    /// <summary>
    /// The same test with one phase of grace: stunnedTurn 10 still counts at phase 11.
    /// </summary>
    public static bool WasStunnedLastTurn(this UnitControllerAI e)
    {
        return e.stunnedTurn >= 0 && e.stunnedTurn >= Managers.U.currentPhase - 1;
    }

    /// <summary>
    /// Clears the stunned flag, fires the unstun hook and stops the freeze sound, but only while
    /// the flag is set. Without a regular stun icon, the interrupt-style exit runs instead.
    /// Otherwise the icon shrinks away and the stun material ramps to 0.
    /// </summary>
    public static void Unstun(this UnitControllerAI e)
    {
        if (e.currentlyStunned)
        {
            e.currentlyStunned = false;
            
            PowerUtilsPlayer.OnEnemyUnstun(e.unit);
            e.unit.unitSounds.StopFreeze();
        }

        if (e.stunFeedback == null)
        {
            e.OutOfInterruptStunFeedback();
            return;
        }

        e.stunFeedback.ScaleTo(0f, 0.5f, Style.BounceOut).ThenDestroy(e.stunFeedback);
        e.stunFeedback = null;
        e.unit.TweenMaterialParamTo("_isStunned", 0, 0.5f);
    }

    /// <summary>
    /// Bleed stacks: each call adds amount to bleedDamage and replays the text and apply effect.
    /// Only the first call creates the ongoing visual, which is also registered in the unit's
    /// renderers list.
    /// </summary>
    public static void ApplyBleed(this UnitControllerAI e, int amount)
    {
        e.bleedDamage += amount;
        TextFeedback.NewTransient(0.75f).Init(e.unit, "BLEEDING", TextFeedback.Color.RED);

        Managers.U.applyBleedPrefab.Instantiate(e);

        if (e.bleedFeedback != null) return;

        e.bleedFeedback = Managers.U.ongoingBleedPrefab.Instantiate(e.transform, e.unit.chest);
        e.unit.renderers.Add(e.bleedFeedback.GetComponent<Renderer>());
    }

    /// <summary>
    /// Deals the accumulated bleed as damage credited to the hero on each call; nothing here lowers
    /// bleedDamage.
    /// </summary>
    public static void TryBleed(this UnitControllerAI e)
    {
        if (e.bleedDamage <= 0) return;
        e.unit.TakeDamage(e.bleedDamage, AttackUtils.DamageSource.Bleed, Managers.HERO, color: TextFeedback.Color.RED);
    }

    /// <summary>
    /// If the hero's orb sits on this enemy's tile, moves it to an empty tile; does nothing when
    /// there is no orb.
    /// </summary>
    public static void TryUnAnchorOrb(this UnitControllerAI e)
    {
        if (Managers.HERO.player.orb == null) return;
        if (Managers.HERO.player.orb.tile != e.unit.tile) return;
        Managers.HERO.player.orb.AnchorToEmptyTile();
    }
}
