/*
 * Per-cell state and behaviour of the board grid. Each Tile holds its grid position, the entity on
 * it, props, triggers, hazards and fog state, and converts implicitly to and from Vector2Int and
 * Unit. Unbake registers the tile in Managers.B.grid and clears its baked references. Start builds
 * the feedback tweens, and Update then advances them every frame. Hover and click handlers drive
 * the tooltip, tile selector and path preview. SetAltitude lowers the tile through the tide tween
 * until TrySink destroys it and drowns or kills whoever stands on it.
 */
using System.Collections.Generic;
using System.Linq;
using Febucci.UI;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using Unity.VisualScripting;
using UnityEngine.EventSystems;
using static Renrovio.CoolUtils.PositionUtils;
using static Renrovio.CoolUtils.ListUtils;

public partial class Tile : MonoBehaviour
{
    public bool editBakedData;
    public Vector2Int pos;

    public Cover cover;

    public bool editState;
    /// <summary>
    /// Serialized by reference so any ITargetableEntity implementation can be stored; unit,
    /// destructibleObject and damageableEntity are casts of this field and return null when it
    /// holds another type.
    /// </summary>
    [SerializeField] [SerializeReference]
    public ITargetableEntity entity;
    public Prop floorProp;
    public Prop prop;
    public EventTrigger uniqueTrigger;
    public SkinReward skinRewardUniqueTrigger;
    public List<EventTrigger> triggers;
    public FogState fogState;

    public List<DarknessArea> darknessArea;

    public bool currSeeBehind = false;
    public bool setForSink = false;
    public bool couldBeNotWalkableNextTurn = false;
    public int targetedByAHazard = 0;
    public List<Hazard> currentHazards;
    public Door door;

    /// <summary>
    /// Values order fog strength from CLEAR (0) to FOG (2); NONE is the reset value Unbake writes
    /// before any fog is applied.
    /// </summary>
    public enum FogState
    {
        NONE = -1,
        FOG = 2,
        HALF_FOG = 1,
        CLEAR = 0
    }

    [SerializeField]
    public struct PreviousUnitValues
    {
        public bool wasFullLife;
        public bool wasAttacking;
    }

    public PreviousUnitValues previousUnitValues;

    public TileBuilder builder;

    public Transform baseVisuals;
    public Transform visualsHolder;
    public GameObject LDCube;
    public Renderer feedbackRenderer;
    public Renderer feedbackRenderer2;

    public TooltipTrigger tooltipTrigger;
    public List<TileTween> tweens = new ();
    public TileTween fogTween;
    public TileTween moveTween;
    public TileTween grassTween;
    public TileTween fullCoverTween;
    public TileTween partialCoverTween;
    public TileTween attackTween;
    public TileTween tideTween;

    public Unit unit => entity as Unit;
    public DestructibleObject destructibleObject => entity as DestructibleObject;
    public IDamageableEntity damageableEntity => entity as IDamageableEntity;

    public int x => pos.x;
    public int y => pos.y;
    public bool isInFog => fogState == FogState.FOG;

    public Vector3 worldPos => new (x, 0, y);
    /// <summary>
    /// Uses the transform height while the tile is registered in the grid; once PrepareToSink
    /// removes it, the board's deep-water altitude is reported instead.
    /// </summary>
    public float altitude => Managers.B.grid.Get(pos) != null ? this.GetY() : Managers.B.data.deepWaterAltitude;
    public Vector3 highPos => new (x, altitude, y);
    /// <summary>
    /// Difficult floors place the walk point 0.25 below the surface, e.g. altitude 1 gives 0.75; a
    /// missing builder falls back to highPos.
    /// </summary>
    public Vector3 walkPos => builder?.floor is TileBuilder.Floor.Difficult ? highPos.AddY(-0.25f) : highPos;
    public Vector3 coverPos => walkPos;
    /// <summary>
    /// GetCover reports None when no Cover component is assigned, so the builder's cover setting
    /// alone does not make a tile cover.
    /// </summary>
    public bool isCover => builder.GetCover() != TileBuilder.Cover.None;

