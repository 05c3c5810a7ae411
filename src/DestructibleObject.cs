/*
 * Represents a destructible tile occupant that takes damage from attacks and pushes, and removes
 * itself once its health reaches zero. Initialize runs once from Start: it places the object on a
 * tile, fills its health, registers it in the shared damageable and targetable lists, and later
 * ends the spawn protection window. Attack damage that arrives before that window ends is held
 * behind a turn-sequence standby and replayed afterwards. Damage flows from TakeAttackDamage to
 * TakeDamage to AddHealth to SetHealth, and reaching zero calls DeathImpact. PushBy moves the
 * object along free tiles and turns any blocked distance into collision damage through
 * DealPushDamage.
 */
using Renrovio;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class DestructibleObject : TileContent, IDamageableEntity, ITargetableEntity
{
    public UnityEvent2 OnTakeDamage;
    public UnityEvent2 OnDestroyed;
    public UnityEvent2<int> OnHealthChanged;
    public UnityEvent2<int> OnHealthChangedInstant;
    public bool editState;
    public Tile tile;
    public int currentHealth;
    public AIInfoBox infoBox;
    public bool isProtected;
    public bool unTargetable;
    public bool unDamageable;
    public bool physicallyNotOnTile;
    public Unit currentAttacker;
    /// <summary>
    /// Makes DeathImpact run its effects and cleanup only once, even if several damage calls reach
    /// zero health.
    /// </summary>
    public bool triggeredDeathEffects;
    public GameObject spawnedProtectionFX;
    /// <summary>
    /// True while a push tween is running, and paired with the "pushing object" standby; PushBy
    /// ignores new pushes while it is set.
    /// </summary>
    public bool beingPushed;
    public bool initialized;
    /// <summary>
    /// Stays false until the Wait started in Initialize completes; while it is false, attack damage
    /// is deferred and pushes are ignored.
    /// </summary>
    public bool spawnProtectionDurationEnded;
    public int previewedDamage;
    public int maxHealth;
    public bool takeOnlyOneDamageWhenHurt;

    public virtual void Start()
    {
        Initialize();
    }

    public virtual void Initialize()
    {
        // Start and any explicit caller can both reach here, so this guard stops a second Add to
        // otherDamageableEntities, which unlike visibleTargetables is not deduplicated.
        if (initialized)
        {
            return;
        }

        spawnProtectionDurationEnded = false;
        initialized = true;

        if (tile == null)
            SetTile(GeometryUtils.ClosestFreeTile(this.transform.position));

        currentHealth = maxHealth;

        Managers.U.otherDamageableEntities.Add(this);

        Managers.U.visibleTargetables.AddUnique(this);

        this.Wait(1, () =>
        {
            spawnProtectionDurationEnded = true;
        });
    }

    public bool GetVisible()
    {
        return isVisible;
    }

    public int GetCurrentHealth()
    {
        return currentHealth;
    }

    public int GetMaxHealth()
    {
        return maxHealth;
    }

    public int GetHealthbarWidth()
    {
        return 70;
    }

    public bool GetUndamageable()
    {
        return unDamageable;
    }

    public bool GetPhysicallyNotOnTile()
    {
        return physicallyNotOnTile;
    }

    public bool GetProtected()
    {
        return isProtected;
    }

    public void OnClicked()
    {
        Managers.HERO.player.StartAttackOnDestructibleObject(this);
    }

    public bool GetTakeOnlyOneDamageWhenHurt()
    {
        return takeOnlyOneDamageWhenHurt;
    }

    public void SetProtection(bool newProtection)
    {
        // Returning early on an unchanged value stops a second looping protection effect or a
        // spurious broken burst from spawning.
        if (newProtection == isProtected)
            return;

        this.isProtected = newProtection;

        if (isProtected)
        {
            // The looping effect is parented to this object and kept in a field so it can be
            // destroyed when protection ends, while the burst effects go to the shared VFX holder.
            spawnedProtectionFX = GameObject.Instantiate(Managers.U.data.protectedFX, this.tile.highPos, Quaternion.identity, this.transform);
            GameObject.Instantiate(Managers.U.data.protectedBurstFX, this.tile.highPos, Quaternion.identity, Managers.B.VFXHolder);
        }
        else
        {
            GameObject.Instantiate(Managers.U.data.protectedBrokenFX, this.tile.highPos, Quaternion.identity, Managers.B.VFXHolder);
            GameObject.Destroy(spawnedProtectionFX);
        }
    }

    public void TakeAttackDamage(Attack.EntityHit hit, Attack inAttack = null)
    {
        if (!spawnProtectionDurationEnded)
        {
            // The standby keeps the turn sequence waiting while When polls until the window ends,
            // health hits zero or the object is destroyed; the hit is replayed only if the object
            // is still alive, and the standby is released either way.
            Managers.U.AddTurnSequenceStandby("cachedDamage");
            this.When(() => { return spawnProtectionDurationEnded || currentHealth <= 0 || this == null; }, () =>
            {
                if (this != null && currentHealth > 0)
                {
                    TakeAttackDamage(hit, inAttack);
                }
                Managers.U.RemoveTurnSequenceStandby("cachedDamage");
            },
                0.01f, 20
            );
            return;
        }

        // this == null uses Unity's overloaded equality, which is true once the GameObject has
        // been destroyed.
        if (this == null || hit == null)
            return;

        if (GetCurrentHealth() <= 0)
        {
            return;
        }

        if (hit.isCrit && !(Managers.U?.powerData?.criticsFXHit == null))
        {
            Instantiate(Managers.U.powerData.criticsFXHit, this.transform.position, Quaternion.identity, Managers.B.VFXHolder);
        }

        // Damage types are deduplicated so each type spawns one impact effect; the effects are
        // spaced 0.1 apart and re-check this == null because the object may be destroyed in
        // between.
        List<string> takenDamageTypes = new();
        hit.damages.ForEach(d => takenDamageTypes.AddUnique(d.damageType));

        takenDamageTypes.ForEach(
            t =>
            {
                if (this == null)
                    return;

                DamageType damage = Managers.U.data.damageData.GetDamageType(t);

                if (damage?.impactVFX != null)
                {
                    GameObject.Instantiate(damage.impactVFX,
                        this.transform.position + this.RandomInsideSphere(0.2f)
                        , Quaternion.identity, Managers.B.VFXHolder);
                }
            }, Managers.U, 0.1f);

        if (takeOnlyOneDamageWhenHurt)
        {
            // Only the first damage entry is used, and Math.Min caps it at 1; a computed 5 becomes
            // 1, while a computed 0 stays 0.
            var d = hit.damages.FirstOrDefault();
            TakeDamage(Math.Min(d.ComputeDamage(hit.attacker), 1), d.source, hit.attacker);
            TextFeedback.NewBouncy().Init(tile, Math.Min(d.ComputeDamage(hit.attacker), 1).ToString(), Managers.U.data.damageData.GetDamageType(d.damageType).damageFeedbackColor);
        }
        else
        {
            // All damage is applied at once, but the numbers are shown 0.25 apart, so the delayed
            // callback must check that the object still exists.
            hit.damages.ForEach(d => TakeDamage(d.ComputeDamage(hit.attacker), d.source, hit.attacker));
            hit.damages.ForEach(d =>
            {
                if (this == null)
                    return;

                TextFeedback.NewBouncy().Init(tile, d.ComputeDamage(hit.attacker).ToString(), Managers.U.data.damageData.GetDamageType(d.damageType).damageFeedbackColor);

            }, this, 0.25f);
        }

        if (hit.isCrit)
            TextFeedback.NewBouncy().InitRandomOffset(tile, "!", TextFeedback.Color.YELLOW);
    }

    public void TakeDamage(int amount, AttackUtils.DamageSource source, Unit damageDealer, TextFeedback.Color color = TextFeedback.Color.NONE)
    {
        // A negative delta is passed here; SetHealth clamps the result at 0, so overkill never
        // drives health below zero.
        AddHealth(-amount);

        OnTakeDamage.Invoke();
        // A survivor releases its attacker's pending hit now; on death, DeathImpact releases it in
        // its delayed cleanup.
        if (currentHealth > 0)
        {
            FinishEnemyAttack();
        }
        else
        {
            DeathImpact(damageDealer);
        }

        // The default color NONE shows no number here, because TakeAttackDamage shows its own
        // numbers and push damage passes WHITE.
        if (isVisible && color != TextFeedback.Color.NONE)
            TextFeedback.NewBouncy().Init(tile, amount, color);

        if (isVisible)
        {
            TryGetInfoBox();
        }
    }

    public void FinishEnemyAttack()
    {
        if (currentAttacker == null || currentAttacker.attack == null)
            return;

        // Only hits aimed at this object are completed, so the attacker's other targets stay
        // pending.
        currentAttacker.attack.CompleteHit(h => (h.target as DestructibleObject) == this);
        currentAttacker = null;
    }

    public virtual void DeathImpact(Unit damageDealer, float delay = 0f)
    {
        if (triggeredDeathEffects)
            return;

        OnDestroyed.Invoke();

        triggeredDeathEffects = true;
        // The tile is cleared only if it still points at this object, so a new occupant is not
        // evicted.
        if (tile != null && tile.entity as DestructibleObject == this)
            tile.entity = null;

        if (colider)
            colider.SetActive(false);

        infoBox?.Disable();
        infoBox = null;

        // Unregistering and destroying wait for the delay; a push that is still running has its
        // standby released here, because the tween callback that would release it will never run.
        this.Wait(delay, () =>
        {
            if (beingPushed)
            {
                Managers.U.RemoveTurnSequenceStandby("pushing object");
                beingPushed = false;
            }

            Managers.U.otherDamageableEntities.Remove(this);
            if (Managers.U.visibleTargetables.Contains(this))
                Managers.U.visibleTargetables.Remove(this);
            Managers.UI.SetDefaultCursor();
            FinishEnemyAttack();
            Destroy(gameObject);

        });
    }

    public void Heal(int amount)
    {
        if (amount <= 0)
        {
            return;
        }

        this.AddHealth(amount);
        GameObject.Instantiate(Managers.U.data.healFXPrefab, this.transform.position, Quaternion.identity, feedbackHolder);
        TextFeedback.NewBouncy().Init(this, $"+{amount}{Utils.iconHeart}", TextFeedback.Color.GREEN);
    }

    public void AddHealth(int amount, bool instant = false)
    {
        SetHealth(this.currentHealth + amount, instant);
    }

    public void SetHealth(int amount, bool instant = false)
    {
        // For example, with currentHealth 3 and maxHealth 5, AddHealth(-7) calls SetHealth(-4),
        // which clamps to 0, and listeners receive a change of -3.
        amount = amount.Clamp(0, maxHealth);
        if (instant)
        {
            // The signed change is computed before currentHealth is overwritten, so listeners get
            // the delta rather than the new value.
            OnHealthChangedInstant.Invoke(amount - currentHealth);
        }
        else
        {
            OnHealthChanged.Invoke(amount - currentHealth);
        }

        this.currentHealth = amount;
    }

    public void DealPushDamage(int tileCount, Vector2Int movementVector)
    {
        // The per-tile collision damage is read once from the current run; For repeats the step
        // tileCount times, 0.2 apart, and each step first spends protection instead of dealing
        // damage. For example, two tiles against a protected object remove protection, then deal
        // one hit.
        var pushDamage = Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.CollisionDamage);
        this.For(tileCount, () =>
        {
            if (GetProtected())
            {
                SetProtection(false);
                var hit = new Attack.EntityHit(Managers.HERO, this, Attack.HitResult.Protected);
                Managers.HERO.HitOnProtected(hit);
            }
            else
            {
                TakeDamage(pushDamage, AttackUtils.DamageSource.Push, Managers.HERO, TextFeedback.Color.WHITE);
            }
        },
        0.2f);

        // The impact effect sits half a unit toward the push direction, and the camera shakes the
        // opposite way, harder when more than one tile was blocked.
        var fxDir = tile.highPos + new Vector3(movementVector.x, movementVector.y, 0).normalized * 0.5f;
        GameObject.Instantiate(Managers.U.data.collisionDamageFX, fxDir, Quaternion.identity, Managers.B.VFXHolder);
        var cameraDir = new Vector3(-movementVector.x, 0, -movementVector.y);
        if (tileCount > 1)
            Managers.CAM.InstanceShakeBigDirectional(cameraDir);
        else
            Managers.CAM.InstanceShakeMediumDirectional(cameraDir);
    }

    public void PushBy(Vector2Int movementVector, bool damageIfCantMove)
    {
        if (!spawnProtectionDurationEnded)
            return;

        if (GetCurrentHealth() <= 0)
        {
            return;
        }

        if (beingPushed)
            return;

        // If no tile is set, one is taken from the rounded world x and z, and the tile's occupant
        // is reasserted before moving.
        if (tile is null)
            tile = Managers.B.grid.Get(new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z)));
        tile.entity = this;

        if (movementVector == Vector2Int.zero)
            return;

        Vector2Int normalizedMovement = TileUtils.GetNormalizedIntVectorDirection(movementVector);
        // The push is treated as axis-aligned, so its length is the absolute value of the nonzero
        // component; for example, (0,-3) gives 3.
        int movementCount = (movementVector.x == 0) ? movementVector.y.Abs() : movementVector.x.Abs();

        Tile computedDestination = null;
        Tile failedToPushSourceDestination = null;
        int failedToPushCount = 0;

        // The walk stops at the first blocked tile, and failedToPushCount counts the remaining
        // steps, including the blocked one. With movementCount 3 and tile 2 blocked, the
        // destination is tile 1 and the count is 2.
        for (int i = 1; i <= movementCount; i++)
        {
            Tile tempTile = Managers.B.grid.Get((Vector2Int)tile + (i * normalizedMovement));
            if (!tempTile.IsFree() || tempTile == null)
            {
                failedToPushSourceDestination = tempTile;
                failedToPushCount = movementCount + 1 - i;
                break;
            }
            else
            {
                computedDestination = tempTile;
            }
        }

        // If the first tile is already blocked, the object stays in place, and it and whatever
        // blocked it take collision damage right away.
        if ((computedDestination == null || !computedDestination.IsFree()) && damageIfCantMove && failedToPushCount > 0)
        {
            DealPushDamage(failedToPushCount, movementVector);
            if (failedToPushSourceDestination != null && failedToPushSourceDestination.entity != null)
            {
                failedToPushSourceDestination.damageableEntity.DealPushDamage(failedToPushCount, movementVector);
            }
            if (failedToPushSourceDestination != null && failedToPushSourceDestination.cover != null)
            {
                failedToPushSourceDestination.cover.TakeHit(1, Managers.HERO);
            }
            return;
        }

        if (computedDestination == null)
            return;

        // Occupancy moves to the destination before the tween starts, so other logic already sees
        // that tile as taken.
        beingPushed = true;
        computedDestination.entity = this;
        if (tile != null && tile.entity as DestructibleObject == this)
            tile.entity = null;
        tile = computedDestination;

        Managers.U.AddTurnSequenceStandby("pushing object");

        var distanceVector = transform.position.VectorTo(computedDestination.coverPos);
        var overallDistance = distanceVector.magnitude;

        // On arrival, the tween releases the standby, snaps the object onto the destination, and
        // applies any remaining collision damage to it and to whatever is on the next tile.
        this.transform.MoveBy(distanceVector, overallDistance, Renrovio.CoolerTween.Style.Linear).Then(() =>
        {
            if (beingPushed)
                Managers.U.RemoveTurnSequenceStandby("pushing object");
            beingPushed = false;
            SetTile(computedDestination);

            if (damageIfCantMove && failedToPushCount > 0)
            {
                // The tile one step past the destination is the blocker found during the walk.
                Tile startNextTile = Managers.B.grid.Get((Vector2Int)computedDestination + (normalizedMovement));

                DealPushDamage(failedToPushCount, movementVector);
                if (startNextTile?.cover != null)
                {
                    startNextTile.cover.TakeHit(1, Managers.HERO);
                }
                if (startNextTile?.damageableEntity != null)
                {
                    startNextTile.damageableEntity.DealPushDamage(failedToPushCount, movementVector);
                }
            }
        });
    }

    public Tile GetTile()
    {
        return this.tile;
    }

    public void SetTile(Tile newTile)
    {
        if (newTile == null)
            return;

        if (GetCurrentHealth() < 0)
            return;

        if (tile != null && tile.entity as DestructibleObject == this)
            tile.entity = null;
        newTile.entity = this;
        // The object is snapped to the tile's coverPos, matching the target used by the push
        // tween.
        transform.position = newTile.coverPos;
        this.tile = newTile;
    }

    public void HoverEnterTarget()
    {
        EnemyUtils.GetInfoBox(this)?.SetIsHovered(true);

        // An untargetable object still marks its info box as hovered, but shows no tile selector
        // or aim feedback.
        if (unTargetable)
        {
            Managers.B.HideTileSelector();
            return;
        }
        else
        {
            Managers.B.ShowTileSelector(tile);
            Managers.HERO.player.StartAimFeedbacks(this);
        }
    }

    public void HoverExitTarget()
    {
        infoBox?.SetIsHovered(false);
        Managers.UI.precisionCursor.SetActive(false);
        Managers.B.HideTileSelector();
        Managers.HERO.player.StopAimFeedbacks(this);
    }

    public bool GetHoverable()
    {
        return !unTargetable && GetVisible();
    }

    public bool GetTargetable()
    {
        return !unTargetable;
    }

    public AIInfoBox TryGetInfoBox()
    {
        return EnemyUtils.GetInfoBox(this);
    }

    public void SetPreviewedDamage(int amount)
    {
        previewedDamage = amount;
    }

    public int GetPreviewedDamage()
    {
        return previewedDamage;
    }

    public void OnUpdateHealthBar()
    {
        var hasLostHP = maxHealth > currentHealth;

        // Casting infoBox to bool uses Unity's existence check; the bar is updated when a box
        // exists or health is below maximum.
        if ((bool)infoBox || hasLostHP)
        {
            TryGetInfoBox()?.SetHasLostHP(hasLostHP);
        }
    }
}
