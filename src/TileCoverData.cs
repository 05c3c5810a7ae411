/*
 * Asset data for a tile cover: see-through and walkable flags plus tooltip content.
 */
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Tiles/Cover Data")]
public class TileCoverData : ScriptableObject {

    public bool seeThrough;
    public bool walkable;

    public Tooltip.Content tooltipContent;

}