    /// <summary>
    /// Scans all portals on every access, matching only active and enabled ones; isPortal and
    /// isEvilPortal repeat the scan.
    /// </summary>
    public Portal portal => Managers.PORTALS.allPortals.FirstOrDefault(p => p.isActiveAndEnabled && p.tile == this);
    public bool isPortal => portal != null;

    public bool isEvilPortal => isPortal && portal.isEvil;
    public bool walkable => builder.coverData.walkable;
    public bool seeThrough => builder.coverData.seeThrough;
    public int costToExit => builder.floorData.costToExit;
    public bool containsDarkness => darknessArea.Any(d => !d.isDissipated);

    /// <summary>
    /// A position converts by grid lookup, so cells with no registered tile, including removed
    /// sinking tiles, give null.
    /// </summary>
    public static implicit operator Tile(Vector2Int v2i) => Managers.B.grid.Get(v2i);
    public static implicit operator Vector2Int(Tile t) => t.pos;
    public static implicit operator Tile(Unit u) => u.tile;
    public static implicit operator Unit(Tile t) => t.unit;


    /// <summary>
    /// The position comes from the transform, the transform is moved onto that cell at height 0,
    /// the tile is registered, and runtime references are emptied for later setup to refill.
    /// </summary>
    public void Unbake()
    {
        pos = transform.position.ToPos();
        transform.position = worldPos;
        name = $"Tile ({x},{y})";
        if (builder.cover != TileBuilder.Cover.None) name += $" ({builder.cover.ToString()} Cover)";
        Managers.B.grid.AddTile(this);

        prop = null;
        floorProp = null;
        cover = null;

        fogState = FogState.NONE;

        tooltipTrigger.content.Clear();

        triggers = new List<EventTrigger>();
        uniqueTrigger = null;
        skinRewardUniqueTrigger = null;
    }

    public void Start()
    {
        if (isPortal) this.AddY(0.15f);

        InitTweens();

        // Keeps the builder's cover enum in step with the Cover component: no component means no
        // cover.
        if (cover == null) builder.cover = TileBuilder.Cover.None;
    }

    public void Update()
    {
        tweens.ForEach(t => t.Update());

        // IsUnityNull also catches a destroyed Unity object; clearing the field lets entity !=
        // null checks such as IsInRange treat the tile as empty.
        if (entity.IsUnityNull())
            entity = null;
    }

    public void OnDrawGizmos()
    {
        if (builder.cover == TileBuilder.Cover.None) return;
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(highPos, Vector3.one);
    }

    public void OnHoverEnter()
    {
        // The tooltip is claimed only when no other trigger holds the cursor and combat input is
        // enabled.
        if (Managers.UI.cursorHolder.currentTooltipTrigger == null && !Managers.L.combatInputDisabled)
            Managers.UI.SetCurrentToolTipTrigger(tooltipTrigger);

        portal?.OnHoverEnter();
        Managers.HERO.player.needUpdateSeeBehind = true;
        DelayUtils.WaitForFrames(this, 2, () => Managers.B.UpdateCoverFeedbacks());
        Managers.CAM.UpdateFogMoveCamera();
        Managers.U.ForceInfoBoxUpdateForAll();

        // Selector and path preview apply only to empty tiles in the hero's walk range.
        if (IsInRange()) OnHoverEnterInRange();
    }

    public void OnHoverEnterInRange()
    {
        Managers.B.ShowTileSelector(this);
        Managers.HERO.player.currentPath = Managers.HERO.player.GetNewPathTo(this, null);
        // The path highlight is shown only when free movement is off.
        Managers.HERO.player.SetCurrentPathHighlight(!Managers.B.freeMove);
        PowerUtilsPlayer.OnHoverEnterTileInRange(this);
    }

