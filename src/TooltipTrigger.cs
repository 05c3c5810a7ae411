/*
 * Registers itself with the UI as the current tooltip source on hover and clears it on exit,
 * holding a list of tooltip contents and the position to show them at.
 */
using System.Collections.Generic;
using UnityEngine;

public class TooltipTrigger : MonoBehaviour
{
    public bool hasCollider;
    public Vector3 offset;
    
    public List<Tooltip.Content> content;
    
    public void HoverEnter()
    {
        Managers.UI.SetCurrentToolTipTrigger(this);
    }

    public void HoverExit()
    {
        Managers.UI.SetCurrentToolTipTrigger(null);
    }

    public Vector3 TooltipPosition()
    {
        // With a collider the world position is projected to screen space before the offset is
        // added; otherwise the transform position is used as is.
        return offset + (hasCollider ? Managers.CAM.camRef.WorldToScreenPoint(transform.position) : transform.position);
    }

    public void AddContent(Tooltip.Content newContent)
    {
        // Entries with an empty title or description are not kept.
        if (newContent.title == "") return;
        if (newContent.description == "") return;
        // Content is a class without its own equality, so this matches the same object only; an
        // equal but separate entry is still added.
        if (content.Contains(newContent)) return;
        
        content.Add(newContent);
    }

    public void RemoveContent(Tooltip.Content newContent)
    {
        content.Remove(newContent);
    }
}
