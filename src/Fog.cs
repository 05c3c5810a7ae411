/*
 * Keeps the static list of tiles the hero can see and tweens every tile's fog state to match. Init
 * marks all board tiles visible and sets them to fog, or to clear when fighting is disabled.
 * Update does nothing when fighting is disabled. Otherwise it rebuilds visibleTiles from all
 * tiles, optionally narrows it to a circle around the hero and then by obstacle line of sight, and
 * clears those tiles. Tiles that just left view return to fog, and visible tiles bordering fog
 * become half fog.
 */
using Renrovio;
using Renrovio.CoolUtils;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


	public static class Fog
    {
        public static List<Tile> visibleTiles = new List<Tile>();

        public static void Init()
        {
            visibleTiles = Managers.B.tiles;
            var defaultFogState =Managers.B.enableFight ? Tile.FogState.FOG : Tile.FogState.CLEAR;
            Managers.B.tiles.ForEach(t => t.TweenFogTo(defaultFogState, true));
        }

        public static void Update(bool instant = false, int LOSDistance = -1)
        {
			if (!Managers.B.enableFight) return;
			// A negative distance, the default -1, means use the board's lineOfSightDistance.
			if (LOSDistance < 0) LOSDistance = Managers.B.data.lineOfSightDistance;
            var prevVisibleTiles = visibleTiles;
            visibleTiles = Managers.B.tiles;


			if (Managers.B.data.limitLOS) visibleTiles = GeometryUtils.Circle(Managers.HERO.tile, LOSDistance);
			if (Managers.B.data.obstaclesBlockLOS) visibleTiles = LOSUtils.ComputeVisibleTilesFrom(visibleTiles, Managers.HERO.tile);

			visibleTiles.ForEach(t => t.TweenFogTo(Tile.FogState.CLEAR, instant));
			// Only tiles that were visible last time and are not now are fogged again, so
			// unchanged hidden tiles are left alone.
			prevVisibleTiles.Except(visibleTiles)
							.NotNull()
							.ForEach(t => t.TweenFogTo(Tile.FogState.FOG, instant));

			bool TouchesFog(Tile tile) => TileUtils.CardinallyAdjacentTiles(tile)
												   .Any(t => t.fogState == Tile.FogState.FOG);
            visibleTiles.Where(TouchesFog)
                        .ToList()
                        .ForEach(t => t.TweenFogTo(Tile.FogState.HALF_FOG, instant));
        }
    }