    public void OnHoverExit()
    {
        PowerUtilsPlayer.OnHoverExitTile(this);
        // Releases the cursor only if this tile's own trigger holds it, so a tooltip claimed
        // elsewhere survives.
        if (Managers.UI.cursorHolder.currentTooltipTrigger == tooltipTrigger)
            Managers.UI.cursorHolder.currentTooltipTrigger = null;

        portal?.OnHoverExit();
        Managers.HERO.player.needUpdateSeeBehind = true;

        if (IsInRange()) OnHoverExitInRange();
    }

    public void OnHoverExitInRange()
    {
        // The selector stays visible while an entity is hovered.
        if (Managers.CONTROLS.hoveredEntity == null) Managers.B.HideTileSelector();
        Managers.HERO.player.SetCurrentPathHighlight(false);
    }

    /// <summary>
    /// Occupied tiles never count as in range, even when listed in the hero's walk range.
    /// </summary>
    public bool IsInRange()
    {
        if (entity != null) return false;
        return Managers.HERO.tilesInWalkRange.Contains(this);
    }

    public void OnClicked()
    {
        portal?.HidePreview();
        Managers.HERO.player.OnMovementRequested();
        Managers.B.HideTileSelector();
    }

    public void OnHeroFinishMovement()
    {
        triggers.NotNull().Clone().ForEach(t => t.OnStep());
    }

    /// <summary>
    /// Only full FOG hides the occupant and its collider; half fog keeps them visible. The fog
    /// feedback fades to 1 minus the fog value, e.g. HALF_FOG with fogGradientStrength 40 gives 0.4
    /// and a target of 0.6, over 0.5 seconds, or at once when instant.
    /// </summary>
    public void TweenFogTo(FogState newFogState, bool instant = false)
    {
        fogState = newFogState;

        // A Unit takes precedence; the destructible branch runs only when the entity is not a
        // Unit.
        if (unit != null)
        {
            unit.SetVisible(!isInFog, instant);
            if (unit.colider != null) unit.colider.SetActive(!isInFog);
        }
        else if (destructibleObject != null)
        {
            destructibleObject.SetVisible(!isInFog, instant);
            if (destructibleObject.colider != null) destructibleObject.colider.SetActive(!isInFog);
        }

        if (skinRewardUniqueTrigger != null) skinRewardUniqueTrigger.SetVisible(!isInFog);

        fogTween.Start(1f - GetFogValue(fogState), instant ? 0f : 0.5f, default(Style), null);
    }

    public float GetFogValue(FogState fs) => fs switch
    {
        FogState.FOG => 1f,
        FogState.HALF_FOG => Managers.B.data.fogGradientStrength / 100f,
        FogState.CLEAR => 0f,
        _ => -1f
    };

    /// <summary>
    /// Leaves the fog and grass feedbacks untouched and zeroes only the four zone feedbacks after
    /// finishing their tweens.
    /// </summary>
    public void StopMoveZone()
    {
        moveTween.Finish();
        attackTween.Finish();
        partialCoverTween.Finish();
        fullCoverTween.Finish();

        TileUtils.SetMultipleFeedbacks(this, new (TileUtils.Feedback, float)[]
        {
            (TileUtils.Feedback.Move, 0f),
            (TileUtils.Feedback.CoverLow, 0f),
            (TileUtils.Feedback.Attack, 0f),
            (TileUtils.Feedback.Cover, 0f)
        });
    }

