/*
 * Sends an object from the hero to a target tile and back, damaging units along the way and
 * switching to an idle animation when it settles. GoTo drives each trip: it releases the current
 * anchor, records the new tile, starts the movement tween, and spreads hits over the tiles of a
 * thick line between the two ends. During a trip the turn sequence is held under the "orb" standby
 * key, and AnchorTo removes that key on arrival. Three nested transforms split the idle motion:
 * visualsOffset takes altitude and side offset, visualsHolder bobs and visualsRotator spins.
 */
using System;
using System.Linq;
using DG.Tweening;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using UnityEngine;

public class Orb : MonoBehaviour {
    public float travelDuration;

    public bool editState;
    
    /// <summary>
    /// Last tile of the player's current path, or null when the path is empty; it stands for where
    /// the hero will end up.
    /// </summary>
    Tile heroDestination => Managers.HERO.player.currentPath.LastOrDefault();

    public Tile tile;

    public Transform visualsRotator;
    public Transform visualsOffset;
    public Transform visualsHolder;

    public void Start() {
        AnchorToHero();
    }

    /// <summary>
    /// A null target sends the object back toward the hero. Calling with the tile it already holds
    /// returns at once, so no standby is added without a later AnchorTo.
    /// </summary>
    public void GoTo(Tile targetTile) {
        if (tile == targetTile)
            return;
        
        LeaveAnchor();
        
        var oldTile = tile;

        tile = targetTile;

        // If the hero is already heading to the tile the object sits on, it stays put and waits,
        // and that pickup heals the hero.
        if (targetTile != null)
            MoveToEnemy(targetTile);
        else if (heroDestination == oldTile)
            WaitForHero(true);
        else
            MoveToHero();
        
        // Each end falls back to the hero's tile or destination when it is null, so return trips
        // are traced and hit units too.
        var path = LOSUtils.GetThickLineTo(oldTile ?? Managers.HERO.tile, targetTile ?? heroDestination);

        // The per-tile delay is travelDuration divided by the tile count, e.g. 0.6 s over 3 tiles
        // gives 0.2 s steps.
        path.ForEach(t => {
                Hit(t.unit, oldTile, targetTile);
            }, this, travelDuration / path.Count); // total duration should stay same even if multiple tiles
    }
 
    public void MoveToEnemy(Tile targetTile) {
        // Parenting to the tile first makes the local tween toward zero end on the tile's origin.
        transform.parent = targetTile.transform;
        
        this.MoveLocalTo(Vector3.zero, travelDuration, Style.QuintOut)
            .Then(() => {
                AnchorTo(targetTile);
            });
    }

    public void MoveToHero() {
        this.MoveTo(heroDestination.highPos, travelDuration, Style.QuintOut)
            .Then(() => {
                WaitForHero(false);
            });
    }

    /// <summary>
    /// Anchoring waits until the hero's turn state reads HAS_PLAYED, so the object reattaches only
    /// after the hero has played.
    /// </summary>
    public void WaitForHero(bool withHeal) {
        this.When(
            () => Managers.HERO.turnState == Unit.TurnState.HAS_PLAYED,
            () => {
                AnchorToHero(withHeal);
            },
            0.1f, 
            1000
        );
    }

    public void Hit(Unit u, Tile oldTile, Tile targetTile) {
        if(u == null)
            return;
        
        if(u == Managers.HERO)
            return;

        // The unit on the departure tile is skipped, so the object does not strike the enemy it
        // was resting on.
        if(u == oldTile?.unit)
            return;
        
        // Damage is the run's OrbDamage advanced stat, which PowerEffectChangeStat adds through
        // its default branch.
        u.TakeDamage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.OrbDamage),AttackUtils.DamageSource.Power, Managers.HERO);
        Instantiate(Managers.U.orbHitPrefab, u.chest, Quaternion.identity, Managers.B.VFXHolder);
        TryStun(u, targetTile);
    }

    public void TryStun(Unit u, Tile targetTile) {
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.StunWithOrb) <= 0)
            return;
        
        // Stuns only happen on a return trip, when targetTile is null.
        if(targetTile != null)
            return;

        if (u.ai.TryStun())
            Instantiate(Managers.U.orbStunPrefab, u.chest, Quaternion.identity, Managers.B.VFXHolder);
    }

    public void LeaveAnchor() {
        Managers.U.AddTurnSequenceStandby("orb");
        StopHovering();
        StopRotating();
    }

    public void AnchorToHero(bool withHeal = false) {
        AnchorTo(Managers.HERO.tile);
        // Reparenting to the hero body's parent makes the anchored object follow the hero.
        transform.parent = Managers.HERO.body.parent.transform;
        if (withHeal) {
            Managers.HERO.Heal(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.HealthOnPickUpOrb));
        }
    }

    public void AnchorTo(Tile t) {
        Managers.U.RemoveTurnSequenceStandby("orb");
        // A tile holding a unit gets the orbiting spin; an empty tile gets the hover bob.
        if (t.unit == null)
            AnchorToEmptyTile();
        else
            AnchorToUnit();
    }

    public void AnchorToEmptyTile() {
        StopRotating();
        StartHovering();
    }

    public void AnchorToUnit() {
        StopHovering();
        StartRotating();
    }

    public void StartHovering() {
        SetAltitude(0.5f);
        // Loops until StopHovering kills it and tweens the transform back.
        visualsHolder.MoveLocalYBy(0.2f, 3f, Style.SineInOut).ThenRestart(-1);
    }

    /// <summary>
    /// Sets altitude back to 1 and eases visualsHolder to y 0, undoing the bob offset.
    /// </summary>
    void StopHovering() {
        SetAltitude(1f);
        visualsHolder.KillTweens();
        visualsHolder.MoveLocalYTo(0f, 0.5f, Style.QuintOut);
    }

    void StartRotating() {
        SetSideOffset(0.5f);
        // Spins 360 degrees every 2 s at constant speed, restarted without end until StopRotating
        // kills it.
        visualsRotator.RotateLocalYBy(360f, 2f, Style.Linear).ThenRestart(-1);
    }

    void StopRotating() {
        SetSideOffset(0f);
        visualsRotator.KillTweens();
        visualsRotator.RotateLocalYTo(0f, 2f, Style.QuintOut);
    }

    public void SetAltitude(float f) {
        visualsOffset.MoveLocalYTo(f, 0.5f, Style.QuintOut);
    }

    public void SetSideOffset(float f) {
        visualsOffset.MoveLocalXTo(f, 0.5f, Style.QuintOut);

    }

    
}
