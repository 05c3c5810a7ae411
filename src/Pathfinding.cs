using System.Collections.Generic;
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
}
