/*
 * Manages one swappable visuals slot: the current object, a callback that installs a replacement,
 * and the prefab list to step through. Every change goes through SetVisuals, which only forwards
 * to the callback; within this class the visuals field is assigned only in the constructor, so
 * Previous and Next step from whatever value that public field holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using UnityEngine;

public class TileVisualsTool
{
    public GameObject visuals;
    public Action<GameObject> setVisuals;
    public List<GameObject> prefabList;
    public bool instantiateByDefault;
    public bool canRotate;
    public TileBuilder tileBuilder;

    public TileVisualsTool(GameObject visuals, Action<GameObject> setVisuals, List<GameObject> prefabList, bool instantiateByDefault, bool canRotate, TileBuilder tileBuilder)
    {
        this.visuals = visuals;
        this.setVisuals = setVisuals;
        this.prefabList = prefabList;
        this.instantiateByDefault = instantiateByDefault;
        this.canRotate = canRotate;
        this.tileBuilder = tileBuilder;
    }
    
    public bool ListNotEmpty() => prefabList.Any();
    public bool VisualsExist() => visuals != null;
    public bool CanAddVisuals() => visuals == null && prefabList.Any();
    /// <summary>
    /// Changing needs a current object and at least two prefabs to move between.
    /// </summary>
    public bool CanChangeVisuals() => visuals != null && prefabList.Count > 1;

    /// <summary>
    /// Installs null when instantiateByDefault is false or the list is empty.
    /// </summary>
    public void ResetVisuals() => SetVisuals(instantiateByDefault ? prefabList.FirstOrDefault() : null);
    public void PreviousVisuals() => SetVisuals(prefabList.Before(visuals));
    public void NextVisuals() => SetVisuals(prefabList.After(visuals));
    public void RemoveVisuals() => SetVisuals(null);

    public void SetVisuals(GameObject newVisuals)
    {
        setVisuals(newVisuals);
    }
}
