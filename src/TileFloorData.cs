/*
 * Asset data for a floor type: exit cost, move speed multiplier, floor mask objects and tooltip
 * content.
 */
using UnityEngine;
using Renrovio;
using UnityEngine.Rendering;
using System.Collections.Generic;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Tiles/Floor Data")]
public class TileFloorData : ScriptableObject {

    public int costToExit;
    public float moveSpeedMultiplier;

    public List<GameObject> floorMasks;

    public Tooltip.Content tooltipContent;

}
