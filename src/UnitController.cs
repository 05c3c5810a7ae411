/*
 * Base class for components that react to a unit's events. Each hook is an empty virtual method,
 * so a subclass overrides only the ones it needs. Start wires every hook to the matching
 * UnityEvent on unit. Several events share one hook, so an override is called the same way for
 * first, second and alternative attacks.
 */
using UnityEngine;
using DG.Tweening;

public abstract class UnitController : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before Start runs, because Start subscribes to this unit's events through
    /// it.
    /// </summary>
    public Unit unit;

    public virtual void OnHoverEnter()
    {
    }

    public virtual void OnHoverExit()
    {
    }

    public virtual void OnSetVisible()
    {
    }

    public virtual void OnSetInvisible()
    {
    }

    public virtual void OnPlayNextTurn()
    {
    }

    public virtual void OnTurnStart()
    {
    }

    public virtual void OnTurnEnd()
    {
    }

    public virtual void OnStartMovement()
    {
    }

    public virtual void OnSetRunSpeed(float speed)
    {
    }

    public virtual void OnReachNewTile()
    {
    }

    public virtual void OnFinishMovement()
    {
    }

    /// <summary>
    /// Receives both OnAttackStart and OnAlternativeAttackStart, with the Attack passed along.
    /// </summary>
    public virtual void OnAttackStart(Attack a)
    {
    }

    /// <summary>
    /// Called for the first, second and alternative attack animation events alike.
    /// </summary>
    public virtual void OnAttackAnimEvent()
    {
    }

    public virtual void OnAttackTry(Attack.EntityHit h)
    {
    }

    /// <summary>
    /// Fed by OnAttackImpact, OnAttack2Impact and OnAlternativeAttackImpact, each handing over its
    /// EntityHit.
    /// </summary>
    public virtual void OnAttackImpact(Attack.EntityHit h)
    {
    }

    public virtual void OnAttackMiss(Attack.EntityHit h)
    {
    }

    public virtual void OnDodge(Attack.EntityHit h)
    {
    }

    public virtual void OnTakeDamageTry()
    {
    }
    public virtual void OnTakeDamageMiss(Unit attacker)
    {
        
    }

    /// <summary>
    /// Gets the int carried by the unit's OnTakeDamageImpact event unchanged.
    /// </summary>
    public virtual void OnTakeDamageImpact(int i)
    {
    }
    
    public virtual void OnTakeDamageFromSource(Unit source)
    {
    }

    public virtual void OnTakeNonLethalDamageImpact()
    {
        
    }

    public virtual void OnUpdateHealthBar()
    {
    }

    public virtual void OnDeathImpactWhileVisible()
    {
    }
    
    public virtual void OnDeathImpact()
    {
    }

    public virtual void OnFinishDeathAnim()
    {
    }

    /// <summary>
    /// Virtual so subclasses can extend it. An override that does not call base.Start leaves every
    /// hook unsubscribed. Listeners are added each time this runs, so a second call would deliver
    /// each event twice.
    /// </summary>
    public virtual void Start()
    {
        unit.OnHoverEnter.AddListener(OnHoverEnter);
        unit.OnHoverExit.AddListener(OnHoverExit);
        unit.OnSetVisible.AddListener(OnSetVisible);
        unit.OnSetInvisible.AddListener(OnSetInvisible);
        unit.OnPlayNextTurn.AddListener(OnPlayNextTurn);
        unit.OnTurnStart.AddListener(OnTurnStart);
        unit.OnTurnEnd.AddListener(OnTurnEnd);
        unit.OnStartMovement.AddListener(OnStartMovement);
        // OnSetRunSpeed passes its float speed straight through to the hook.
        unit.OnSetRunSpeed.AddListener(OnSetRunSpeed);
        unit.OnReachNewTile.AddListener(OnReachNewTile);
        unit.OnFinishMovement.AddListener(OnFinishMovement);
        unit.OnAttackStart.AddListener(OnAttackStart);
        unit.OnAlternativeAttackStart.AddListener(OnAttackStart);
        unit.OnAttackAnimEvent.AddListener(OnAttackAnimEvent);
        unit.OnAttack2AnimEvent.AddListener(OnAttackAnimEvent);
        unit.OnAlternativeAttackAnimEvent.AddListener(OnAttackAnimEvent);
        unit.OnAttackTry.AddListener(OnAttackTry);
        unit.OnAttackImpact.AddListener(OnAttackImpact);
        unit.OnAttack2Impact.AddListener(OnAttackImpact);
        unit.OnAlternativeAttackImpact.AddListener(OnAttackImpact);
        unit.OnAttackMiss.AddListener(OnAttackMiss);
        unit.OnDodge.AddListener(OnDodge);
        unit.OnTakeDamageMiss.AddListener(OnTakeDamageMiss);
        unit.OnTakeDamageTry.AddListener(OnTakeDamageTry);
        unit.OnTakeDamageImpact.AddListener(OnTakeDamageImpact);
        unit.OnTakeDamageFromSource.AddListener(OnTakeDamageFromSource);
        unit.OnTakeNonLethalDamageImpact.AddListener(OnTakeNonLethalDamageImpact);
        unit.OnUpdateHealthBar.AddListener(OnUpdateHealthBar);
        unit.OnDeathImpactWhileVisible.AddListener(OnDeathImpactWhileVisible);
        unit.OnDeathImpact.AddListener(OnDeathImpact);
        // Only AddListener is used here, so the hooks stay subscribed for as long as the unit
        // keeps raising its events.
        unit.OnFinishDeathAnim.AddListener(OnFinishDeathAnim);
    }
}
