/*
 * Tracks one level objective. The constructor reads the condition from QuestData, records a target
 * and subscribes Progress to the matching game event. Each Progress call raises the quest-progress
 * event and completes the quest once remainingProgress reaches zero or below. remainingProgress is
 * recomputed from live game state on every read instead of being counted up.
 */
using System;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class Quest
{
	public ProgressCondition progressCondition;
	public int targetProgress;
	
	public bool completed;
	
	/// <summary>
	/// For the kill conditions this is a live total (summed health or units left) that falls as the
	/// game changes; conditions that return a fixed 1 never reach zero through Progress.
	/// </summary>
	public int remainingProgress
	{
		get
		{
			switch (progressCondition)
			{
				case ProgressCondition.None:
					return 0;
				case ProgressCondition.KillBoss:
					return Managers.U.bosses.Sum(e => e.currentHealth);
				case ProgressCondition.Survive:
					return Managers.B.survivalDuration - Managers.U.currentPhase;
				case ProgressCondition.PickUpCard:
					return 1;
				case ProgressCondition.KillEnemies:
				case ProgressCondition.AfterRoomClear:
					// Counts enemies that must be killed plus SkeletonBones turn entities: 3
					// required enemies and 1 bones pile give 4.
					return Managers.U.enemies.Where(u => !u.data.notRequiredToBeKilled).ToList().Count + Managers.U.otherTurnEntities.Count(e => e is SkeletonBones);
				case ProgressCondition.KillElites:
					return Managers.U.elites.Sum(e => e.currentHealth);
				case ProgressCondition.EnterPortal:
					return 1;
				case ProgressCondition.CustomEvent:
					return 1;
				case ProgressCondition.Waves:
					return targetProgress - Managers.L.currentWave;
				default:
					return 1;
			}
		}
	}

	public Quest(QuestData data)
	{
		progressCondition = data.progressCondition;
		// Waves uses the level's wave count as target, and its remaining progress is target minus
		// current wave, e.g. 5 - 2 = 3.
		if (progressCondition == ProgressCondition.Waves) targetProgress = Managers.L.waveCount;
		else targetProgress = remainingProgress;
		// Survive gets one extra: with survivalDuration 5 at phase 0 the target is 6.
		if (progressCondition == ProgressCondition.Survive) targetProgress++;
		
		UnityEvent progressEvent = data.progressCondition switch
		{
			ProgressCondition.KillEnemies => Managers.U.OnEnemyDeath,
			ProgressCondition.AfterRoomClear => Managers.U.OnEnemyDeath,
			ProgressCondition.KillBoss => Managers.U.OnBossTakeDamage,
			ProgressCondition.Survive => Managers.U.OnPhaseStart,
			ProgressCondition.PickUpCard => Managers.U.OnPhaseStart,
			ProgressCondition.KillElites => Managers.U.OnEliteTakeDamage,
			ProgressCondition.Waves => Managers.L.OnWaveFinished,
			_ => null
		};
		// Conditions with no event here (None, EnterPortal, CustomEvent, TideActivated) need Progress
		// or Complete to be called from outside.
		progressEvent?.AddListener(Progress);
	}

	public void Progress()
	{
		// The listener stays subscribed after completion, so later events are ignored here.
		if (completed) return;
		
		Managers.L.OnQuestProgress.Invoke();
		if (remainingProgress <= 0) Complete();
	}

	public void Complete()
	{
		// Marked first, so a Progress call that arrives during completion returns early.
		completed = true;
		// The effect spawns at the hero's chest only when the hero still exists.
		if (!Managers.HERO.IsUnityNull()) UnityEngine.Object.Instantiate(Managers.L?.questCompletedFXPrefab, Managers.HERO.chest, Quaternion.identity, Managers.L?.transform);
		
		Managers.B?.CompleteQuest();
		Managers.L.OnQuestComplete.Invoke();
	}
	
	/// <summary>
	/// TideActivated has no case in remainingProgress and falls to the default of 1.
	/// </summary>
	public enum ProgressCondition
	{
		None,
		KillEnemies,
		KillBoss,
		Survive,
		PickUpCard,
		EnterPortal,
		KillElites,
		CustomEvent,
		Waves,
		AfterRoomClear,
		TideActivated
	}
}

/// <summary>
/// Inspector asset that sets a quest's condition and flags; Quest reads only progressCondition from
/// it.
/// </summary>
[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Quest Data", fileName = "New Quest Data")]
public class QuestData : ScriptableObject
{
	public Quest.ProgressCondition progressCondition;
	public bool previewTideSlope;
	public bool startTideEarly;
	public bool giveReward;
	
	public bool killEnemies;
	public bool startTide;
}
