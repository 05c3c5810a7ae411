/*
 * Stores tiles in a sparse grid of columns that can grow in either direction, with each column
 * keeping its own y origin. A coordinate becomes a list index by subtracting the origin, and Get
 * returns null outside the filled range. Writing to a position that already holds a tile destroys
 * the old tile first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renrovio;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class TileGrid {
    public List<Column> columns= new List<Column>();
    [HideInInspector]
    public int min = 0; // x origin

    /// <summary>
    /// Example: min -2 with 5 columns gives max 2; an empty grid gives max = min - 1.
    /// </summary>
    public int max => min + columns.Count - 1; // x limit

    public Tile Get(Vector2Int pos) {
        return Get(pos.x, pos.y);
    }

    public Tile Get(int x, int y) {
        if (x < min || x > max) return null;
        Column c = columns?.Get(x - min);
        if (c == null || y < c.min || y > c.max) return null;
        return c.Get(y);
    }

    public void Set(Tile t, int x, int y) {
        CheckForDuplicates(Get(x, y), t, x, y);
        if (x > max) {
            // Growing right appends x - max empty columns, labelled from max + 1 upward.
            Managers.B.For(x - max, _ => columns.Add(new Column(max + 1)));
        } else if (x < min) {
            // Growing left inserts at the front one column at a time, then moves the origin; with
            // min 0 and x = -2, Column -1 goes in first and Column -2 ends up before it.
            Managers.B.For(min - x, i => columns.Insert(0, new Column(min - 1 - i)));
            min = x;
        }
        columns[x - min].Set(t, y);
    }

    public void AddTile(Tile t) {
        Set(t, t.x, t.y);
    }

    public void RemoveTile(Tile t) {
        // Removal writes null and never shrinks the lists, so min and max stay where they are.
        Set(null, t.x, t.y);
    }

    public void RemoveTiles(List<Tile> list) {
        list.ForEach(RemoveTile);
    }

    public List<Tile> GetAsList() {
        // Flattens every column and drops the null slots left by growth or removal.
        return columns.SelectMany(c => c.tiles).NotUnityNull().ToList();
    }

    public void CheckForDuplicates(Tile oldTile, Tile newTile, int x, int y) {
        if (newTile == null) return;
        if (oldTile == null) return;
        Debug.LogWarning($"{SceneManager.GetActiveScene().name} : duplicate tiles at position ({x}, {y}). " +
            $"Deleting tile \"{oldTile.name}\".");
        // The old tile's GameObject is destroyed immediately, before the new tile takes its slot.
        GameObject.DestroyImmediate(oldTile.gameObject);
    }

    [Serializable]
    public class Column {
        [HideInInspector]
        public string name;
        [HideInInspector]
        public int min = 0;
        public List<Tile> tiles = new List<Tile>();

        public Column(int x) {
            name = $"Column {x}";
        }

        public int max => min + tiles.Count - 1;

        public Tile Get(int y) {
            return tiles.Get(y - min);
        }

        public void Set(Tile t, int y) {
            if (y > max) {
                // Columns pad with null slots the same way; with min 3 and y = 1, two nulls are
                // inserted at the front and min becomes 1.
                Managers.B.For(y - max, _ => tiles.Add(null));
            } else if (y < min) {
                Managers.B.For(min - y, _ => tiles.Insert(0, null));
                min = y;
            }
            tiles[y - min] = t;
        }
    }
}
