/*
 * Lets a baked area of tiles sink out of the board and return. Collapse removes the tiles from the
 * grid, tweens them to deep-water altitude and excludes them from the tide, then hides their
 * visuals after 0.5 s. Restore puts them back and resets tide altitudes, then lifts the exclusion
 * 0.5 s later. isCollapsed guards both directions and both delayed callbacks, so a Toggle during a
 * wait turns the pending callback into a no-op.
 */
using System.Collections.Generic;
using Renrovio.CoolUtils;
using UnityEngine;

public class TideZone : MonoBehaviour
{
    public TileArea tileArea = new TileArea(Color.blue);
    public bool editState;
    public bool isCollapsed;

    private List<Tile> tiles => tileArea.tiles;

    public void Start() {
        BakeTileArea();
    }

    public void Reset() {
        BakeTileArea();
    }

    public void BakeTileArea() {
        tileArea.Update(gameObject);
    }

    public void Update() {
        tileArea.Update();
    }
    
    public void Collapse() {
        if (isCollapsed) { return; }
        isCollapsed = true;
        tiles.ForEach(t => Managers.B.grid.RemoveTile(t));
        TileUtils.TweenAltitudeTo(tiles, Managers.B.data.deepWaterAltitude, false);
        Tide.excludedTiles.Add(tiles);
        DelayUtils.Wait(this, 0.5f, AfterCollapse);
    }

    public void AfterCollapse() {
        if (!isCollapsed) { return; }
        tiles.ForEach(t => {
            SetTileVisuals(t, false);
        });
    }
    
    public void Restore() {
        if (!isCollapsed) { return; }
        isCollapsed = false;
        tiles.ForEach(t => Managers.B.grid.AddTile(t));
        tiles.ForEach(t => {
            SetTileVisuals(t, true);
        });
        // The tiles stay in the tide exclusion list until AfterRestore runs 0.5 s later.
        Tide.SetTilesAltitude(true);
        DelayUtils.Wait(this, 0.5f, AfterRestore);
    }
    
    public void AfterRestore() {
        if (isCollapsed) { return; }
        Tide.excludedTiles.Remove(tiles);
    }

    public void Toggle() {
        if (isCollapsed) {
            Restore();
        } else {
            Collapse();
        }
    }

    public void SetTileVisuals(Tile t, bool active) {
        t.visualsHolder.SetActive(active);
        t.baseVisuals.SetActive(active);
        // Props and segmented parents are optional, and the null-conditional operators skip tiles
        // without them.
        t.prop?.gameObject?.SetActive(active);
        t.prop?.segmentedParent?.gameObject?.SetActive(active);
    }
}
