/*
 * Queued trigger entries that hand control back through CallbackEndQueuedTrigger. The base entry
 * only signals its end. QueuedTriggerPower applies a cached conditional power to a living
 * damageable target, or else to a tile, and signals its end at once when there is no power or no
 * target.
 */
using UnityEngine;

public class QueuedTrigger
{
    public virtual void Trigger()
    {
        Managers.U.CallbackEndQueuedTrigger();
    }
}

public class QueuedTriggerPower : QueuedTrigger
{
    public ConditionalTriggerPower cachedTrigger;
    public Tile tileTarget;
    public IDamageableEntity damageableTarget;

    public override void Trigger()
    {
        if (cachedTrigger == null)
        {
            Managers.U.CallbackEndQueuedTrigger();
            return;
        }
        if (damageableTarget != null)
        {
            // A living target takes the power directly; a dead one falls back to its tile.
            if (damageableTarget.GetCurrentHealth() > 0) PowerUtilsPlayer.ComputeTriggerPowerOnDamageable(cachedTrigger, damageableTarget);
            else
            {
                // A MoveEntity power is not applied when the dead target's tile now holds
                // SkeletonBones; the entry ends instead.
                if (tileTarget != null && tileTarget.entity is SkeletonBones && cachedTrigger.trigger == ConditionalTriggerPower.TriggerResult.MoveEntity)
                {
                    Managers.U.CallbackEndQueuedTrigger();
                    return;
                }
                PowerUtilsPlayer.ComputeTriggerPowerOnTile(cachedTrigger, tileTarget);
            }
        }
        else if (tileTarget != null)
        {
            PowerUtilsPlayer.ComputeTriggerPowerOnTile(cachedTrigger, tileTarget);
        }
        else
        {
            Managers.U.CallbackEndQueuedTrigger();
        }
    }

    /// <summary>
    /// This form leaves damageableTarget unset, so Trigger takes the tile branch.
    /// </summary>
    public void InitializeQueuedTrigger(ConditionalTriggerPower trigger, Tile target)
    {
        cachedTrigger = trigger;
        tileTarget = target;
    }
    
    public void InitializeQueuedTrigger(ConditionalTriggerPower trigger, IDamageableEntity damageableEntity)
    {
        cachedTrigger = trigger;
        damageableTarget = damageableEntity;
        // The tile is captured when queued, so a target that dies before Trigger still leaves a
        // tile to act on.
        tileTarget = damageableTarget?.GetTile();
    }
}
