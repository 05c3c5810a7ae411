/*
 * Runs a turn-taking entity that lives a fixed number of its own turns. When it dies it breaks any
 * Cover, kills any damageable or Hazard on the same object, and leaves the turn lists. It
 * registers itself in Start, and completing the level also kills it.
 */
using UnityEngine;
using Renrovio.CoolUtils;

public class TemporaryEntity : MonoBehaviour, ITurnBaseEntity
{
	public int remainingTurns;
	public int lifeExpectancy = 3;
	public int orderInPhase = 999;
	
	private void Start()
	{
		remainingTurns = lifeExpectancy;
		Managers.U.otherTurnEntities.Add(this);
		Managers.U.OnLevelCompleted.AddListener(KillEntity);
	}
	
	public int GetOrderInPhase()
    {
        return orderInPhase;
    }

	public void KillEntity()
	{
		Managers.U.OnLevelCompleted.RemoveListener(KillEntity);
		GetComponent<Cover>()?.TakeHit(100);
		GetComponent<IDamageableEntity>()?.DeathImpact(null, 0);
		GetComponent<Hazard>()?.KillHazard();
		Managers.U?.otherTurnEntities?.Remove(this);
		Managers.U?.otherTurnEntitiesWaitingForTurn?.Remove(this);
		
		// Passing the turn is delayed by 0.1 seconds after the kill effects.
		this.Wait(0.1f, () => FinishTurn());
	}
	
	public void StartTurn()
	{
		// With lifeExpectancy 3, the first two turns just pass, and on the third, remainingTurns
		// hits 0 and the entity dies.
		remainingTurns -= 1;
		if(remainingTurns <= 0)
		{
			KillEntity();
			return;
		}
		FinishTurn();
	}
	
	public void CheckCloudRemainingTurns()
	{
		// Applies the kill effects one turn early, but keeps the level-completed listener and does
		// not pass the turn.
		if(remainingTurns == 1)
		{
			GetComponent<Cover>()?.TakeHit(100);
			GetComponent<IDamageableEntity>()?.DeathImpact(null, 0);
			GetComponent<Hazard>()?.KillHazard();
			Managers.U?.otherTurnEntities?.Remove(this);
			Managers.U?.otherTurnEntitiesWaitingForTurn?.Remove(this);
		}
	}

	public void FinishTurn(bool force = false)
	{
		// The turn advances only when this entity is the one playing, so a kill outside its own
		// turn does not skip another entity's turn.
		if(Managers.U.playingEntity is TemporaryEntity t && t == this)
		{
			Managers.U.NextTurn();
		}
	}
	
	private void OnDestroy()
	{
		Managers.U?.otherTurnEntities?.Remove(this);
		Managers.U?.otherTurnEntitiesWaitingForTurn?.Remove(this);
		Managers.U?.OnLevelCompleted?.RemoveListener(KillEntity);
		// Losing a cover-bearing entity changes the cover layout, so the manager is notified.
		if(GetComponent<Cover>() != null)
		{
			Managers.U.OnCoverChanged();
		}
	}
}
