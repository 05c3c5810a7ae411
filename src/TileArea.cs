/*
 * Rectangular footprint of grid tiles under a GameObject. Update copies the object's Y rotation
 * and position when they change and snaps the object to quarter turns and cell centres. GetTiles
 * lists the grid tiles the footprint covers, swapping width and height when rotated sideways.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolerTween.Utils;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using UnityEngine;
using static Renrovio.CoolUtils.RotationUtils;
using static Renrovio.CoolUtils.PositionUtils;
using static Renrovio.CoolUtils.ListUtils;

[Serializable]
public struct TileArea
{
    public Vector2Int dimensions;
    public Color gizmoColor;

    [HideInInspector] public GameObject gameObject;
    [HideInInspector] public float oldRotationY;
    [HideInInspector] public Vector3 oldPosition;

    /// <summary>
    /// Rotation in quarter turns, e.g. 180 degrees gives 2; odd counts swap the footprint axes.
    /// </summary>
    public int rotationIndex => (oldRotationY / 90).Round();
    public bool isSideways => rotationIndex.IsOdd();
    public int width => dimensions.x; //where the actual dimension is when the rotation is at 0
    public int height => dimensions.y;
    public int westEastDimensions => isSideways ? height : width;
    public int northSouthDimensions => isSideways ? width : height;

    public List<Tile> tiles => GetTiles();

    public TileArea(Color gizmoColor)
    {
        dimensions = Vector2Int.one;
        this.gizmoColor = gizmoColor;

        gameObject = null;
        oldRotationY = 0;
        oldPosition = Vector3.zero;
    }

    public void Update() => Update(gameObject);
    public void Update(GameObject newGameObject)
    {
        // Nothing is updated when the board manager or the object is missing.
        if (Managers.B == null) return;
        if (newGameObject == null) return;

        gameObject = newGameObject;

        if (NothingChanged()) return;

        SetRotationAndPosition();
        SnapRotationAndPosition();
    }
    public bool NothingChanged() => oldRotationY.IsAbout(gameObject.transform.rotation.eulerAngles.y)
        && oldPosition.IsAbout(gameObject.transform.position);

    public void SetRotationAndPosition()
    {
        if (gameObject == null) return;

        oldRotationY = gameObject.transform.rotation.eulerAngles.y;
        oldPosition = gameObject.transform.position;
    }

    public void SnapRotationAndPosition()
    {
        // Even extents centre on a cell edge and snap to half units: width 2 at x 3.3 gives 3.3 -
        // 0.5 = 2.8, rounded 3, plus 0.5 = 3.5; odd extents snap to whole numbers.
        float platformXOffset = westEastDimensions % 2 == 0 ? 0.5f : 0;
        float platformYOffset = northSouthDimensions % 2 == 0 ? 0.5f : 0;

        gameObject.SetRotationY(rotationIndex * 90);
        gameObject.SetX((oldPosition.x - platformXOffset).Round() + platformXOffset);
        gameObject.SetZ((oldPosition.z - platformYOffset).Round() + platformYOffset);
    }

    public List<Tile> GetTiles()
    {
        if (Managers.B == null) return new List<Tile>();

        // The start cell is the centre minus half the extent less one, e.g. centre 3.5 with width
        // 2 gives 3; positions without a registered tile are dropped.
        var bottomLeftPos = new Vector2Int((oldPosition.x - (westEastDimensions - 1) / 2f).Round(), (oldPosition.z - (northSouthDimensions - 1) / 2f).Round());
        var topLeftPos = bottomLeftPos + new Vector2Int(westEastDimensions, northSouthDimensions);
        return Managers.B
            .Numbers(bottomLeftPos.x, topLeftPos.x)
            .SelectMany(x => Managers.B.Numbers(bottomLeftPos.y, topLeftPos.y).Select(y => new Vector2Int(x, y)))
            .Select(pos => Managers.B.grid.Get(pos))
            .NotUnityNull()
            .ToList();
    }
}
