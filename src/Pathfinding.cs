using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Pathfinding
{
    static List<Tile> openSet = new List<Tile>();
    static List<Tile> closedSet = new List<Tile>();
    static Dictionary<Tile, Tile> parents = new Dictionary<Tile, Tile>();
    static Dictionary<Tile, float> gScore = new Dictionary<Tile, float>();
    static Dictionary<Tile, float> hScore = new Dictionary<Tile, float>();
    static Dictionary<Tile, float> fScore = new Dictionary<Tile, float>();

    /// <summary>
    /// Returns a fixed cost of 100 when either tile is missing, so a missing end still yields a
    /// usable score.
    /// </summary>
    public static float HeuristicCostTo(Tile from, Tile to)
    {
        if (from == null || to == null)
            return 100;
        return from.CardDistanceTo(to);
    }

    /// <summary>
    /// Walks parent links back from the end tile, then appends the start and reverses. The start
    /// must have no parent entry, or it would be added twice.
    /// </summary>
    public static List<Tile> ReconstructPath(Dictionary<Tile, Tile> parents, Tile from, Tile to)
    {
        List<Tile> totalPath = new List<Tile>();
        for (Tile t = to; parents.ContainsKey(t); t = parents[t])
            totalPath.Add(t);
        totalPath.Add(from);
        totalPath.Reverse();
        return totalPath;
    }

    /// <summary>
    /// A* over the tiles the unit can go to, with the step costs of PathfindingUtils.Cost. Unless
    /// ignoreMoveRange (the AI's whole way to the hero), steps beyond what the unit can walk this
    /// turn are not explored. The path starts with from; null when to cannot be reached.
    /// </summary>
    public static List<Tile> CheapestPathTo(Unit unit, Tile from, Tile to, bool ignoreMoveRange)
    {
        openSet.Clear();
        closedSet.Clear();
        parents.Clear();
        gScore.Clear();
        hScore.Clear();
        fScore.Clear();
        openSet.Add(from);
        gScore[from] = 0;
        hScore[from] = HeuristicCostTo(from, to);
        // HeuristicCostTo counts cardinal steps, where a diagonal step of cost 1.4 gains 2: half of
        // it never overestimates, so the first path to reach to is the cheapest.
        fScore[from] = hScore[from] / 2;
        while (openSet.Count > 0)
        {
            Tile current = openSet.OrderBy(t => fScore[t]).First();
            if (current == to) return ReconstructPath(parents, from, to);
            openSet.Remove(current);
            closedSet.Add(current);
            foreach (Tile next in TileUtils.AdjacentTiles(current))
            {
                if (closedSet.Contains(next) || !unit.CanGo(next)) continue;
                float g = gScore[current] + new List<Tile> { current, next }.Cost(unit.ignoreMudSlow);
                if (!ignoreMoveRange && !unit.CanWalkDistance(g)) continue;
                if (gScore.TryGetValue(next, out float oldG) && oldG <= g) continue;
                parents[next] = current;
                gScore[next] = g;
                hScore[next] = HeuristicCostTo(next, to);
                fScore[next] = g + hScore[next] / 2;
                if (!openSet.Contains(next)) openSet.Add(next);
            }
        }
        return null;
    }

    /// <summary>
    /// One path (start tile first) to each tile the unit can walk to this turn, its own tile
    /// included. Paths grow a step at a time; one reaching a tile that already has a path replaces
    /// it if cheaper, or if straighter when distance does not limit the unit (hero in free move).
    /// </summary>
    public static List<List<Tile>> WalkablePathsInRange(Unit unit)
    {
        List<List<Tile>> paths = new List<List<Tile>> { new List<Tile> { unit.tile } };
        List<List<Tile>> frontier = new List<List<Tile>>(paths);
        while (frontier.Count > 0)
        {
            List<List<Tile>> grown = new List<List<Tile>>();
            foreach (List<Tile> path in frontier)
            {
                foreach (Tile next in TileUtils.AdjacentTiles(path.Destination()))
                {
                    if (path.Contains(next) || !unit.CanGo(next)) continue;
                    List<Tile> newPath = new List<Tile>(path) { next };
                    if (!newPath.IsWithinWalkingDistanceFor(unit)) continue;
                    List<Tile> oldPath = paths.WithSameDestinationAs(newPath);
                    if (oldPath == null) paths.Add(newPath);
                    else if (unit.CanWalkDistance(float.MaxValue)) paths.ReplaceIfStraighter(oldPath, newPath);
                    else paths.ReplaceIfCheaper(oldPath, newPath);
                    if (paths.Contains(newPath)) grown.Add(newPath);
                }
            }
            frontier = grown;
        }
        return paths;
    }
}
