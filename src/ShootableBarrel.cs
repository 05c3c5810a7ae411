/*
 * Makes a destructible barrel whose death is a delayed explosion over an area shaped by aoeShape
 * and aoeRadius. DeathImpact holds the turn sequence with a standby, then spawns the VFX and
 * schedules one delayed impact per tile. impactSent counts the pending impacts, and the last one
 * triggers the final step. That step waits until no touched unit is in the HURT state, then
 * releases the standby and runs the base death logic. Explosion barrels damage through a
 * protection-aware hit; ice barrels only try to stun.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Attack;
using FMODUnity;
using Renrovio.CoolUtils;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Entity which explode when shot and has a VFX animation.
/// </summary>
public class ShootableBarrel : DestructibleObject
{
    public GameObject vfxExplosionPrefab;

    public BarrelType type;
    public int damage;
    public AIBehavior.AOEShape aoeShape;
    public int aoeRadius;
    public bool canDamageCovers;
    public string damageType;

    private int impactSent;
    private Unit damageDealer;

    /// <summary>
    /// Blocks repeated DeathImpact calls during the delay before the base death logic runs.
    /// </summary>
    private bool triggeredDeath = false;

    public override void Start()
    {
        Init();
    }

    public void Init()
    {
        if (initialized)
            return;

        base.Initialize();
        currentHealth = maxHealth;
        SetVisible(tile != null && !tile.isInFog, true);
        
        DelayUtils.Wait(this, 1, delegate
        {
            spawnProtectionDurationEnded = true;
        });
    }

    public override void DeathImpact(Unit _damageDealer, float delay = 0)
    {
        if (triggeredDeathEffects || triggeredDeath)
            return;

        if (this == null || gameObject == null)
            return;

        triggeredDeath = true;

        damageDealer = _damageDealer;

        Managers.U.AddTurnSequenceStandby("BarrelExplosion");

        DelayUtils.Wait(this, 0.4f, StartDestructionTrigger);
    }

    private void StartDestructionTrigger()
    {
        Instantiate(vfxExplosionPrefab, tile.highPos, Quaternion.identity, Managers.B.VFXHolder);

        // Set before any impact is scheduled. Example: an area of 5 tiles sets 5, and the fifth
        // impact to land runs OnAllVFXImpact.
        impactSent += GetExplosionAOE().Count; //1 impact per tile in AOE

        // All tiles share the same 0.2 s delay, so the impacts land together.
        GetExplosionAOE().ForEach(t => 
            DelayUtils.Wait(this, 0.2f, () => OnVFXImpact(t)));
    }

    public List<Tile> GetExplosionAOE()
    {
        return aoeShape switch
        {
            AIBehavior.AOEShape.Diamond => GeometryUtils.Diamond(tile, aoeRadius),
            AIBehavior.AOEShape.Circle => GeometryUtils.Circle(tile, aoeRadius),
            AIBehavior.AOEShape.Square => GeometryUtils.Square(tile, aoeRadius),
            AIBehavior.AOEShape.Cross => GeometryUtils.Cross(tile, aoeRadius),
            AIBehavior.AOEShape.X => GeometryUtils.XShape(tile, aoeRadius),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// Non-explosion barrels deal 0, and allied units take 1 whatever the damage value; all others
    /// take the full damage.
    /// </summary>
    public int GetDamageOnTarget(IDamageableEntity target)
    {
        if (type != BarrelType.Explosion)
            return 0;

        if (target is Unit { isAlly: true })
            return 1;

        return damage;
    }

    private void OnVFXImpact(Tile target)
    {
        impactSent--;//one impact is VFX is done

        if (target.damageableEntity != null)
            ElementTouch(target.damageableEntity);

        // Dissipates every darkness area on the tile, iterating over a copy of the list.
        if (target.darknessArea.IsEmpty() == false)
            target.darknessArea.Clone().ForEach(d => d.Dissipate());

        if (canDamageCovers && target.cover != null)
        {
            target.cover.TakeHit();
        }

        if (impactSent <= 0)
        {
            OnAllVFXImpact();
        }
    }

    //ALL THE VFX played
    private void OnAllVFXImpact()
    {
        Managers.CAM.InstanceShakeBig();

        // Collects the units standing in the area now, skipping empty tiles.
        List<Unit> touchedUnits = GetExplosionAOE()
            .Select(t => t.unit)
            .NotNull()
            .ToList();

        // The standby is released and the base death runs only once none of those units is still
        // in the HURT state.
        DelayUtils.When(
            this,
            () => touchedUnits.None(u => u.animState == Unit.AnimState.HURT),
            () =>
            {
                Managers.U.RemoveTurnSequenceStandby("BarrelExplosion");
                base.DeathImpact(damageDealer);
            },
            0.1f
        );
    }

    public void ElementTouch(IDamageableEntity target)
    {
        switch (type)
        {
            case BarrelType.Explosion:
                // The damage has no attacker and is sourced as a hazard, typed by damageType.
                Attack.EntityHit.Damage damageInstance =
                    new Attack.EntityHit.Damage(amount: GetDamageOnTarget(target), AttackUtils.DamageSource.Hazard, damageType);
                EntityHit hit = new EntityHit(
                    attacker: null,
                    target: target,
                    result: HitResult.Successful,
                    isCrit: false,
                    damages: damageInstance.ToSingletonList()
                );

                (hit.target as Unit)?.OnTakeDamageTry.Invoke();
                // Undamageable targets and targets not physically on the tile stop here, after the
                // damage-try event has already fired.
                if (hit.target.GetUndamageable()) //do not apply damage reactions to undamageable things
                    return;

                if (hit.target.GetPhysicallyNotOnTile())
                    return;

                bool protectionWasIceShield = false;
                // A successful hit with positive damage on a protected target consumes the
                // protection and becomes Protected. Whether it was an ice shield is remembered to
                // choose the feedback.
                if (hit.target.GetProtected() && hit.totalDamage > 0 && hit.result == HitResult.Successful)
                {
                    protectionWasIceShield = (hit.target as Unit)?.isIceShielded ?? false;
                    
                    hit.target.SetProtection(false);
                    hit.result = HitResult.Protected;
                }

                switch (hit.result)
                {
                    case HitResult.Successful:
                        ElementSuccess(hit);
                        break;
                    case HitResult.Protected:
                        ElementOnProtected(hit, protectionWasIceShield);
                        break;
                }

                break;
            
            // Ice barrels deal no damage and only try to stun units that have AI.
            case BarrelType.Ice:

                (target as Unit)?.ai?.TryStun();

                break;
        }
    }

    public void ElementSuccess(EntityHit hit) => hit.target.TakeAttackDamage(hit);
    /// <summary>
    /// Shows a bouncy blocked text, blue with the ice shield icon or yellow with the protection
    /// icon.
    /// </summary>
    public void ElementOnProtected(EntityHit hit, bool protectionWasIceShield = false)
    {
        if (protectionWasIceShield)
        {
            TextFeedback.NewBouncy().Init(hit.target,
                Utils.iconIceShield + Managers.U.data.blockedFeedbackText.GetLocalizedString(),
                TextFeedback.Color.BLUE);
            
            return;
        }
        
        TextFeedback.NewBouncy().Init(hit.target,
            Utils.iconProtected + Managers.U.data.blockedFeedbackText.GetLocalizedString(),
            TextFeedback.Color.YELLOW);
    }

    public enum BarrelType
    {
        Explosion,
        Ice //Freeze all units in AOE
    }
}
