/*
 * Per-tile setup of biome, cover level and floor type, also active in edit mode. biomeData,
 * coverData and floorData look up shared settings in the board data by these enum values, giving
 * the default when an entry is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using Renrovio.CoolUtils;
using Unity.VisualScripting;
using UnityEngine.Serialization;
using UnityUtility = Unity.VisualScripting.UnityObjectUtility;
using Object = UnityEngine.Object;

[ExecuteInEditMode]
public class TileBuilder : MonoBehaviour
{
    public enum Biome
    {
        [HideInInspector] None = 0,
        Prairie = 1,
        Beach = 2,
        Graveyard = 3,
        Hub = 4,
        Village = 5,
        ForestRuins = 6,
        Mountains = 7,
        Atlantis = 8,
        Hell = 9
    }
    public Biome biome;

    public enum Cover
    {
        None,
        Low,
        High
    }
    public Cover cover;
    /// <summary>
    /// The Cover component on the linked tile decides: without it, the result is None whatever the
    /// cover field holds.
    /// </summary>
    public Cover GetCover() => tile.cover != null ? cover : Cover.None;

    public enum Floor
    {
        Ground = 0,
        Road = 1,
        Difficult = 2,
        Bridge = 3
    }
    public Floor floor;

    public bool hideFloorVisual;

    public bool currentPropHidesFloor;

    public TileBiomeData biomeData => Managers.B.data.biomeDatas.GetValueOrDefault(biome);
    public TileCoverData coverData => Managers.B.data.coverDatas.GetValueOrDefault(cover);
    public TileFloorData floorData => Managers.B.data.floorDatas.GetValueOrDefault(floor);

    public Tile tile;
}
