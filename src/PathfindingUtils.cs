/*
 * Movement helpers for tile paths, where a path is a list of tiles from origin to destination.
 * Cost sums per-step costs: diagonal steps cost 1.4, and every step is multiplied by a mud factor
 * chosen by the board data. Twistiness counts turns in 45-degree units. Paths are compared on
 * these two values, and the Replace helpers use the comparisons to swap one candidate path for
 * another in a list. Walking checks compare cost to the unit's moveSpeed, with cheat and free-move
 * exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using Sirenix.Utilities;
using UnityEngine;

public static class PathfindingUtils {
	public static bool IsFree(this Tile t) {
		if (t == null) return false;
		if (!t.walkable) return false;
		if (t.door != null && !t.door.open) return false;
		if (t.entity != null) return false;
		return true;
	}

	/// <summary>
	/// A unit's own tile counts as reachable even though its entity occupies it, except for the
	/// hero when that tile is in fog.
	/// </summary>
	public static bool CanGo(this Unit u, Tile t) {
		if (u == Managers.HERO && t.isInFog) return false;
		if (t.IsFree()) return true;
		return t == u.tile;
	}

	public static IEnumerable<Tile> FreeAdjacentTiles(this Tile tile, Unit unit) =>
		tile.AdjacentTiles().Where(t => unit.CanGo(t));

	public static Tile Origin(this List<Tile> path) =>
		path.FirstOrDefault();
	public static Tile Destination(this List<Tile> path) =>
		path.LastOrDefault();

	/// <summary>
	/// Example: (0,0) to (1,1) to (2,1), with every costToExit at 1, costs 1.4 + 1 = 2.4.
	/// </summary>
	public static float Cost(this List<Tile> path, bool ignoreTileCost = false) =>
		Managers.L.Numbers(path.Count - 1).SelectImmediateExt(
			i => path[i].CostTo(path[i + 1], ignoreTileCost)
		).Sum();
	/// <summary>
	/// A step to a tile that is not cardinally adjacent is treated as diagonal and costs 1.4 before
	/// the mud multiplier.
	/// </summary>
	private static float CostTo(this Tile tile, Tile nextTile, bool ignoreTileCost) {
		var cost = 1f;
		if (!TileUtils.CardinallyAdjacentTiles(tile).Contains(nextTile)) {
			cost *= 1.4f;
		}
		cost *= tile.GetCostMultiplier(nextTile, ignoreTileCost);
		return cost;
	}

	/// <summary>
	/// Leaving a tile with costToExit 2 for one with 1 gives 2 under OnExit, 1.5 under FiftyFifty
	/// and 1 under any other setting.
	/// </summary>
	private static float GetCostMultiplier(this Tile tile, Tile nextTile, bool ignoreTileCost) {
		if (ignoreTileCost) return 1;
		return Managers.B.data.mudSlowsDown switch {
			BoardManagerData.MudCost.OnExit => tile.costToExit,
			BoardManagerData.MudCost.FiftyFifty => (tile.costToExit + nextTile.costToExit) / 2,
			_ => nextTile.costToExit
		};
	}

	public static int Twistiness(this List<Tile> path) =>
		Managers.L.Numbers((path.Count - 2).AtLeast(0)).SelectImmediateExt(
			i => Twistiness(path[i], path[i + 1], path[i + 2])
		).Sum();

	/// <summary>
	/// Angle between the incoming and outgoing step in 45-degree units: straight gives 0, diagonal
	/// to orthogonal gives 1, a right-angle turn gives 2.
	/// </summary>
	private static int Twistiness(Tile previousTile, Tile Tile, Tile nexttile) {
		return Vector2.Angle(
			previousTile.VectorTo(Tile),
			Tile.VectorTo(nexttile)
		).DividedBy(45f).Round();
	}

	public static bool IsCheaperThan(this List<Tile> path, List<Tile> than) =>
		path.Cost() < than.Cost() || (path.Cost().IsAbout(than.Cost()) && path.Twistiness() < than.Twistiness());

	public static bool IsStraighterThan(this List<Tile> path, List<Tile> than) =>
		path.Twistiness() < than.Twistiness() || (path.Twistiness() == than.Twistiness() && path.Cost() < than.Cost());

	public static bool IsWithinWalkingDistanceFor(this List<Tile> path, Unit unit) {
		if (Managers.S.cheats.moveEverywhere && unit == Managers.HERO) {
			return true;
		}
		if (Managers.B.freeMove) {
			return path.Cost(true) <= Managers.B.data.freeMoveMaxMovement;
		}
		// Units with ignoreMudSlow pay only base step costs.
		return path.Cost(unit.ignoreMudSlow) <= unit.moveSpeed;
	}

	public static bool CanWalkDistance(this Unit unit, float distance) {
		if (unit == Managers.HERO) {
			if (Managers.S.cheats.moveEverywhere) {
				return true;
			}
			if (Managers.B.freeMove) {
				return true; // Free move means unlimited movement
			}
		}

		return distance <= unit.moveSpeed;
	}

	public static List<Tile> WithSameDestinationAs(this List<List<Tile>> paths, List<Tile> path) =>
		paths.FirstOrDefault(p => p.Destination() == path.Destination());

	/// <summary>
	/// The old path stays only when it is strictly cheaper, or equally cheap and less twisty. On a
	/// full tie the new path replaces it, and Replace appends it to the end of the list.
	/// </summary>
	public static void ReplaceIfCheaper(this List<List<Tile>> paths, List<Tile> pathToRemove, List<Tile> pathToAdd) {
		if (!pathToRemove.IsCheaperThan(pathToAdd)) {
			paths.Replace(pathToRemove, pathToAdd);
		}
	}

	public static void ReplaceIfStraighter(this List<List<Tile>> paths, List<Tile> pathToRemove, List<Tile> pathToAdd) {
		if (!pathToRemove.IsStraighterThan(pathToAdd)) {
			paths.Replace(pathToRemove, pathToAdd);
		}
	}

	public static void Replace(this List<List<Tile>> paths, List<Tile> pathToRemove, List<Tile> pathToAdd) {
		paths.Remove(pathToRemove);
		paths.Add(pathToAdd);
	}
}
