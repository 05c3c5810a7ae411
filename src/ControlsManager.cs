/*
 * Tracks which grid position and tile the cursor points at, and forwards hover enter, hover exit
 * and click events to tiles and entities. Directional input (MoveHoveredPos) and target cycling
 * (HoverNextEnemy) each pick a tile and pass it to HoverPos. HoverPos hovers that tile, records
 * hoveredPos, refreshes enemy shot highlights and hazard info boxes on the hero's turn, then
 * places the board's tile selector. Tiles take hover callbacks on the hero's turn or during free
 * movement, and entities only on the hero's turn.
 */
using Renrovio;
using Renrovio.CoolUtils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ControlsManager : MonoBehaviour
{
	/// <summary>
	/// Scores one tile for FindBestTile. The parameterless constructor starts both scores at
	/// MaxValue, so any real tile beats an empty candidate.
	/// </summary>
	public class TileCandidate
    {
		public Tile tile = null;
		public float angle = float.MaxValue;
		public float dist = float.MaxValue;
		public TileCandidate() { }
		public TileCandidate(Tile tile, float dist, float angle)
		{
			this.angle = angle;
			this.dist = dist;
			this.tile = tile;
		}
    }


	private static ControlsManager _instance;
	/// <summary>
	/// If Awake has not run yet, this finds the component in the scene and caches it.
	/// </summary>
	public static ControlsManager instance { get { return _instance != null ? _instance : (_instance = FindObjectOfType<ControlsManager>() ?? _instance); } }

	[NotNull] [HideInInspector] public bool editState = false;
	[NotNull] [HideInInspector] public Vector2Int hoveredPos;
	[NotNull] [HideInInspector] public Tile hoveredTile = null;
	[NotNull] [HideInInspector] public ITargetableEntity hoveredUnitLastTurn = null;


	public Tile hoveredTileInRange => hoveredTile?.AsHoveredTileInRange();
    public ITargetableEntity hoveredEntity => hoveredTile?.AsHoveredEntity();
    /// <summary>
    /// When the hovered tile is not in range, enemies aim at the hero's own tile.
    /// </summary>
    public Tile enemyTarget => hoveredTileInRange ?? Managers.HERO?.tile;
	public bool isHerosTurn => Managers.U != null && Managers.HERO.turnState == Unit.TurnState.AWAITING_INPUTS;
	public bool heroIsFreeMoving => Managers.U != null && Managers.B != null && Managers.B.freeMove && Managers.HERO.cachedPath.Any();


	public void Awake()
	{
		if (_instance == null) _instance = this;
		if (_instance != this) Destroy(gameObject); // ensure singleton holding true instance
	}



	public void ResetHoveredPos() => HoverPos(Managers.HERO.tile.pos);
	public void MoveHoveredPos(Vector2Int offset)
	{
		if (offset == Vector2Int.zero) return;

		var origin = hoveredPos;
		var target = origin + offset;

		// Unless cursorCanHoverCovers is set, the cursor may only land on walkable tiles that are
		// visible.
		var tiles = Managers.INPUT.data.cursorCanHoverCovers ? Fog.visibleTiles
															 : Fog.visibleTiles.Where(t => t.walkable).ToList();

		var best = FindBestTile(tiles, origin, target);
		if (best != null) HoverPos(best.pos);
	}

	/// <summary>
	/// Candidates fall into two tiers: "best" has an angle under 30 and a distance under 5, and
	/// "good" has an angle under 46. Within a tier the closer tile wins, and at about equal
	/// distance the smaller angle wins. A best-tier tile always beats a good-tier one, and the
	/// result is null when no tile qualifies. Example: in the best tier, a tile at distance 2 and
	/// angle 20 beats one at distance 3 and angle 5.
	/// </summary>
	public Tile FindBestTile(List<Tile> tiles, Vector2Int origin, Vector2Int targetDir)
	{
		bool CanBeBest(TileCandidate tc) => tc.angle < 30 && tc.dist < 5;
		bool CanBeGood(TileCandidate tc) => tc.angle < 46;

		var bestCandidate = new TileCandidate();
		var goodCandidate = new TileCandidate();

		foreach (var tile in tiles)
		{
			if (tile == null) continue;
			// Skipping the origin tile means a non-null result always moves the cursor.
			if (tile.pos == origin) continue;
			var current = new TileCandidate(tile, tile.DistanceTo(origin), Vector2IntUtils.Angle(origin, targetDir, tile.pos));

			bool CurrentIsBetterThan(TileCandidate tc)
				=> current.dist < tc.dist || current.dist.IsAbout(tc.dist) && current.angle < tc.angle;
			if (CanBeBest(current)) { if (CurrentIsBetterThan(bestCandidate)) bestCandidate = current; }
			else if (CanBeGood(current) && CurrentIsBetterThan(goodCandidate)) goodCandidate = current;
		}

		return bestCandidate.tile ?? goodCandidate.tile;
	}

	public void HoverNextEnemy(bool reversed = false)
	{
		// Candidates are the tiles of visible targetables, plus tiles in walk range that hold a
		// uniqueTrigger, minus the tiles of closed portals, with nulls dropped.
		var targetables = Managers.U.visibleTargetables.Select(t => t?.GetTile())
													   .Union(Managers.HERO.tilesInWalkRange.Where(tile => tile?.uniqueTrigger != null))
													   .Except(Managers.PORTALS.allPortals.Where(p => !p.open).Select(p => p.tile))
													   .NotUnityNull()
													   .ToList();
        if (targetables.Count() == 0) return;

        // Orders candidates by the screen x of walkPos. Negating it when reversed makes cycling
        // run right to left.
        float AngleToTile(Tile t) => Managers.CAM.camRef.WorldToScreenPoint(t.walkPos).x.NegativeIf(reversed);

        // Picks the nearest candidate clearly past the current hover, or past the hero's tile if
        // nothing is hovered, and wraps to the first one when none lies past it.
        var isAfter = targetables.Where(t => AngleToTile(t).IsClearlyHigherThan(AngleToTile(hoveredTile ?? Managers.HERO.tile)));
        var best = isAfter.Any() ? isAfter.WithLowest(AngleToTile)
								 : targetables.WithLowest(AngleToTile);
        if (best != null) HoverPos(best.pos);
    }

	public void HoverPos(Vector2Int newPos)
	{
		if (Managers.CAM.orientationIsChanging) return;
		// Re-hovering the same position does nothing, so listeners and the selector are not
		// refreshed again.
		if (newPos == hoveredPos) return;

		HoverTile(newPos.ToTile());
		hoveredPos = newPos;

		if (CanUpdateEnemyTarget()) UpdateEnemyTarget();

		Managers.B.PlaceTileSelector(hoveredPos);
	}

	/// <summary>
	/// Steps run in this order: exit the old entity, swap tile hover, enter the new entity.
	/// hoveredTile is assigned last because hoveredEntity reads it, so both entity checks compare
	/// against the previous hover. Passing force ignores the turn checks.
	/// </summary>
	public void HoverTile(Tile newTile, bool force = false)
	{
		if (newTile == hoveredTile) return;
		if (CanHoverEntities() || force) ExitHoveredEntity(newTile?.AsHoveredEntity());
		if (CanHoverTiles() || force) SetHoveredTile(newTile);
		if (CanHoverEntities() || force) SetHoveredEntity(newTile?.AsHoveredEntity());
		hoveredTile = newTile;
	}

	public void SetHoveredTile(Tile newTile)
	{
		hoveredTile?.OnHoverExit();
		newTile?.OnHoverEnter();
	}

	public void ExitHoveredEntity(ITargetableEntity newEntity)
	{
		// When the old and new tiles expose the same entity, neither exit (here) nor enter (below)
		// fires.
		if (newEntity == hoveredEntity) return;
		hoveredEntity?.HoverExitTarget();
	}

	public void SetHoveredEntity(ITargetableEntity newEntity)
	{
		if (newEntity == hoveredEntity) return;
		newEntity?.HoverEnterTarget();
	}

	public void UpdateEnemyTarget()
	{
		Managers.U?.visibleEnemies.ForEach(e => EnemyUtils.UpdateShootHighlight(e.ai, enemyTarget));
		Managers.B?.hazards.ForEach(h => h.UpdateInfoBox(enemyTarget));
	}

	public bool CanHoverTiles() 		=> isHerosTurn || heroIsFreeMoving;
	public bool CanHoverEntities() 		=> isHerosTurn;
	public bool CanUpdateEnemyTarget()	=> isHerosTurn;

	public void ClickTile()
	{
		hoveredTileInRange?.OnClicked();
		hoveredEntity?.OnClicked();
	}
}
