/*
 * Places a UI element in screen space above a unit, a tile or a destructible object. Each AnchorTo
 * method sets the anchor mode and clears the other two references, so only the chosen target is
 * kept. Every frame, Update hides the element when that target is missing. Otherwise it projects
 * the target's world point through the camera and adds offset.
 */
using UnityEngine;
using Renrovio.CoolInspector;
using Renrovio.CoolUtils;

public class AnchoredUI : MonoBehaviour
{
    public bool editState = false;
    public Anchor anchor = Anchor.Unit;
    public Unit unit = null;
    public DestructibleObject destructible = null;
    public Tile tile = null;
    public Vector3 offset;

    public enum Anchor
    {
        Unit,
        Tile,
        DestructibleObject
    }

    public T AnchorToTile<T>(T t, Tile tile) where T : AnchoredUI
    {
        anchor = Anchor.Tile;
        this.tile = tile;
        unit = null;
        destructible = null;
        return t;
    }

    public T AnchorToUnit<T>(T t, Unit unit) where T : AnchoredUI
    {
        anchor = Anchor.Unit;
        this.unit = unit;
        tile = null;
        destructible = null;
        return t;
    }

    public T AnchorToDestructible<T>(T t, DestructibleObject destructible) where T : AnchoredUI
    {
        anchor = Anchor.DestructibleObject;
        this.destructible = destructible;
        unit = null;
        tile = null;
        return t;
    }

    public virtual void Update()
    {
        // Once this deactivates the object, Update stops running, so reactivation depends on code
        // outside this class, such as AIInfoBox.Init.
        gameObject.SetActive(HasAnchor());
        if (HasAnchor())
        {
            if (Managers.CAM?.camRef)
            {
                transform.position = Managers.CAM.camRef.WorldToScreenPoint(AnchorPosition()) + offset;
            }
        }
    }

    public bool HasAnchor()
    {
        // Unity objects convert to false when null or destroyed, so destroying the anchored object
        // hides the element on the next frame.
        return anchor switch
        {
            Anchor.Unit => unit,
            Anchor.Tile => tile,
            Anchor.DestructibleObject => destructible,
            _ => false
        };
    }

    public Vector3 AnchorPosition()
    {
        return anchor switch
        {
             Anchor.Unit => unit.overHead,
             Anchor.Tile => tile.highPos.AddY(1),
             Anchor.DestructibleObject => destructible.tile.highPos.AddY(1),
             _ => Vector3.zero
        };
    }
}