    public void SetMoveZone(bool active, float delay, float duration)
    {
        // Unity's overloaded equality makes this true for a tile whose GameObject was destroyed,
        // such as a sunk one.
        if (this == null) return;

        moveTween.Finish();
        attackTween.Finish();
        partialCoverTween.Finish();
        fullCoverTween.Finish();

        // Delay is eased and halved and added to the duration; e.g. if EaseIn(delay) is 0.4,
        // easedDelay is 0.2 and with duration 0.3 every tween runs 0.5 with the Prel-based easing.
        float easedDelay = Renrovio.CoolerTween.Utils.Utils.EaseIn(delay) * 0.5f;
        float totalDuration = easedDelay + duration;
        float Ease(float f) => MathUtils.Prel(f, easedDelay, totalDuration);

        // Danger means lying in a dangerous hazard's area, or in the blast zone of an enemy
        // previewed as dying whose death explodes.
        bool inDanger = Managers.B.hazards.Any(h => h.isDangerous && h.GetHazardAOE().Contains(this))
            || Managers.U.enemies.Any(u => u.previewedDying && u.data.onDeathExplodes && EnemyUtils.GetPossibleAOEAttackZone(u.ai).Contains(this));
        bool inAttackZone = Managers.U.enemyAttackZone.Contains(this);
        bool inFlankedZone = Managers.U.enemyFlankedAttackZone.Contains(this);
        // Also true when there are no visible enemies.
        bool safeFromAll = Managers.U.visibleEnemies.None(e => EnemyUtils.GetPrecisionToTile(e.ai, this) > 0);

        bool showMove = active;
        // Attack needs both attack zones and a possible hit, or danger alone; partial cover is in
        // the attack zone, not flanked, hittable and not in danger; full cover is in the attack
        // zone with no enemy able to hit. Danger rules out both cover states.
        bool showAttack = active && (inAttackZone && inFlankedZone && !safeFromAll || inDanger);
        bool showPartialCover = active && inAttackZone && !inFlankedZone && !safeFromAll && !inDanger;
        bool showFullCover = active && inAttackZone && safeFromAll && !inDanger;

        moveTween.Start(showMove.ToInt(), totalDuration, Ease, null);
        attackTween.Start(showAttack.ToInt(), totalDuration, Ease, null);
        partialCoverTween.Start(showPartialCover.ToInt(), totalDuration, Ease, null);
        // The full-cover layer also lights for partial cover, so both cover layers are on together
        // in that case.
        fullCoverTween.Start((showFullCover || showPartialCover).ToInt(), totalDuration, Ease, null);
    }

    /// <summary>
    /// Same classification as SetMoveZone without the active flag or animation; the move feedback
    /// keeps its current value.
    /// </summary>
    public void UpdateMoveZone()
    {
        if (this == null) return;

        bool inDanger = Managers.B.hazards.Any(h => h.isDangerous && h.GetHazardAOE().Contains(this))
            || Managers.U.enemies.Any(u => u.previewedDying && u.data.onDeathExplodes && EnemyUtils.GetPossibleAOEAttackZone(u.ai).Contains(this));
        bool inAttackZone = Managers.U.enemyAttackZone.Contains(this);
        bool inFlankedZone = Managers.U.enemyFlankedAttackZone.Contains(this);
        bool safeFromAll = Managers.U.visibleEnemies.None(e => EnemyUtils.GetPrecisionToTile(e.ai, this) > 0);

        bool showAttack = inAttackZone && inFlankedZone && !safeFromAll || inDanger;
        bool showPartialCover = inAttackZone && !inFlankedZone && !safeFromAll && !inDanger;
        bool showFullCover = inAttackZone && safeFromAll && !inDanger;

        attackTween.Finish();
        partialCoverTween.Finish();
        fullCoverTween.Finish();

        float coverValue = (showFullCover || showPartialCover).ToInt();
        TileUtils.SetMultipleFeedbacks(this, new (TileUtils.Feedback, float)[]
        {
            (TileUtils.Feedback.CoverLow, showPartialCover.ToInt()),
            (TileUtils.Feedback.Attack, showAttack.ToInt()),
            (TileUtils.Feedback.Cover, coverValue)
        });
    }

