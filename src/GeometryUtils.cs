/*
 * Answers geometric questions about grid tiles and units. It gives vectors and distances between
 * tiles, the nearest tile (or nearest free tile) to a point, a stepped line of tiles, and filled
 * or hollow squares, circles, diamonds, crosses and X shapes around a centre tile. The distance
 * helpers return Mathf.Infinity when the target tile is null, so a null target loses any
 * lowest-distance comparison. Every shape is built by one of two Shape methods. Each walks the
 * columns x from -radius to radius and asks a per-column function for y offsets. It then drops
 * repeated positions and keeps only positions that map to an existing tile.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UIElements;
using UnityEngine;
using System;
using Random = UnityEngine.Random;
using Renrovio.CoolUtils;
using Renrovio.SmartEvents;

public static class GeometryUtils {

    /// <summary>
    /// A null other gives the sentinel vector (99999, 99999) instead of throwing, so it reads as
    /// very far away.
    /// </summary>
    public static Vector2Int VectorTo(this Tile t, Tile other) {return other == null
        ? new Vector2Int(99999,99999)
        : t.pos.VectorTo(other.pos);}
    public static Vector3 VectorTo(this Unit unit, Tile tile) {return tile == null
        ? Vector3.positiveInfinity
        : unit.VectorTo(tile.worldPos);}

    /// <summary>
    /// Euclidean distance in grid coordinates; the Unit and entity overloads measure from the tile
    /// the unit or entity stands on.
    /// </summary>
    public static float DistanceTo(this Tile tile, Tile other) {return tile == null || other == null ? Mathf.Infinity : Vector2Int.Distance(tile.pos, other.pos);}
    public static float DistanceTo(this Unit unit, Tile tile) {return tile == null ? Mathf.Infinity : Vector2Int.Distance(unit.tile.pos, tile.pos);}
    public static float DistanceTo(this ITargetableEntity entity, Tile tile) {return tile == null ? Mathf.Infinity : Vector2Int.Distance(entity.GetTile().pos, tile.pos);}
    public static float DistanceTo(this IDamageableEntity entity, Tile tile) {return tile == null ? Mathf.Infinity : Vector2Int.Distance(entity.GetTile().pos, tile.pos);}

    /// <summary>
    /// Same as DistanceTo without the square root, so it is only for comparing: 3 apart in x and 4
    /// in y gives 25, not 5.
    /// </summary>
    public static float SqrDistanceTo(this Tile tile, Tile other) {return tile == null || other == null ? Mathf.Infinity : (other.pos-tile.pos).sqrMagnitude;}
    public static float SqrDistanceTo(this Unit unit, Tile tile) {return tile == null ? Mathf.Infinity : (tile.pos - unit.tile.pos).sqrMagnitude;}
    public static float SqrDistanceTo(this ITargetableEntity entity, Tile tile) {return tile == null ? Mathf.Infinity : (tile.pos - entity.GetTile().pos).sqrMagnitude;}
    public static float SqrDistanceTo(this IDamageableEntity entity, Tile tile) {return tile == null ? Mathf.Infinity : (tile.pos - entity.GetTile().pos).sqrMagnitude;}

    /// <summary>
    /// Both overloads delegate to the Vector2Int extension on the tile position.
    /// </summary>
    public static int DiagDistanceTo(this Tile tile, Tile other) {return tile.pos.DiagDistanceTo(other);}
    public static float DiagDistanceTo(this Unit unit, Tile tile) {return tile.pos.DiagDistanceTo(unit);}

    public static int CardDistanceTo(this Tile tile, Tile other) {return tile.pos.CardDistanceTo(other);}
    public static float CardDistanceTo(this Unit unit, Tile tile) {return tile.pos.CardDistanceTo(unit);}

    public static Tile ClosestTile(this Vector3 pos) {return ClosestTile(pos.ToPos());}
    /// <summary>
    /// Only the radius-1 square around the tile at pos is searched (up to nine tiles, fewer at map
    /// edges); if pos has no tile, Square returns an empty list.
    /// </summary>
    public static Tile ClosestTile(this Vector2Int pos) {return Square(pos.ToTile(), 1).WithLowest(t => t.DiagDistanceTo(pos.ToTile()));}

    public static Tile ClosestFreeTile(this Vector3 pos) {
        // Candidates must be free and carry no uniqueTrigger, and they are ranked by distance to
        // the exact world position rather than to the centre tile.
        return Square(pos.ToPos().ToTile(), 1)
            .Where(t => t.IsFree())
            .Where(t => t.uniqueTrigger == null)
            .WithLowest(t => t.DistanceTo(pos));
    }

    /// <summary>
    /// The sequence is seeded with the start tile, so the result always begins with from; a null to
    /// returns just that tile.
    /// </summary>
    public static List<Tile> Line(this Tile from, Tile to) {return new List<Tile>{from}.Line(to).ToList();}
    /// <summary>
    /// Each call appends one neighbour stepping toward to and recurses on the longer sequence. It
    /// ends when the last tile equals to, the step is zero, or the next position has no tile, which
    /// leaves the line short of to.
    /// </summary>
    private static IEnumerable<Tile> Line(this IEnumerable<Tile> from, Tile to) {
        if (from.LastOrDefault() == to || from == null || to == null) return from;
        var nextStepCandidate = from.LastOrDefault().VectorTo(to);
        // A zero offset means a different tile object at the same position; returning here stops
        // endless recursion.
        if (nextStepCandidate.x == 0 && nextStepCandidate.y == 0) return from;
        // Turned into a single-tile step along the remaining offset, so the line advances one tile
        // per call.
        nextStepCandidate = nextStepCandidate.GetNormalizedIntVectorDirection();
        var nextStep = (from.LastOrDefault().pos + nextStepCandidate).ToTile();
        if (nextStep == null) return from;
        return from.Append(nextStep).Line(to);
    }

    public static List<Tile> Square(this Tile t, int radius) {return FullShape(t, radius, SquareHeight);}
    /// <summary>
    /// Float radii are rounded down first, so 2.7 acts as 2; only Circle keeps the fractional
    /// radius.
    /// </summary>
    public static List<Tile> Square(this Tile t, float radius) {return Square(t, MathUtils.RoundDown(radius));}
    public static List<Tile> Circle(this Tile t, int radius) {return FullShape(t, radius, CircleHeight);}
    public static List<Tile> Circle(this Tile t, float radius) {return FullShape(t, radius, CircleHeight);}
    public static List<Tile> Diamond(this Tile t, int radius) {return FullShape(t, radius, DiamondHeight);}
    public static List<Tile> Diamond(this Tile t, float radius) {return Diamond(t, MathUtils.RoundDown(radius));}
    public static List<Tile> Cross(this Tile t, int radius) {return FullShape(t, radius, CrossHeight);}
    public static List<Tile> Cross(this Tile t, float radius) {return Cross(t, MathUtils.RoundDown(radius));}
    public static List<Tile> XShape(this Tile t, int radius) {return Shape(t, radius, XShapeCoordinates);}
    public static List<Tile> XShape(this Tile t, float radius) {return XShape(t, MathUtils.RoundDown(radius));}

    /// <summary>
    /// Hollow shapes keep only the top and bottom offset of each column. For example, EmptySquare
    /// with radius 2 gives the rows y = ±2 for x from -2 to 2, so the columns x = ±2 add only their
    /// corners.
    /// </summary>
    public static List<Tile> EmptySquare(this Tile t, int radius) {return EmptyShape(t, radius, SquareHeight);}
    public static List<Tile> EmptyCircle(this Tile t, int radius) {return EmptyShape(t, radius, CircleHeight);}
    public static List<Tile> EmptyDiamond(this Tile t, int radius) {return EmptyShape(t, radius, DiamondHeight);}

    private static int SquareHeight(int a, int radius) {return radius;}
    /// <summary>
    /// At radius 3 and x = 2 this is RoundDown of √5 ≈ 2.24, giving 2. The root argument stays
    /// non-negative because Shape only passes |x| ≤ radius.
    /// </summary>
    private static int CircleHeight(int x, int radius) {return Mathf.Sqrt(radius*radius - x*x).RoundDown();}
    private static int CircleHeight(int x, float radius) {return Mathf.Sqrt(radius*radius - x*x).RoundDown();}
    /// <summary>
    /// At radius 3 and x = 2 this gives 1, falling to 0 at the tips.
    /// </summary>
    private static int DiamondHeight(int x, int radius) {return radius - MathUtils.Abs(x);}
    /// <summary>
    /// Only the centre column gets full height; every other column gets 0.
    /// </summary>
    private static int CrossHeight(int x, int radius) {return x == 0 ? radius : 0;}
    /// <summary>
    /// Offsets (x, x) and (x, -x) trace both diagonals; at x = 0 both are the centre, which Shape
    /// deduplicates.
    /// </summary>
    private static List<int> XShapeCoordinates(int x, int radius) {return new List<int>{x, -1 * x};}

    /// <summary>
    /// A filled column takes its offsets from ListUtils.NumberRange(0, height) for that column's
    /// height.
    /// </summary>
    private static List<Tile> FullShape(this Tile t, int radius, Func<int, int, int> func) {return t.Shape(radius, (x, r) => ListUtils.NumberRange(0, func(x, r)).ToList());}
    private static List<Tile> EmptyShape(this Tile t, int radius, Func<int, int, int> func) {return t.Shape(radius, (x, r) => new List<int>{func(x, r), - func(x, r)});}
    private static List<Tile> FullShape(this Tile t, float radius, Func<int, float, int> func) {return t.Shape(radius, (x, r) => ListUtils.NumberRange(0, func(x, r)).ToList());}
    private static List<Tile> EmptyShape(this Tile t, float radius, Func<int, float, int> func) {return t.Shape(radius, (x, r) => new List<int>{func(x, r), - func(x, r)});}

    /// <summary>
    /// A null centre yields an empty list, and so does a negative radius, because the loop never
    /// runs.
    /// </summary>
    private static List<Tile> Shape(this Tile t, int radius, Func<int, int, List<int>> func) {
        if (t == null) return new List<Tile>();
        HashSet<Vector2Int> set = new();
        List<Vector2Int> toReturn = new();
        for (int x = -radius; x <= radius; x++) {
            List<int> heights = func(x, radius);
            // A column function may return null to add nothing for that column.
            if (heights == null) continue;
            for (int i = 0; i < heights.Count; i++) {
                int y = heights[i];
                var newPos = t.pos + new Vector2Int(x, y);
                // The HashSet drops repeated positions, while the list keeps first-seen order,
                // column by column from x = -radius.
                if (set.Add(newPos)) {
                    toReturn.Add(newPos);
                }
            }
        }

        // Positions off the map give a null tile and are left out, so shapes near edges are
        // clipped.
        var toReturnTiles = new List<Tile>(toReturn.Count);
        for (var i = 0; i < toReturn.Count; i++) {
            var tile = toReturn[i].ToTile();
            if (tile != null) toReturnTiles.Add(tile);
        }

        return toReturnTiles;
    }

    private static List<Tile> Shape(this Tile t, float radius, Func<int, float, List<int>> func) {
        if (t == null) return new List<Tile>();
        // The loop bounds use the radius rounded up; for 2.5 that means columns -3 to 3. The check
        // below then skips |x| > 2.5, so only columns -2 to 2 are used.
        int roundedRadius = MathUtils.RoundUp(radius);
        HashSet<Vector2Int> set = new();
        List<Vector2Int> toReturn = new();
        for (int x = -roundedRadius; x <= roundedRadius; x++) {
            if (Mathf.Abs(x) > radius) continue;
            List<int> heights = func(x, radius);
            if (heights == null) continue;
            for (int i = 0; i < heights.Count; i++) {
                int y = heights[i];
                Vector2Int newPos = t.pos + new Vector2Int(x, y);
                if (set.Add(newPos)) {
                    toReturn.Add(newPos); 
                }
            }
        }

        return toReturn.ToTile().Where(m => m != null)?.ToList() ?? new List<Tile>();
    }
}
