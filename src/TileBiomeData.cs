/*
 * Asset holding the prefab variants of one biome; the first entry of each list serves as its
 * default.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Day of the Shell/Tiles/Biome Data", order = -100)]
public class TileBiomeData : ScriptableObject
{
    public UnityEngine.GameObject defaultHighCover => highCovers.FirstOrDefault();
    public UnityEngine.GameObject defaultLowCover => lowCovers.FirstOrDefault();
    public UnityEngine.GameObject defaultFloor => floors.FirstOrDefault();

    public List<UnityEngine.GameObject> floors;
    public List<UnityEngine.GameObject> lowCovers;
    public List<UnityEngine.GameObject> highCovers;
    public List<UnityEngine.GameObject> decos;
    public List<UnityEngine.GameObject> sounds;
    
    /// <summary>
    /// Low and High pick their prefab list; None and any other value get a new empty list instead
    /// of null.
    /// </summary>
    public List<UnityEngine.GameObject> GetCoverPrefabs(TileBuilder.Cover cover)
    {
        switch (cover)
        {
            case TileBuilder.Cover.Low:
                return lowCovers;
            case TileBuilder.Cover.High:
                return highCovers;
            case TileBuilder.Cover.None:
            default:
                return new List<GameObject>();
        }
    }
}
