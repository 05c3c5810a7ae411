/*
 * Records one attack: who attacks from which tile, the tiles aimed at, a single 0–99 roll, a crit
 * decision made once, and bonus flags, plus the EntityHit and CoverHit lists that other code fills
 * in. Resolving a hit moves it from entityHits to completedEntityHits, while a finished cover hit
 * is simply dropped, so noHits and noEnemyHits only see hits still pending. ComputeSuccessful also
 * reads only the pending list, so it gives a meaningful answer only while the main target's hit is
 * still there. EntityHit works out its real and previewed damage when constructed, and CoverHit
 * applies its damage to a tile's cover when Impact is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class Attack
{
    public Unit attacker;
    public Tile source;
    public List<Tile> destinations;
    public Tile projectileDestination;

    /// <summary>
    /// Rolled once in the constructor; UnityEngine.Random.Range with ints excludes the upper bound,
    /// so this is 0 to 99.
    /// </summary>
    public int rng;
    public bool exists;
    public bool isCrit;
    public int critChance;

    public IDamageableEntity intendedMainTarget;
    public bool hasAnyConditionalBonus;
    public bool flankingBonus;
    public bool interruptBonus;
    public bool turretBonus;
    public bool triggersMinorPower;
    public int bullsEyePrecisionBonus;
    public bool friendlyFire = false;

    public TargetType targetType = TargetType.UnitsWithCover;
    public LOSBehavior losBehavior = LOSBehavior.Target;
    public bool attackOnlySpawnsHazard;
    public enum LOSBehavior
    {
        Target,
        All,
        First,
        Last
    }
    
    public IDamageableEntity mainTarget;
    public bool noHits
    {
        get {
            // True when every pending entity hit has no target or a target already at zero health
            // or less, and no cover hits remain. For example, one pending hit on a target at 0
            // health with an empty coverHits list counts as no hits.
            return (ListUtils.IsEmpty(entityHits) || entityHits.All(e => e.target == null || e.target.GetCurrentHealth() <= 0)) && ListUtils.IsEmpty(coverHits);
        }
    }
    /// <summary>
    /// Only Unit targets on a team other than the attacker's count here, so hits on allies or on
    /// non-unit entities are ignored.
    /// </summary>
    public bool noEnemyHits => entityHits.None(h => h.target is Unit u && u.data.team != attacker.data.team);
    public int displayedPrecision;
    public List<DarknessArea> darknessTouched;

    public enum TargetType
    {
        UnitsWithCover,
        UnitsOnly,
        CoversOnly,
        Everything,
        TargetOrTheirCoverAndEverythingBefore
    }

    /// <summary>
    /// Single-tile form: wraps the target in a one-item list and, when no projectile destination is
    /// given, uses the target tile itself.
    /// </summary>
    public Attack(Unit attacker, Tile source, Tile target, Tile projectileDestination = null) : this(attacker, source, target.ToSingletonList(), projectileDestination ?? target) { }

    public Attack(Unit attacker, Tile source, List<Tile> destinations, Tile projectileDestination, IDamageableEntity intendedMainTarget = null)
    {
        this.attacker = attacker;
        this.source = source;
        this.destinations = destinations;
        this.projectileDestination = projectileDestination;
        darknessTouched = null;
        // True only when the attacker's current attack data uses DelayedAOE. A null
        // currentAttackData makes the comparison false.
        attackOnlySpawnsHazard = attacker.currentAttackData?.attackMode == AIBehavior.AttackMode.DelayedAOE;

        rng = UnityEngine.Random.Range(0, 100);

        exists = true;
        // Crit is decided once for the whole attack from the attacker's crit stat; critChance
        // keeps the rounded percentage alongside it.
        isCrit = RandomUtils.PercentChance(attacker.crit.value);
        critChance = attacker.crit.value.Round();
        // Without an explicit target, the entity standing on the projectile destination becomes
        // the intended target if it is damageable, otherwise null; projectileDestination is
        // dereferenced here, so it must not be null.
        this.intendedMainTarget = intendedMainTarget ?? projectileDestination.entity as IDamageableEntity;
    }

    public List<EntityHit> entityHits = new List<EntityHit>();
    public List<CoverHit> coverHits = new List<CoverHit>();

    public List<EntityHit> completedEntityHits = new();


    public CallbackTrigger afterAttackSuccessCallbackTrigger = new(() => { });
    
    #region Utils

    public void CompleteHit(EntityHit entityHit)
    {
        // With no pending hits nothing is recorded; otherwise the hit is appended to the completed
        // list and then removed from the pending one.
        if (entityHits == null || entityHits.IsEmpty()) return;
        completedEntityHits.Add(entityHit);
        entityHits.Remove(entityHit);
    }
    
    public void CompleteHit(Func<EntityHit, bool> predicate)
    {
        if (entityHits == null || entityHits.IsEmpty()) return;
        // Find takes the first pending hit that matches the predicate.
        completedEntityHits.Add(entityHits.Find(h => predicate(h)));
        entityHits.Remove(predicate);
    }
    
    public void CompleteHit(CoverHit coverHit)
    {
        // Cover hits have no completed list; finishing one just removes it.
        coverHits.Remove(coverHit);
    }

    public bool isSuccessful;
    public void ComputeSuccessful()
    {
        isSuccessful = entityHits.Any(h => h.target == intendedMainTarget && h.result == HitResult.Successful);
    }
    
    #endregion

    
    #region Details
    /// <summary>
    /// totalDamage is what a hit actually deals; totalPreviewedDamage is the figure meant for
    /// display before the hit lands.
    /// </summary>
    public abstract class Hit<T>
    {
        public Unit attacker;
        public T target;
        public HitResult result;
        public int totalDamage;
        public int totalPreviewedDamage;
    }
    public enum HitResult
    {
        Successful,
        Blocked,
        Missed,
        Dodged,
        Protected
    }

    [Serializable]
    public class EntityHit : Hit<IDamageableEntity>
    {
        #region ImportantInfo
        
        public List<Damage> damages;
        public bool isCrit;
        public bool triggeredAnyConditionalBonus;
        public bool willStunOnHit;
        [FormerlySerializedAs("willOneShotCovers")]
        public bool willOneShotCover;
        #endregion

        #region Creation

        public EntityHit(Unit attacker, IDamageableEntity target, HitResult result, bool isCrit = false)
        {
            this.attacker = attacker;
            this.target = target;
            this.result = result;
            this.isCrit = isCrit;
            // Status effects are read for this hit before any damage list is built.
            AttackUtils.GetStatusEffects(this);
            damages = AttackUtils.GetDamages(this, false, out _);
            
            totalDamage = damages.Sum(d => d.ComputeDamage(this.attacker));
            var conditional = AttackUtils.GetDamages(this, true, out var hasConditional);
            if (hasConditional) triggeredAnyConditionalBonus = true;
            // The preview uses the conditional damage list and ComputePreviewDamage, so it ignores
            // crit. It is forced to 0 when the target is protected, undamageable or not physically
            // on its tile.
            totalPreviewedDamage = target.GetProtected() || target.GetUndamageable() || target.GetPhysicallyNotOnTile() ? 0 : conditional.Sum(d => d.ComputePreviewDamage());

            // Targets that take only one damage when hurt preview at most 1, whatever the sum.
            if (target.GetTakeOnlyOneDamageWhenHurt()) totalPreviewedDamage = Math.Min(totalPreviewedDamage, 1);
        }
        
        public EntityHit(Unit attacker, IDamageableEntity target, HitResult result, bool isCrit, List<Damage> damages)
        {
            this.attacker = attacker;
            this.target = target;
            this.result = result;
            this.isCrit = isCrit;
            AttackUtils.GetStatusEffects(this);
            this.damages = damages;
            
            totalDamage = damages.Sum(d => d.ComputeDamage(this.attacker));
            // With a supplied damage list the preview is the raw sum of amounts, with no
            // multiplier applied.
            totalPreviewedDamage = damages.Sum(d => d.amount);
        }

        [Serializable]
        public class Damage
        {
            public int amount;
            public float mult;
            public bool isCrit;
            public AttackUtils.DamageSource source;
            public string damageType;
            public bool isResistant;

            public Damage(int amount, AttackUtils.DamageSource source, string damageType, bool isCrit = false)
            {
                // Negative amounts are raised to 0.
                this.amount = MathUtils.AtLeast(amount, 0);
                this.isCrit = isCrit;
                mult = 1;
                this.source = source;
                this.damageType = damageType;
            }

            private float GetAttackerCritMult(Unit attacker)
            {
                // With no attacker, 200 is used, which the formula below reads as a 200 percent
                // crit.
                if (attacker == null) return 200;
                return (float) attacker.critMult;
            }
            
            public int ComputeDamage(Unit attacker)
            {
                if (!isCrit)
                    return (amount * mult).RoundDown();
                // A crit replaces the base 1 in mult with the crit percentage. For example, amount
                // 4, mult 1.5 and critMult 200 give 4 × (0.5 + 2) = 10, against 4 × 1.5 = 6
                // without a crit; both results round down.
                return (amount * ((mult - 1) + ((float) GetAttackerCritMult(attacker) / 100))).RoundDown();
            }
            
            public int ComputePreviewDamage()
            {
                return (amount * mult).RoundDown();
            }

        }
        
        #endregion
    }

    [Serializable]
    public class CoverHit : Hit<Tile>
    {
        public CoverHit(Unit attacker, Tile target, EntityHit missedHit = null, int damage = 1)
        {
            this.attacker = attacker;
            this.target = target;
            result = HitResult.Successful;
            this.unitIntendedDamages = new();
            if(missedHit != null) this.unitIntendedDamages = missedHit.damages;
            // Cover hits always count as successful. An attacker flagged to one-shot covers deals
            // 999; otherwise the given damage is used, 1 by default. A missed entity hit passes on
            // its own damage list, not a copy.
            totalDamage = attacker.data.oneShotCovers ? 999 : damage;
        }

        public List<EntityHit.Damage> unitIntendedDamages;
        public void Impact()
        {
            // Does nothing when the tile or its cover is null.
            target?.cover?.TakeHit(totalDamage, attacker);
        }
    }
    #endregion
}
