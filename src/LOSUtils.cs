/*
 * Answers line-of-sight, line-drawing and cover questions on the tile grid. Straight lines come
 * from a Bresenham walk in GetLineToInternal. That walk feeds the visibility check, the
 * blocker-clipped GetLineOfSightTo and the field-of-view sweep in ComputeVisibleTilesFrom. Attack
 * lines may instead use a sampled ray that runs past the target. Cover comes from
 * GetCoverFromTile, which reads high cover and darkness off the line of sight and otherwise checks
 * the target's adjacent cover tiles. When NeedLean allows, the attacker's see-through neighbours
 * are also tried as lean positions, and the result is kept in a small static LRU cache shared by
 * all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using UnityEngine;
using Object = UnityEngine.Object;

public static class LOSUtils {
	public static List<Tile> GetLineTo(this Unit origin, Unit destination) =>
		GetLineTo(origin.tile, destination.tile);

	public static List<Tile> GetLineTo(this Tile origin, Tile destination) =>
		GetLineTo(origin.pos, destination.pos);

	public static List<Tile> GetLineTo(this Vector2Int origin, Vector2Int destination) {
		return GetLineToInternal(origin, destination);
	}

	/// <summary>
	/// Bresenham walk from origin to destination, both included, adding each cell that grid.Get
	/// returns; positions where it returns null are skipped, so the list can have gaps. Trace (0,0)
	/// to (3,1): dx=3, dy=1, err=2, giving tiles (0,0), (1,0), (2,1), (3,1).
	/// </summary>
	private static List<Tile> GetLineToInternal(Vector2Int origin, Vector2Int destination) {
		var line = new List<Tile>();

		// Bresenham's algorithm
		int dx = Mathf.Abs(destination.x - origin.x);
		int dy = Mathf.Abs(destination.y - origin.y);
		int sx = origin.x < destination.x ? 1 : -1;
		int sy = origin.y < destination.y ? 1 : -1;
		int err = dx - dy;
		int currentX = origin.x;
		int currentY = origin.y;
		while (true) {
			var currentTile = Managers.B.grid.Get(new Vector2Int(currentX, currentY));
			if (currentTile != null) line.Add(currentTile);
			if (currentX == destination.x && currentY == destination.y) break;
			int e2 = 2 * err;
			if (e2 > -dy) {
				err -= dy;
				currentX += sx;
			}
			if (e2 < dx) {
				err += dx;
				currentY += sy;
			}
		}
		return line;
	}

	public static List<Tile> ComputeAttackLine(this Tile origin, Tile destination, Unit attacker) {
		// With continueAfterTarget the attack follows the long ray past the destination instead of
		// stopping on it.
		if (attacker.currentAttackData?.continueAfterTarget is true) return origin.GetLongLineTo(destination);
		return GetLineTo(origin, destination);
	}

	public static List<Tile> GetLongLineTo(this Unit origin, Unit destination) =>
		GetLongLineTo(origin.tile, destination.tile);

	public static List<Tile> GetLongLineTo(this Tile origin, Tile destination) =>
		GetLongLineTo(origin.pos, destination.pos);

	/// <summary>
	/// Each index n is divided by the diagonal distance, so the samples advance about one tile per
	/// n, and LerpUnclamped lets them continue beyond the destination. For origin (0,0),
	/// destination (2,1) and a diagonal distance of 2, n=4 lands at (4,2). Rounded positions become
	/// tiles, null tiles are dropped and repeats from rounding collapse through Distinct.
	/// </summary>
	public static List<Tile> GetLongLineTo(this Vector2Int origin, Vector2Int destination) {
		return ListUtils.Numbers(Managers.B.data.lineOfSightDistance * 2 + 1).SelectImmediate(n => 
			Vector2.LerpUnclamped(
				origin,
				destination,
				n / (float) origin.DiagDistanceTo(destination)
			).Round()
		).ToTile().NotNull().Distinct().ToList();
	}

	public static List<Tile> GetThickLineTo(this Unit origin, Unit destination) =>
		GetThickLineTo(origin.tile, destination.tile);

	public static List<Tile> GetThickLineTo(this Tile origin, Tile destination) =>
		GetThickLineTo(origin.pos, destination.pos);
	/// <summary>
	/// The signed direction is passed on so BuildTileBridge can choose rows and column edges on the
	/// correct side.
	/// </summary>
	public static List<Tile> GetThickLineTo(this Vector2Int origin, Vector2Int destination) {
		var direction = origin.VectorTo(destination).Sign();
		return BuildTileBridge(origin, destination, direction);
	}

	/// <summary>
	/// Covers the segment with vertical runs of tiles. The points where the segment crosses column
	/// edges split it into pieces. Each piece emits every tile in its own column from its start row
	/// to its end row, so consecutive runs meet and the line has no diagonal-only gaps.
	/// </summary>
	public static List<Tile> BuildTileBridge(Vector2 origin, Vector2 destination, Vector2 direction) {
		// When y+0.5 is a whole number the point sits on a row boundary, so the row is picked from
		// direction.y and whether this is a run's start or end. Otherwise the row is the floor of
		// y+0.5, the row containing the point.
		int GetY(Vector2 v2, bool isNext) {
			var v = v2.y + 0.5f;
			if (v.IsAbout(v.Round())) {
				return BoolUtils.NegativeIf(direction.y, !isNext) != 1f ? v2.y.RoundDown() : v2.y.RoundUp();
			}
			else return v.RoundDown();
		}
		var line = new List<Tile>();
		var ixs = new List<float>();
		var initialX = (int)origin.x;
		var finalX = (int)destination.x;
		var sx = initialX < finalX ? 1 : -1;
		int iterX = initialX;
		// gathers all relevant X pivot coordinates where the X-line should change Y-pivot for line between origin and destination
		while (iterX != finalX) {
			// MathUtils.Prel of the column edge iterX + 0.5*direction.x against origin.x and
			// destination.x gives the Lerp parameter at which the segment crosses that edge.
			var ix = MathUtils.Prel(iterX + 0.5f * direction.x, origin.x, destination.x);
			ixs.Add(ix);
			iterX += sx;
		}
		// Sorting orders the crossings along the segment whichever way x runs, so each piece
		// starts where the previous one ended.
		ixs.Sort();
		var lerps = new List<Vector2>(ixs.Count + 1);
		for (var i = 0; i < ixs.Count; i++) lerps.Add(Vector2.Lerp(origin, destination, ixs[i]));
		lerps.Add(destination); // last line must get to destination Y pivot
		var prev = origin;
		for (var i = 0; i < lerps.Count; i++) {
			var v = lerps[i];
			// midX, the rounded average of the piece's two x values, is the column this piece lies
			// in.
			var midX = MathUtils.Round(MathUtils.Average(Managers.L, prev.x, v.x));
			var initialY = GetY(prev, false);
			// Adding direction.y makes the exclusive loop bound include the piece's end row when
			// the line moves vertically.
			var finalY = GetY(v, true) + (int) direction.y;
			var sy = initialY < finalY ? 1 : -1;
			int iterY = initialY;
			while(iterY != finalY) {
				line.Add(new Vector2Int(midX, iterY).ToTile());
				iterY += sy;
			}
			prev = v;
		}
		return line;
	}

	public static bool HasLineOfSightTo(this Unit unit, Unit other) =>
		HasLineOfSightTo(unit.tile, other.tile);

	/// <summary>
	/// Every tile of the Bresenham line must be seeThrough, including both end tiles, so a target
	/// standing on a non-seeThrough tile is not in line of sight here, unlike GetLineOfSightTo
	/// which keeps the first blocker.
	/// </summary>
	public static bool HasLineOfSightTo(this Tile tile, Tile other) =>
		GetLineTo(tile, other).All(t => t.seeThrough);

	/// <summary>
	/// The Line of Sight is the line from which a `unit` can see tiles.
	/// The line _stops_ AT the first non-seeThrough Tile it encounters.
	/// </summary>
	public static List<Tile> GetLineOfSightTo(this Unit unit, Tile other) =>
		GetLineOfSightTo(unit.tile, other);
	/// <summary>
	/// The Line of Sight is the line from which a `unit` can see tiles.
	/// The line _stops_ AT the first non-seeThrough Tile it encounters.
	/// </summary>
	public static List<Tile> GetLineOfSightTo(this Tile tile, Tile other) {
		var tiles = GetLineToInternal(tile, other);
		var line = new List<Tile>(tiles.Count);
		var wasABlocker = false;
		foreach (var t in tiles) {
			if (t.seeThrough && !wasABlocker) line.Add(t);
			else {
				// The first blocker is kept as visible; any tile after it ends the line, so a wall
				// face can be seen but not through.
				if (wasABlocker) break;
				line.Add(t);
				wasABlocker = true;
			}
		}
		return line;
	}

	// Warning: HasLineOfSight is at the heart of the FOV computation.
	// Any optimization there would have a very positive impact on the FOV.
	public static List<Tile> ComputeVisibleTilesFrom(this IEnumerable<Tile> tilesToCheck, Tile origin) {
		var result = new List<Tile>();

		// Farthest tiles are checked first, so one line to a distant tile also settles every
		// nearer tile it passes through. Those tiles are removed from tilesLeft, including ones
		// behind a blocker, and are then never tried along another line.
		var tilesLeft = tilesToCheck.OrderByDescending(t => GeometryUtils.DiagDistanceTo(t, origin)).ToList();
		// Repeated through Managers.B.While until tilesLeft is empty.
		Managers.B.While(() => tilesLeft.Count > 0, () => {
			var tile = tilesLeft.FirstOrDefault();
			var line = origin.GetLineTo(tile); // the line we're going to check
																				 // keep all tiles that have Line of Sight in the line. Stop at the first tile that blocks vision
			var newVisibleTilesInLine = line.TakeWhilePlusOne(t => t.seeThrough);
			// performance: remove all the tiles of line from tilesLeft, we know they're visible
			tilesLeft.Remove(line);
			result.AddUnique(newVisibleTilesInLine);
		}, -1f, () => { }, 1000);
		
		return result;
	}

	/// <summary>
	/// Key order matters: (a,b) and (b,a) share a hash because of the XOR but compare unequal, so
	/// target and attacker roles stay distinct in the cache.
	/// </summary>
	private struct CoverCacheKey : IEquatable<CoverCacheKey> {

		public Tile Target;
		public Tile Attacker;
		public CoverCacheKey(Tile target, Tile attacker) {
			Target = target;
			Attacker = attacker;
		}
		public bool Equals(CoverCacheKey other) {
			return Target == other.Target && Attacker == other.Attacker;
		}
		public override bool Equals(object obj) {
			if (obj is CoverCacheKey other) return Equals(other);
			return false;
		}
		public override int GetHashCode() {
			return (Target?.GetHashCode() ?? 0) ^ (Attacker?.GetHashCode() ?? 0);
		}
	}

	private const int LRU_CACHE_LIMIT = 50;
	/// <summary>
	/// lruMap finds an entry's node directly, and lruList orders entries from most to least
	/// recently used, so the tail is evicted first. Entries leave only by eviction or
	/// EraseLRUCache, not when tiles change.
	/// </summary>
	private static readonly Dictionary<CoverCacheKey, LinkedListNode<(CoverCacheKey key, Tile value)>> lruMap = new();
	private static readonly LinkedList<(CoverCacheKey key, Tile value)> lruList = new();
	private static int hitCache = 0;
	private static int hitMiss = 0;
	/// <summary>
	/// Scratch list reused by GetBestCoverFromTileAndAdjacents and cleared at the start of each
	/// call.
	/// </summary>
	private static List<KeyValuePair<Tile, Tile>> tempBestCoverList;

	public static void EraseLRUCache() {
		lruMap.Clear();
		lruList.Clear();
	}

	/// <summary>
	/// Darkness is the first non-dissipated darkness area along the line of sight, and any high
	/// cover on that line wins outright. Otherwise the target's cardinal cover neighbour whose
	/// direction is closest to the attacker's direction counts, unless that angle is clearly above
	/// half of coverAngle. Example with coverAngle 90 and coverStartsOnUnit: cover at (1,0) and
	/// attacker at (5,5), both relative to the target, give 45 degrees, which is not clearly above
	/// 45, so that cover counts.
	/// </summary>
	private static Tile GetCoverFromTile(this Tile target, Tile attacker, out DarknessArea darkness, bool excludeHighCover = false) {
		darkness = null;
		if (target == attacker) return null;
		darkness = attacker.GetLineOfSightTo(target).SelectMany(t => t.darknessArea).FirstOrDefault(d => !d.isDissipated);
		if (!excludeHighCover) {
			var highCover = attacker.GetLineOfSightTo(target).FirstOrDefault(t => t.cover?.isHigh is true);
			if (highCover != null) {
				return highCover;
			}
		}

		var coverTiles = TileUtils.CardinallyAdjacentTiles(target).WhereImmediate(t => t.isCover);
		if (coverTiles.IsEmpty()) return null;

		float CoverAngle(Tile cover) {
			// With coverStartsOnUnit off, the attacker direction is measured from the cover tile
			// instead of the target.
			var seenatedTile = Managers.U.data.coverStartsOnUnit ? target : cover;
			return Vector2.Angle(target.VectorTo(cover), seenatedTile.VectorTo(attacker));
		}
		var bestCover = coverTiles.WithLowest(cover => CoverAngle(cover));
		if (CoverAngle(bestCover).IsClearlyHigherThan(Managers.U.data.coverAngle / 2f)) return null;

		return bestCover;
	}

	/// <summary>
	/// On a hit the node moves to the front. On a miss the lean search runs, its result is inserted
	/// at the front, and the tail is evicted once the list holds more than LRU_CACHE_LIMIT (50)
	/// entries.
	/// </summary>
	public static Tile GetBestCoverCached(this Tile target, Tile attacker, out DarknessArea darkness) {
		darkness = null;
		var key = new CoverCacheKey(target, attacker);
		if (lruMap.TryGetValue(key, out var node)) {
			hitCache++;
			lruList.Remove(node);
			lruList.AddFirst(node);
			return node.Value.value;
		}
		hitMiss++;
		var value = GetBestCoverFromTileAndAdjacents(
			target, attacker, out var d
		);
		var newNode = new LinkedListNode<(CoverCacheKey, Tile)>((key, value));
		lruList.AddFirst(newNode);
		lruMap[key] = newNode;

		if (lruList.Count > LRU_CACHE_LIMIT) {
			var last = lruList.Last;
			if (last != null) {
				lruMap.Remove(last.Value.key);
				lruList.RemoveLast();
			}
		}
		return value;
	}

	/// <summary>
	/// Tries the attacker's tile and, unless the attack has dontLean, its see-through cardinal
	/// neighbours, computing the target's cover from each. With only the attacker's tile it returns
	/// the direct result with darkness; otherwise it returns the chosen position's cover tile,
	/// which may be null.
	/// </summary>
	private static Tile GetBestCoverFromTileAndAdjacents(this Tile target, Tile attacker, out DarknessArea darkness) {
		darkness = null;
		if (target == null || attacker == null) return null;
		tempBestCoverList ??= new List<KeyValuePair<Tile, Tile>>();
		tempBestCoverList.Clear();
		List<Tile> cardinalTiles = attacker?.unit?.currentAttackData?.dontLean is true ?
			new List<Tile>() : TileUtils.CardinallyAdjacentTiles(attacker).WhereImmediate(unit => unit.seeThrough);
		cardinalTiles.Add(attacker);
		foreach (var tile in cardinalTiles) {
			var bestCover =  target.GetCoverFromTile(tile, out _);
			tempBestCoverList.Add(new KeyValuePair<Tile, Tile>(tile, bestCover));
		}
		if (tempBestCoverList.Count <= 1) {
			return target.GetCoverFromTile(attacker, out darkness);
		}
		KeyValuePair<Tile, Tile> bestDistance = default;
		bool initialized = false;
		// Ranking: a higher builder cover value wins. Ties go to the cover farther from the
		// attacker, where no cover counts as Int32.MaxValue, then to the attacker's own tile, then
		// to the position nearer the target. The first candidate seeds the best without
		// comparison.
		foreach (var box in tempBestCoverList) {
			(Tile fromTile, Tile cover) = box;
			int coverValue = (int)(cover?.builder?.cover ?? 0);
			float attackerDistance = cover?.SqrDistanceTo(attacker) ?? Int32.MaxValue;
			bool isAttacker = fromTile == attacker;
			float targetDistance = fromTile.SqrDistanceTo(target);
			if (initialized is false) {
				bestDistance = box;
				initialized = true;
				continue;
			}
			(Tile bestTile, Tile bestTileCover) = bestDistance;
			int bestTileCoverValue = (int) (bestTileCover?.builder?.cover ?? 0);
			float bestTileAttackerDistance = bestTileCover?.SqrDistanceTo(attacker) ?? Int32.MaxValue;
			bool isBestTileAttacker = bestTile == attacker;
			float bestTileTargetDistance = bestTile.SqrDistanceTo(target);
			if (
				coverValue > bestTileCoverValue ||
				coverValue == bestTileCoverValue &&
				(
					attackerDistance > bestTileAttackerDistance ||
					attackerDistance == bestTileAttackerDistance &&
					(
						isAttacker && isBestTileAttacker is false ||
						isAttacker == isBestTileAttacker && targetDistance < bestTileTargetDistance
					)
				)
			) {
				bestDistance = box;
			}
		}
		return bestDistance.Value;
	}

	public static Tile ComputeCoverFrom(this Unit target, Tile attacker, out DarknessArea darkness) =>
		ComputeCoverFrom(target.tile, attacker, out darkness);

	public static Tile ComputeCoverFrom(this Tile target, Tile attacker, out DarknessArea darkness) {
		// NeedLean chooses between the cached lean search and the single-tile result.
		if (NeedLean(target, attacker)) {
			return target.GetBestCoverCached(attacker, out darkness);
		}
		return target.GetCoverFromTile(attacker, out darkness);
	}

	public static Tile ComputeCoverFrom(this Tile target, Tile attacker) {
		return target.ComputeCoverFrom(attacker, out _);
	}

	public static Tile ComputeCoverFrom(this Unit target, Tile attacker) =>
		target.tile.ComputeCoverFrom(attacker);

	public static bool HasCoverFrom(this ITargetableEntity target, Tile attacker) {
		if (target == null) return false;
		var tile = target.GetTile();
		// A target without a tile reports no cover.
		return tile?.HasCoverFrom(attacker) == true;
	}

	public static bool HasCoverFrom(this Tile target, Tile attacker) {
		return target.ComputeCoverFrom(attacker, out var _) != null;
	}
	/// <summary>
	/// With leanOnlyFromCover, leaning requires the attacker itself to have adjacent cover from the
	/// target, with roles swapped and high cover on the line ignored. After that, leaning applies
	/// to player or AI units according to the two data flags, and otherwise not at all.
	/// </summary>
	public static bool NeedLean(Tile target, Tile attacker) {
		if (Managers.B.data.leanOnlyFromCover) {
			var cover = attacker.GetCoverFromTile(target, out _, true);
			if (cover == null) return false;
		}
		if (Managers.B.data.bestAdjTileSightForPlayer) {
			if (attacker.unit?.player != null) {
				return true;
			}
		}
		if (Managers.B.data.bestAdjTileSightForEnemies) {
			if (attacker.unit?.ai != null) {
				return true;
			}
		}
		return false;
	}
}
