/*
 * Runs a piece of cover made of several segment Covers that all share one cover value. It shows a
 * single intact visual until it is hit, then swaps in the individual segments. Each frame it snaps
 * its height to the average altitude of its tiles, quantized to tide steps. When that height
 * reaches deep water it sinks and destroys itself, unless one of its tiles is excluded by the
 * tide. UpdateSegments (called from Reset) must fill props before Rotate or UpdateAltitude iterate
 * it.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Plugins.Core.PathCore;
using Febucci.TextAnimatorForUnity.Rendering_Monitors;
using FMODUnity;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

public class SegmentedCover : MonoBehaviour
{
    public TileBuilder.Cover cover;
    
    
    public List<Cover> covers;
    public bool editBakedData;
    public List<Prop> props;
    public bool editState;
    public bool needUpdateAltitude;
    public float seeBehindValue;
    public Tweener seeBehindTween;
    public bool currSeeBehind;
    private List<Renderer> renderers = new List<Renderer>();
    public bool isIntact;
    public GameObject intactVisuals;
    
    public TileArea tileArea = new TileArea(Color.green);
    public List<Tile> tiles => tileArea.tiles;
    
    public void UpdateSegments()
    {
        // A segment without a Prop component yields null here and is dropped, so props can be
        // shorter than covers.
        props = covers.Select(c => c.GetComponent<Prop>()).NotUnityNull().ToList();
        covers.ForEach(UpdateSegmentCover);
        props.ForEach(UpdateSegmentProp);
    }
    
    public void UpdateSegmentCover(Cover c)
    {
        c.cover = cover;c.isSegmented = true;c.segmentedParent = this;
    }
    public void UpdateSegmentProp(Prop p)
    {
        p.cover = cover;p.isSegmented = true;p.segmentedParent = this;
    }
    
    public void UpdateTileArea()
    {
        tileArea.Update(gameObject);
    }
    
    public void Rotate()
	{
		transform.Rotate(0, 90, 0);
        UpdateTileArea();
        props.ForEach(p => p.UpdateTileArea());
	}
	public void Reset()
    {
        UpdateSegments();
    }
	public void Start()
	{
		SetIntactVisuals(true);
		Managers.B?.segmentedCovers.Add(this);
	}
	public void Update()
	{
		UpdateAltitude();
		tileArea.SetRotationAndPosition();
	}
	public void TakeHit()
	{
	    SetIntactVisuals(false);
	}
	
	public void SetIntactVisuals(bool active)
	{
        isIntact = active;
        if(!isIntact)
		{
			SetSeebehindActive(false);
		}
        intactVisuals?.SetActive(active);
        covers.ForEach(c =>
		{
			// Segments are active exactly when the intact visual is not, so after TakeHit the
			// segments replace it.
			c.gameObject.SetActive(!active);
			c.tiles.ForEach(t => TileUtils.SetSeeBehindInstantly(t, false));
		});
	}
	
	public void SetSeebehindActive(bool active)
	{
        // While broken, turning see-behind on is refused, but turning it off still runs.
        if(active && !isIntact) {return;}
        if(currSeeBehind == active) {return;}
        currSeeBehind = active;
		
        renderers.Clear();
        covers.Where(c => c != null).ForEach(c =>
		{
			// Only segment renderers whose shader value still differs from the target are
			// collected, while intact renderers below are added unconditionally.
			renderers.AddRange(c.GetComponents<Renderer>().NotNull().Where(r => r.material.HasFloat("_seeBehind")).Where(r => r.material.GetFloat("_seeBehind").IsClearlyNot(active.ToInt())).ToList());
		});
		if(intactVisuals)
		{
			renderers.AddRange(intactVisuals.GetComponents<Renderer>());
			renderers.AddRange(intactVisuals.GetComponentsInChildren<Renderer>());
		}
		if(renderers.Count == 0) {return;}
		
		// Killing the previous fade keeps two tweens from writing the shader value at once; the
		// new one starts from the current seeBehindValue and runs for 0.5 seconds.
		seeBehindTween.Kill();
		seeBehindTween = this.TweenFloatTo(()=>seeBehindValue, f => 
		{
            seeBehindValue = f;
			renderers.NotNull().ToList().ForEach(r => r?.material?.SetFloat("_seeBehind", f));
		}, active.ToInt(), 0.5f, Style.linear);
	}
    

	public void UpdateAltitude()
	{
		if(!needUpdateAltitude)
		{
			// Work is done only when this object or any of its props is flagged, and both flags
			// are cleared afterwards.
			if(props.None(p=>p.needUpdateAltitude)) {return;}
		}
		
		// Height becomes a multiple of 1/tideSteps; for example, an average of 0.37 with 4 steps
		// gives 1.48, which rounds to 1, giving 0.25.
		this.SetY(((GetTargetAltitude()*Managers.B.data.tideSteps).Round() / (float)Managers.B.data.tideSteps));
		if(this.GetY() <= Managers.B.data.deepWaterAltitude)
		{
			Sink();
		}
		needUpdateAltitude = false;
		props.ForEach(p => p.needUpdateAltitude = false);
	}
	public float GetTargetAltitude()
	{
		// An empty tile list or a null tile counts as deep water, so an object over no tiles ends
		// up sinking.
		return tiles.Count == 0 ? Managers.B.data.deepWaterAltitude : tiles.Select(t => t == null ? Managers.B.data.deepWaterAltitude : t.altitude).Average();
	}
	public void Sink()
	{
		if(Tide.excludedTiles.Intersect(tiles).Any()) {return;}
		// Clears tile.prop at once, before the 0.5 second drop finishes, and the destroy then
		// calls it again.
		OnDestroy();
		this.MoveYTo(Managers.B.data.deepWaterAltitude*2, 0.5f, Style.easeIn).ThenDestroy(gameObject);
	}
	public void OnDestroy()
	{
		tiles.NotUnityNull().ToList().ForEach(t => t.prop = null);
	}
}
