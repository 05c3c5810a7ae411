/*
 * Contract for tile-based objects exposing visibility, hover and targeting flags, hover enter and
 * exit handlers, and a click handler.
 */
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Diagnostics;

public interface ITargetableEntity
{
    public bool GetVisible();
    public Tile GetTile();
    public void HoverEnterTarget();
    public void HoverExitTarget();
    public bool GetHoverable();
    public bool GetTargetable();
    public void OnClicked();
}
