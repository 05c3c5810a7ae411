/*
 * Static state for a ring of water that closes in on the portal tile, one step per game phase.
 * NewMap resets the state and takes the start radius from the farther of the board's min and max
 * tile positions. Activate fixes the duration and the per-turn speed. NextStep then moves
 * currentRadius inward and retargets tile altitudes, switching to a single final pass once
 * endRadius is reached. GetNewCurrentRadius can hold the edge just outside the hero for a limited
 * number of consecutive turns.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using UnityEngine;

public static class Tide
{
    public static bool started = false;
    public static bool ended = false;
    public static int duration;
    public static float speed;
    public static int lastUpdate;
    public static int protectionsUsed = 0;
    public static float startRadius;
    public static float currentRadius;
    public static float nextTurnRadius;

    public static Vector2Int boardCenter => Managers.PORTALS.singlePortal.tile;
    public static float endRadius => Managers.B.data.finalRadius;

    //this list contain tiles that will be saved from drowning bc they are not natural tile shape
    public static List<Tile> excludedTiles;

    public static void NewMap()
    {
        started = false;
        ended = false;
        excludedTiles = new List<Tile>();
        lastUpdate = -1;
        startRadius = Mathf.Max(boardCenter.DistanceTo(Managers.B.minTilePosition), boardCenter.DistanceTo(Managers.B.maxTilePosition));
        currentRadius = startRadius;
        // speed still holds the previous map's value here; Activate recomputes both speed and
        // nextTurnRadius.
        nextTurnRadius = startRadius - speed;
    }

    public static void Activate()
    {
        if (started) return;
        // For example, start 21, end 5 and tideSpeed 4 give 4 turns and a speed of 4 per turn.
        // Never fewer than 3 turns.
        duration = ((startRadius-endRadius)/Managers.B.data.tideSpeed).Round().AtLeast(3);
        if(Managers.B.quest.startTideEarly)
            duration = Managers.B.survivalDuration;
        speed = (startRadius - endRadius) / duration;
        nextTurnRadius = startRadius - speed;
        started = true;

        Managers.B.OnTideStart.Invoke();
    }

    //update tiles visuals
    public static void NextStep()
    {

        if (!started)
            return;

        if (ended)
            return;
        
        // Allows at most one tide step per phase, even if NextStep is called repeatedly.
        if (lastUpdate == Managers.U.currentPhase)
            return;

        Managers.U.tilesAreSinking = true; //hud tide event trigger >> will waves effect to all tiles with tag : tilesDecimateEffect

        lastUpdate = Managers.U.currentPhase;
        Managers.B.OnTideTurnStart.Invoke();
        
        // Clears the sinking flag after half a second, the same length as the tile tweens.
        DelayUtils.Wait(Managers.B, 0.5f, () =>
        {
            Managers.U.tilesAreSinking = false;
            Managers.B.OnTideTurnEnd.Invoke();
        });
        
        currentRadius = GetNewCurrentRadius();
        nextTurnRadius = (currentRadius - speed).AtLeast(endRadius);
        if (currentRadius.IsClearlyNot(endRadius))
        {
            SetTilesAltitude();
            return;
        }
        
        SetTilesFinalAltitude();
    }

    public static float GetNewCurrentRadius()
    {
        // The hero's distance plus one, capped at the current radius. With tideProtectionTurns at
        // 2, the counter passes 0, 1 and 2, so three turns in a row are held before the tide moves
        // on.
        float heroRadius = (GeometryUtils.DistanceTo(Managers.HERO, boardCenter) + 1).AtMost(currentRadius);
        if (nextTurnRadius <= heroRadius && protectionsUsed <= Managers.B.data.tideProtectionTurns)
        {
            protectionsUsed++;
            return heroRadius;
        }
        protectionsUsed = 0;
        return nextTurnRadius;
    }

    //this fonction change target to the new altitude
    //actualAltitude is set in Update (base on what is display on screen)
    public static void SetTilesAltitude(bool force=false)
    {
        
        // When start and end radii match there is nothing to shrink, unless the caller forces the
        // pass.
        if (startRadius.IsAbout(endRadius) && !force) return;
        
        List<Tile> affectedTiles = force ? Managers.B.tiles : Managers.B.tiles.Except(excludedTiles).ToList();
        
        List<Tile> usedTiles = new List<Tile>();
        float deepColumnAltitude = Managers.B.data.deepWaterAltitude + 1f / Managers.B.data.tideSteps;
        // Tiles in a band up to 5 units inside the edge are graded toward sinking.
        float prepareToFallRadius = (currentRadius - 5).AtLeast(endRadius);
        
        // t falls from 1 to 0 across the steps, and the first step forces deepWaterAltitude.
        // Through usedTiles, each tile takes the altitude of the first step whose radius it lies
        // at or beyond.
        for (int i = 0; i <= Managers.B.data.tideSteps; i++)
        {
            float incrementalSpeed = 1 - (i / (float)Managers.B.data.tideSteps);
            float radius = MathUtils.LerpUnclamped(incrementalSpeed, prepareToFallRadius, currentRadius);
            float newAltitude = MathUtils.LerpUnclamped(incrementalSpeed, 0, deepColumnAltitude);

            if (i == 0)
                newAltitude = Managers.B.data.deepWaterAltitude;

            foreach (Tile t in affectedTiles)
            {
                if (usedTiles.Contains(t))
                    continue;
                if (GeometryUtils.DistanceTo(t,boardCenter) >= radius)
                {
                    usedTiles.AddUnique(t);
                    t.tideTween.Start(newAltitude, 0.5f, Renrovio.CoolerTween.Style.EaseOut);                    
                    // A tile whose target is at or below deep water is flagged to sink.
                    if (newAltitude.IsAboutOrLowerThan(Managers.B.data.deepWaterAltitude))
                    {
                        t.PrepareToSink();
                    }
                }
            }
        }
    }
    
    
    public static void SetTilesFinalAltitude()
    {
        // The flag makes the final pass run only once per map.
        if (ended) return;
        ended = true;

        TileUtils.TweenAltitudeTo(
            Managers.B.tiles.Except(excludedTiles).Where(t => GeometryUtils.DistanceTo(t, boardCenter) >= endRadius)
        .ToList(), Managers.B.data.deepWaterAltitude);
    }
}
