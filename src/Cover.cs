/*
 * Runs a destructible piece of cover through its damage states and the visuals for each. TakeHit
 * applies damage, tells the segmented parent and the player power hooks, and at once updates the
 * tile data (Kill or Break). The matching visuals (KillVisuals, BreakVisuals, DamageVisuals) run
 * only after the hit blink ends, through the callback passed to Blink. High cover that breaks
 * becomes low cover with its damage reset, so it must be worn down again before it is destroyed.
 * Broken cover throws its prefab fragments away from the attacker and fades them out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Renrovio.CoolerTween;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Sequence = DG.Tweening.Sequence;

using static Utils;
using static Renrovio.CoolUtils.ListUtils;
using static Renrovio.CoolUtils.Vector3Utils;
using static Renrovio.CoolUtils.T2Utils;
using static Renrovio.CoolUtils.ColorUtils;
using static Renrovio.CoolUtils.ListUtils;
using static Renrovio.CoolUtils.RandomUtils;
using static Renrovio.CoolUtils.BoolUtils;
using static Renrovio.CoolUtils.DelayUtils;
using static Renrovio.CoolerTween.Style;

public class Cover : MonoBehaviour {

    public UnityEvent OnTakeHit;
    public UnityEvent OnTakeNonDamagingHit;
    public UnityEvent OnGetDamaged;
    public UnityEvent OnBreak;
    public UnityEvent OnGetDestroyed;

    [FormerlySerializedAs("top")]
    public TileBuilder.Cover cover = TileBuilder.Cover.Low;

    public bool editBakedData;
    public List<Tile> tiles;
    public bool isSegmented;
    public SegmentedCover segmentedParent;
    public bool editState;
    public int damageTaken;
    public Unit lastAttacker;
    public bool isBlinking;
    public GameObject fragmentsHolder;
    public List<Renderer> extraRenderers;
    public GameObject damagedHighPrefab, lowPrefab, damagedLowPrefab;
    public GameObject fxOnDamagedHigh;
    public Vector3 offsetFxOnDamagedHigh;
    public GameObject fxOnBreak;
    public Vector3 offsetFxOnBreak;
    public GameObject fxOnDamagedLow;
    public Vector3 offsetFxOnDamageLow;
    public GameObject fxOnDestroy;
    public Vector3 offsetFxOnDestroy;
    
    public bool isHigh => cover == TileBuilder.Cover.High;
    public int HP => Managers.U.data.coverDestructionDamage;
    /// <summary>
    /// With HP = 3, this is true only at 2 damage taken. With HP = 1 it is never true, because HP -
    /// 1 is 0 and damage must be above 0.
    /// </summary>
    public bool isDamaged => damageTaken > 0 && damageTaken == HP - 1;
    /// <summary>
    /// Reaching HP breaks high cover but kills low cover. Both stay true until BreakVisuals resets
    /// damageTaken or the object is destroyed.
    /// </summary>
    public bool isBroken => damageTaken >= HP && isHigh;
    public bool isDead => damageTaken >= HP && !isHigh;

    /// <summary>
    /// Combines the extra renderers, child renderers and this object's own renderer, then keeps
    /// only live ones on active objects. It is rebuilt on every read, so renderers spawned or
    /// deactivated since the last read are picked up.
    /// </summary>
    public List<Renderer> renderers => extraRenderers.Union(GetComponentsInChildren<Renderer>()).Append(GetComponent<Renderer>())
        .NotUnityNull().WhereImmediate(r => r?.gameObject.activeInHierarchy ?? false);

    /// <summary>
    /// Trace with HP = 3 on high cover: hits 1 and 2 give a non-damaging hit and then damaged
    /// visuals, and hit 3 breaks it. BreakVisuals then sets damage to 0, so the low cover takes
    /// three more hits, the last one killing it.
    /// </summary>
    public void TakeHit(int damage = 1, Unit attacker = null) {
        if (isSegmented) segmentedParent.TakeHit();
        lastAttacker = attacker;

        // Damage is first set to HP and then increased, so the total is at least HP and this hit
        // always breaks or kills the cover.
        if (attacker != null && attacker.player != null && PowerUtilsPlayer.HasTurretDestructionBonus(attacker.player)) damageTaken = HP;
        damageTaken += damage;

        Managers.CAM.InstanceShakeSmall();
        
        // Fires only when the hero stands on a tile next to any tile this cover occupies.
        if (!tiles.SelectMany(t => t.AdjacentTiles()).Distinct().NotNull().Where(t => t.unit == Managers.HERO).IsEmpty()) {
            PowerUtilsPlayer.OnPlayerCoverTakeHit(this);
        }
        
        if (attacker?.player != null) PowerUtilsPlayer.OnPlayerHitCover(this, attacker?.attack?.coverHits?.FirstOrDefault()?.target);
        
        if (isDead) {
            if (attacker?.player) attacker.player.killedACoverThisTurn = true;
            if (attacker?.player != null) PowerUtilsPlayer.OnPlayerDestroyCover(this, attacker?.attack?.coverHits?.FirstOrDefault()?.target);
            Kill();
        } else if (isBroken) {
            if (attacker?.player) attacker.player.brokeACoverThisTurn = true;
            if (attacker?.player != null) PowerUtilsPlayer.OnPlayerDestroyCover(this, attacker?.attack?.coverHits?.FirstOrDefault()?.target);
            Break();
        }
        // Visuals are deferred until the blink finishes. If a blink is already running, Blink
        // returns early and this hit's visuals callback is not queued.
        Blink(TakeHitVisuals);
    }

    /// <summary>
    /// Clears this cover from its tiles and updates everything that depends on them. The GameObject
    /// itself is destroyed later, in KillVisuals.
    /// </summary>
    void Kill() {
        if (isSegmented && segmentedParent != null) segmentedParent.covers.Remove(this);
        
        foreach (Tile tile in tiles) {
            tile.builder.cover = TileBuilder.Cover.None;
            tile.prop = null;
            tile.cover = null;
        }

        // A set, so a tile that borders several cover tiles is handled only once.
        var adjTiles = new HashSet<Tile>();
        for (int i = 0; i < tiles.Count; i++) {
            List<Tile> tileAdjacentTiles = tiles[i].AdjacentTiles();
            for (int j = 0; j < tileAdjacentTiles.Count; j++) {
                Tile adjTile = tileAdjacentTiles[j];
                if (adjTile != null) {
                    adjTiles.Add(adjTile);
                }
            }
        }

        foreach (Tile tile in adjTiles) 
            if (tile.unit != null)
                tile.unit.UpdateCoverAnim();
        
        // Cover removal changes what can be seen, so the fog is updated and the cached
        // line-of-sight results are erased.
        Fog.Update();
        LOSUtils.EraseLRUCache();
        
        // Returns after the first hero match, so OnCoverDestroyed runs at most once per kill.
        foreach (Tile tile in adjTiles) 
            if (tile.unit == Managers.HERO) {
                PowerUtilsPlayer.OnCoverDestroyed(this);
                return;
            }
    }

    /// <summary>
    /// Turns the tiles into low cover at once, for gameplay. The prefab swap and the damage reset
    /// wait for BreakVisuals.
    /// </summary>
    public void Break() {
        tiles.ForEach(t => t.builder.cover = TileBuilder.Cover.Low);
        Fog.Update();
        LOSUtils.EraseLRUCache();
    }

    public void TakeHitVisuals() {
        if (isDead)
            KillVisuals();
        else if (isBroken)
            BreakVisuals();
        else if (isDamaged)
            DamageVisuals();
        else 
            OnTakeNonDamagingHit.Invoke();
        
        OnTakeHit.Invoke();
    }

    /// <summary>
    /// The effect is parented to the shared VFX holder rather than to this transform, so it
    /// outlives this object. OnGetDestroyed still runs after Destroy, because Unity defers
    /// destruction to the end of the frame.
    /// </summary>
    public void KillVisuals() {
        if (fxOnDestroy != null) 
            Instantiate(fxOnDestroy, transform.position + offsetFxOnDestroy, Quaternion.identity, Managers.B.VFXHolder);

        Destroy(gameObject);
        OnGetDestroyed.Invoke();
    }

    public void BreakVisuals() {
        // Resets damage and height so the new low cover begins its own HP count, and so isBroken
        // stops being true.
        damageTaken = 0;
        cover = TileBuilder.Cover.Low;

        ReplaceVisualsWith(lowPrefab, Managers.B.defaultLowCoverPrefab, fxOnBreak, offsetFxOnBreak);
        foreach (Material m in renderers.SelectMany(r => r.materials)) 
            if (m != null) 
                m.SetFloat("_isBlink", 0);
        // Turns off the see-through effect, since the tiles now hold low cover.
        tiles.ForEach(t => t.SetSeeBehindInstantly(false));

        CollapseFragments();
        OnBreak.Invoke();
    }

    public void DamageVisuals() {
        if (isHigh) ReplaceVisualsWith(damagedHighPrefab, Managers.B.defaultDamagedCoverPrefab, fxOnDamagedHigh, offsetFxOnDamagedHigh);
        else ReplaceVisualsWith(damagedLowPrefab, Managers.B.defaultDamagedLowCoverPrefab, fxOnDamagedLow, offsetFxOnDamageLow);
        
        OnGetDamaged.Invoke();
    }

    /// <summary>
    /// Tweens "_isBlink" to 1 twice, 0.12 s per loop, then runs the callback. The isBlinking flag
    /// guards against overlapping blinks.
    /// </summary>
    public void Blink(Action then) {
        if (isBlinking) return;
        
        // The id is shared by every cover, so this kills any other cover's running blink as well.
        // That blink's OnKill then runs its own pending callback.
        DOTween.Kill("BlinkTween");
        isBlinking = true;
        TweenMaterialParamTo("_isBlink", 1, 0.12f, BounceOutIn).SetId("BlinkTween").SetLoops(2).OnComplete(() => {
            isBlinking = false;
            then?.Invoke();
        }).OnKill(() => {
            // DOTween also fires OnKill after a tween completes. Completion already cleared the
            // flag, so this check keeps the callback from running twice.
            if (!isBlinking) return;
            isBlinking = false;
            then?.Invoke();
        });;
    }

    public void SetHoverVisuals(bool active) {
        TweenMaterialParamTo("_isHover", active.ToInt(), 0.2f);
        segmentedParent?.intactVisuals?.TweenMaterialParamTo("_isHover", active.ToInt(), 0.2f);
    }

    /// <summary>
    /// The start value is read from the first renderer's material. Each step writes to every
    /// material of every current renderer, so all parts stay in sync.
    /// </summary>
    public Tweener TweenMaterialParamTo(string param, float target, float duration, Style style = QuadInOut) {
        return this.TweenFloatTo(
            () => renderers.FirstOrDefault().material.GetFloat(param),
            f => renderers.SelectMany(r => r.materials).NotNull().ForEach(m => m.SetFloat(param, f)),
            target, duration, style
        );
    }
    
    public void ReplaceVisualsWith(GameObject newVisuals, GameObject backupVisuals, GameObject fx, Vector3 fxOffset) {
        // On child objects the whole GameObject is destroyed. On this object only the Renderer
        // component is destroyed, so the Cover script survives.
        renderers.ForEach(r => Destroy(r.gameObject != gameObject ? (UnityEngine.Object)r.gameObject : r));

        if (newVisuals) {
            Instantiate(newVisuals, transform);
        } else {
            // With no prefab given, one fallback model is spawned at each tile's high position, so
            // multi-tile cover stays covered.
            tiles.ForEach(t => Instantiate(backupVisuals, t.highPos, Quaternion.identity, transform));
        }

        if (fx != null) 
            Instantiate(fx, transform.position + fxOffset, Quaternion.identity, transform);
    }

    public void CollapseFragments() {
        if (fragmentsHolder == null) return;
            
        fragmentsHolder.SetActive(true);
        
        var fragmentsHolderTransform = fragmentsHolder.transform;

        int childCount = fragmentsHolderTransform.childCount;
        for (int i = 0; i < childCount; i++) {
            var fragmentRB = fragmentsHolderTransform.GetChild(i).GetComponent<Rigidbody>();
            if (fragmentRB != null)
                CollapseOneFragment(fragmentRB);
        }
    }

    public void CollapseOneFragment(Rigidbody rb) {
        if (rb == null) return;
        
        // Adds a push away from the attacker to a push away from the segmented parent. Either one
        // uses a random point when its origin is missing.
        rb.velocity = GetFragmentVelocityVector(lastAttacker, this) + GetFragmentVelocityVector(segmentedParent, this);
        rb.angularVelocity = new Vector3(Random(this, -4, 4), Random(this, -4, 4), Random(this, -4, 4));

        // After 2 s the fragment fades "_isDestroyed" to 1 over 1 s and is then destroyed. The
        // null check covers fragments already removed during the wait.
        this.Wait(2, () => {
            if (rb != null) 
                rb.GetComponent<Renderer>()?.TweenMaterialParamTo("_isDestroyed", 1, 1)?.ThenDestroy(rb.gameObject);
        });
    }

    public Vector3 GetFragmentVelocityVector(Component origin, Component target) {
        // Points from the origin toward this cover, with y set to 3 so fragments fly upward. The
        // magnitude is drawn by Random(this, 1, 4).
        return (origin?.transform?.position ?? RandomOnSphere(this)).VectorTo(target.transform.position).WithY(3).WithMagnitude(Random(this, 1, 4));
    }
}
