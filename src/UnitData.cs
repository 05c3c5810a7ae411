/*
 * Designer-edited asset holding one unit's configuration: team, rank, AI behavior, stats, turn
 * delays, and death, bones, aura, visual and dialogue options. Odin attributes group fields into
 * foldouts and show some only when their controlling flag is set. Delay is resolved in two steps:
 * GetDelayForAction uses a per-action override only when the behavior locks its action decision
 * before the delay and an override for that action exists. Otherwise it falls back to
 * ComputeBaseDelay, which adds a bonus for each tag in the current run's unlocked tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using static Managers;

/// <summary>
/// The order of -100 places this entry early in the asset creation menu.
/// </summary>
[CreateAssetMenu (order = -100, menuName = "Day of the Shell/Data/Unit Data")]
public class UnitData : ScriptableObject
{
	public enum Team { Ally, Enemy }
	public Team team;
	public enum Type { Normal, Elite, Boss }
	public Type type;
	public AIBehavior behavior;
	public int orderInPhase;

	[Space]
	public int delay;
	/// <summary>
	/// Returns true only for enemy units whose behavior locks the action decision before the delay.
	/// </summary>
	private bool ShowSeparatedDelay() => team == Team.Enemy && behavior.lockActionDecisionBeforeDelay;
	[SerializeField]
	public SerializedDictionary<string, int> delayIncreaseWhenTag;
	[Space, FoldoutGroup("OverrideDelay", 2 )]
	public bool hasFixedTurnSequences;
	[FoldoutGroup("OverrideDelay", -1)]
	[ShowIf("hasFixedTurnSequences")]
	public List<ActionDelay> turnActionsSequences;
	[Serializable]
	public class ActionDelay {
		public UnitControllerAI.Action action;
		/// <summary>
		/// Shown only when the action is Attack, through the isAttack property below.
		/// </summary>
		[ShowIf("@isAttack")]
		public int attackID = 0;
		[ShowIf("@this.overriddenProjectile != null ")]
		public bool overrideDefaultParameters;
		[ShowIf("@this.overriddenProjectile != null && overrideDefaultParameters" )]
		public bool useProjectile;
		[ShowIf("@this.overriddenProjectile != null && overrideDefaultParameters")]
		public Projectile overriddenProjectile;
		[ShowIf("@this.overriddenProjectile != null && overrideDefaultParameters")] public bool useGunPosition2;
		public int delay;

		bool isAttack=>action == UnitControllerAI.Action.Attack;
	}
	public List<ActionDelay> overrideDelayForAction;
	public int GetDelayForAction(UnitControllerAI.Action action) {
		// A null behavior counts as not locking, and an action with no override entry falls back
		// to the base delay.
		if (!(behavior?.lockActionDecisionBeforeDelay ?? false) || overrideDelayForAction.Count(a => a.action == action) <= 0) return ComputeBaseDelay();
		// If several entries share the action, the first one in the list wins.
		return overrideDelayForAction.Find(a => a.action == action).delay;
	}
	
	public int ComputeBaseDelay() {
		var totalDelay = delay;
		// A null or empty map skips the tag lookup, so the plain delay is returned.
		if(delayIncreaseWhenTag == null || delayIncreaseWhenTag.IsEmpty()) return totalDelay;
		int tagsDelay;
		// Example: delay 2, map {a:1, b:3}, unlocked tags a and b gives 2+1+3 = 6. A tag listed
		// twice is added twice.
		Managers.S.currentRun.powerUnlockedTags.ForEach((t)=>{if(delayIncreaseWhenTag.TryGetValue(t, out tagsDelay)) totalDelay += tagsDelay;});
		return totalDelay;
	}

	public UnitStats baseStats;

	
	/// <summary>
	/// Besides death settings, this foldout also holds the on-hit bones, push and aura options.
	/// </summary>
	[FoldoutGroup("Death", 3)]
	public bool oneShotCovers;
	[FoldoutGroup("Death", -1)]
	public bool cannotBeTargetedByHazard = false;
	[FoldoutGroup("Death", -1)]
	public bool spawnBonesOnDeath = false;
	[FoldoutGroup("Death", -1)]
	[ShowIf( "spawnBonesOnDeath" )] public SkeletonBones bones;
	[FoldoutGroup("Death", -1)]
	[ShowIf ("spawnBonesOnDeath" )] public int bonesRespawnDelay;
	[FoldoutGroup("Death", -1)]
	[ShowIf ("spawnBonesOnDeath" )] public int bonesHP;
	[FoldoutGroup("Death", -1)]
	[ShowIf ("spawnBonesOnDeath" )] public float respawnHPMultiplier;
	[FoldoutGroup("Death", -1)]
	[ShowIf ("spawnBonesOnDeath" )] public bool respawnAsOtherUnit;
	[FoldoutGroup("Death", -1)]
	[ShowIf ("@spawnBonesOnDeath && respawnAsOtherUnit" )]
	[ListDrawerSettings (Expanded = true)] public List<Unit> boneOtherUnitPrefab;
	[FoldoutGroup("Death", -1)]
	[ShowIf ("spawnBonesOnDeath" )] public bool takeOnlyOneDamageWhenHurt;
	[FoldoutGroup("Death", -1)]
	public bool onDeathExplodes;
	[FoldoutGroup("Death", -1)]
	public bool spawnBonesOnHit = false;
	[FoldoutGroup("Death", -1)]
	[ShowIf( "spawnBonesOnHit" )]
	[ListDrawerSettings (Expanded = true)] public List<Unit> onHitBonesUnitsPrefab;
	[FoldoutGroup("Death", -1)]
	public bool unpushable = false;
	[FoldoutGroup("Death", -1)]
	public bool hasAuraStatBuff = false;
	/// <summary>
	/// The aura fields are shown only when hasAuraStatBuff is set.
	/// </summary>
	[ShowIf("hasAuraStatBuff" ), ListDrawerSettings( Expanded = true )]
	[FoldoutGroup("Death", -1)] public List<StatBonusData> auraStatBuff;
	[ShowIf("hasAuraStatBuff" )]
	[FoldoutGroup("Death", -1)] public int auraAreaRadius;
	[ShowIf("hasAuraStatBuff" )]
	[FoldoutGroup("Death", -1)] public bool auraBuffItsOwner;
	[ShowIf("hasAuraStatBuff" )]
	[FoldoutGroup("Death", -1)] public bool auraBuffSameArchetypes;
	[ShowIf("hasAuraStatBuff" )]
	[FoldoutGroup("Death", -1)] public bool buffCanStack;
	
	
	[FoldoutGroup("Visuals", 4)] public GameObject SpawnFX;
	[FoldoutGroup("Visuals", -1)] public GameObject SpawnRune;
	[FoldoutGroup("Visuals", -1)] public GameObject BuffFX;
	[FoldoutGroup("Visuals", -1)] public float visualsSpeed;
	[FoldoutGroup("Visuals", -1)] public Projectile projectilePrefab;
	[FoldoutGroup("Visuals", -1)] public bool canIdleBreak;
	[FoldoutGroup("Visuals", -1)] public bool cannotRotate;
	[FoldoutGroup("Visuals", -1)] public bool notRequiredToBeKilled;
	/// <summary>
	/// These three fields join the Visuals foldout without giving an order.
	/// </summary>
	[FoldoutGroup ("Visuals")] public bool hasIntroAnim;
	[FoldoutGroup ("Visuals")] public bool hasAnimBeforeMultipleAttacks;
	[FoldoutGroup ("Visuals")] public int healthBarWidth;

	[FoldoutGroup("Dialogues", 5)]
	[FormerlySerializedAs("dialogueOnDeath")] public DialogueData uniqueDialogueOnDeath;
	[FoldoutGroup("Dialogues", -1)]
	[ListDrawerSettings (Expanded = true)]
	public List<DialogueData> genericDialoguesOnDeath;
	[FoldoutGroup("Dialogues", -1)]
	public int genericDialogueOnDeathPercentChance = 0;
	
	/// <summary>
	/// These fields are hidden from the inspector but still serialized, with defaults of 1.
	/// </summary>
	[HideInInspector] public int respawnBonesNumber = 1;
	[HideInInspector] public int respawnBonesRange = 1;
	[HideInInspector] public int onHitBonesNumber = 1;
	[HideInInspector] public bool invisibleBeforeBossAnim;
}
