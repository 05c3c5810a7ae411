/*
 * Places a cover or floor object over a set of tiles and keeps its height in step with them. Each
 * frame, when needUpdateAltitude is set, the height is either handed off to the segmented parent
 * or recomputed as the average altitude of the prop's tiles, snapped to tide steps. At or below
 * deep-water altitude the prop sinks and is destroyed. OnDestroy unlinks the prop from its
 * segmented parent and clears its slot on each tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using UnityEngine;
using Random = UnityEngine.Random;

public class Prop : MonoBehaviour
{
    public TileBuilder.Cover cover;
    public bool isFloor;
    
    public bool editBakedData;

    public bool isSegmented;
    public SegmentedCover segmentedParent;

    public List<Tile> tiles => tileArea.tiles;
    public Cover coverVisuals => GetComponent<Cover>();


    public bool editState;
    public TileArea tileArea = new TileArea(Color.green);
    
    public bool needUpdateAltitude;

    public void UpdateTileArea()
    {
        tileArea.Update(gameObject);
    }

    public void Rotate()
    {
        transform.Rotate(0f, 90f, 0f);
    }

    public void Reset()
    {
        UpdateTileArea();
    }

    public void Update()
    {
        UpdateAltitude();
        tileArea.Update();
    }

    public void UpdateAltitude()
    {
        if (!needUpdateAltitude) return;

        if (isSegmented) segmentedParent.needUpdateAltitude = true;
        else UpdateSelfAltitude();

        needUpdateAltitude = false;
    }

    public void UpdateSelfAltitude()
    {
        // Scaling by tideSteps, rounding and scaling back lands the height on a multiple of
        // 1/tideSteps: with 4 steps, 0.3 becomes 1.2, rounds to 1, giving 0.25.
        this.SetY(MathUtils.Round(GetTargetAltitude() * Managers.B.data.tideSteps) / Managers.B.data.tideSteps);
        if (this.GetY() <= Managers.B.data.deepWaterAltitude) Sink();
    }

    public float GetTargetAltitude()
    {
        // Null tiles count as deep water, and a prop with no tiles gets deep-water altitude, so
        // either case pulls it toward the Sink check.
        return tiles.Count != 0 ? tiles.Select(t => t == null ? Managers.B.data.deepWaterAltitude : t.altitude).Average() : Managers.B.data.deepWaterAltitude;
    }

    public void Sink()
    {
        // A prop touching any tile in the tide's excluded set stays in place.
        if (Tide.excludedTiles.Intersect(tiles).Any()) return;
        
        // Unlinks the prop from its tiles and parent right away, before the half-second sinking
        // tween ends and the object is destroyed.
        OnDestroy();
        
        this.MoveYTo(Managers.B.data.deepWaterAltitude * 2f, 0.5f, Style.EaseInQuint)
            .ThenDestroy(gameObject);
    }

    public void OnDestroy()
    {
        if (isSegmented) segmentedParent.props.Remove(this);
        
        // Floor props and regular props use separate slots on a tile; only the slot matching
        // isFloor is cleared.
        tiles?.NotUnityNull().ToList().ForEach(t =>
        {
            if (isFloor) t.floorProp = null;
            else t.prop = null;
        });
    }
}
