/*
 * Groups the enemy units and spawners placed under this object's transform. On Start it gathers
 * enemy children that have AI, sets them idle according to spawnIdle, registers child spawners,
 * and adds itself to U.squads; OnDestroy removes it again. Removing a member when the list becomes
 * empty calls L.FinishWave for waves and then fires OnLastEnemyDeath. The spawn methods trigger
 * every spawner and then invoke U.OnSquadSpawned once.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Events;
using static Managers;

public class UnitSquad : MonoBehaviour
{
	public bool spawnIdle;
	public bool isWave;
	public UnityEvent2 OnLastEnemyDeath;
	
	public bool editState;
	public List<Unit> squadMembers;
	public List<SkeletonBones> bones;
	public List<EnemySpawner> spawners;

	public int bomberLimit=-1;

	void Start() => InitializeData();

	void OnDestroy() => U.squads.Remove( this);

	 public void InitializeData() {
		// Bones are reset to an empty list on every initialization.
		bones = new List<SkeletonBones>();
		 
		// Only enemy children with an ai are added, and each one is set idle with withSurprise
		// false.
		ListUtils.NotNull( transform.Children().Select( c => c.GetComponent<Unit>() ) )
				.Where( u => u.isEnemy && u.ai != null )
				.ForEach( u => { AddUnitToSquad( u ); u.ai.SetIdle( spawnIdle, withSurprise:false); } );

		// Children without an EnemySpawner give null, which AddSpawner ignores.
		transform.Children().Select( c => c.GetComponent<EnemySpawner>() ).ForEach( AddSpawner );
		U.squads.Add(this );

		if( isWave ) L.waveCount++;
	}

	public void AddUnitToSquad( Unit unit) {
		// Non-enemy units and units already in the list are ignored.
		if( !unit.isEnemy || squadMembers.Contains( unit ) ) return;
		unit.ai.squad = this;
		squadMembers.Add( unit );
	}

	public void RemoveUnitFromSquad( Unit unit) {
		if( unit.isEnemy && unit.ai.squad == this) unit.ai.squad = null;
		squadMembers.Remove( unit );
		// The emptiness check runs after every call, including calls for a unit that was not in
		// the list.
		if(squadMembers.Count==0) {
			if( isWave ) L.FinishWave();
			OnLastEnemyDeath.Invoke(); 
		}
	}

	public void AddSpawner( EnemySpawner spawner) {
		if( spawner == null ) return;
		// The list is created on first use.
		spawners ??= new();
		if( spawners.Contains( spawner ) ) return;
		spawner.squad = this;
		spawners.Add( spawner );
	}

	public void RemoveSpawner(EnemySpawner spawner) {
		if( spawner.squad == this ) spawner.squad = null;
		spawners.Remove( spawner );
	}
	
	public void SpawnAll() {
		// Null entries in the spawner list are skipped.
		spawners.NotNull().ForEach( ( s ) => s.SpawnEnemy() );
		U.OnSquadSpawned.Invoke();
	}
	public void SpawnAllNextTurn() {
		spawners.NotNull().ForEach( ( s ) => s.SpawnEnemyNextTurn() );
		U.OnSquadSpawned.Invoke();
	}
	

	public void ActivateAllSquad() => SetIdle(false);
	public void DeactivateAllSquad() => SetIdle(true);

	/// <summary>
	/// Null members and members without an ai are skipped; here the second argument is true,
	/// whereas initialization passes false.
	/// </summary>
	public void SetIdle( bool idle ) => squadMembers.NotNull().ForEach( u=>u.ai?.SetIdle( idle, true ) );
}