    /// <summary>
    /// Tiles already sinking, excluded from the tide, or holding the hero under the cant-drown
    /// cheat are skipped. setForSink is not set here; TrySink does that.
    /// </summary>
    public void PrepareToSink()
    {
        if (setForSink) return;
        if (Tide.excludedTiles.Contains(this)) return;
        if (unit == Managers.HERO && Managers.S.cheats.heroCantDrown) return;

        Managers.B.grid.RemoveTile(this);
        if (Managers.HERO.cachedPath.Contains(this)) Managers.HERO.cachedPath.Remove(this);

        if (triggers != null && !triggers.IsEmpty())
            DelayUtils.ForEach(triggers.NotNull().Where(t => t?.isActiveAndEnabled ?? false), t => t?.DeactivateNextFrame());

        // HeroSink switches this Standby layer back off.
        if (unit == Managers.HERO) Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, true);
    }

    /// <summary>
    /// Setter of tideTween: moves the tile and any unit, flags props and triggers to refresh their
    /// heights, fades grass in below 0, then checks for sinking.
    /// </summary>
    public void SetAltitude(float newAltitude)
    {
        // With the cheat on, the hero's tile never goes below -0.5; e.g. -2 becomes -0.5.
        if (Managers.S.cheats.heroCantDrown && unit == Managers.HERO)
            newAltitude = newAltitude.AtLeast(-0.5f);

        this.SetY(newAltitude);
        if (unit) unit.SetY(newAltitude);

        if (prop != null) prop.needUpdateAltitude = true;
        if (floorProp != null) floorProp.needUpdateAltitude = true;
        DelayUtils.ForEach(triggers.NotNull(), t => t.needUpdateAltitude = true);

        grassTween.Start((newAltitude < 0f).ToInt(), 0.5f, default(Style), null);

        TrySink();
    }

    /// <summary>
    /// Sinks once the height is not clearly above the deep-water altitude; setForSink makes later
    /// calls return at once, then the tile drops to -5 over 1 second and is destroyed.
    /// </summary>
    public void TrySink()
    {
        if (setForSink) return;
        if (Tide.excludedTiles.Contains(this)) return;
        if (this.GetY().IsClearlyHigherThan(Managers.B.data.deepWaterAltitude)) return;

        setForSink = true;

        if (unit == Managers.HERO) HeroSink();
        else unit?.DeathImpact(null, 0f);

        this.MoveYTo(-5f, 1f, Style.EaseIn).ThenDestroy(gameObject);
    }

    public void HeroSink()
    {
        Vector3 InFrontOf(Transform t) => t.position + t.forward;

        // The target spot is the spawner's position plus one unit along its forward direction,
        // turned into a grid position and then a tile.
        Managers.HERO.SetTile(InFrontOf(Managers.PORTALS.rewardSpawner.transform).ToPos().ToTile());
        Managers.HERO.FinishTurn(true);
        Managers.HERO.OnDrown.Invoke();
        AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.FALL_INTO_SEA);
        Tide.SetTilesFinalAltitude();
        Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, false);
    }

    public void InitTweens()
    {
        fogTween = CreateFeedbackTween(TileUtils.Feedback.Fog);
        moveTween = CreateFeedbackTween(TileUtils.Feedback.Move);
        grassTween = CreateFeedbackTween(TileUtils.Feedback.Grass);
        fullCoverTween = CreateFeedbackTween(TileUtils.Feedback.Cover);
        partialCoverTween = CreateFeedbackTween(TileUtils.Feedback.CoverLow);
        attackTween = CreateFeedbackTween(TileUtils.Feedback.Attack);
        // The tide tween moves the tile itself; SetAltitude also carries its content and sinks it.
        tideTween = new TileTween(() => this.GetY(), SetAltitude, this);
    }

    /// <summary>
    /// Each feedback channel becomes a getter and setter pair that the tween interpolates.
    /// </summary>
    private TileTween CreateFeedbackTween(TileUtils.Feedback feedback) =>
        new TileTween(() => TileUtils.GetFeedback(this, feedback), f => TileUtils.SetFeedback(this, feedback, f), this);
}
