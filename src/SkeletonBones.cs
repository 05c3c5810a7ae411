/*
 * Turns a pile of bones into a unit after a turn countdown. Initialize sets health, respawn
 * settings, squad and tile, and joins Managers.U.otherTurnEntities. Start calls it with defaults
 * that have no unit prefab. Each StartTurn ticks the countdown and at zero calls SpawnEnemy, which
 * creates the unit, passes on loot, squad and summoner links, and destroys the bones after 0.1 s.
 * DeathImpact instead removes the bones from those links and turn lists and may drop loot.
 */
using System.Collections.Generic;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Rendering;

public class SkeletonBones : DestructibleObject, ITurnBaseEntity
{
    public UnityEvent OnTurnStart;
    public int respawnDelay;
    public int currentRespawnDelay;
    public Unit unitPrefab;
    public RewardSpawner.Reward lootOnDeath;
    public string powerUpLootOnDeath;
    public float percentMaxHPOnRespawn;

    public UnitSquad squad;
    
    public Unit invokedByUnit;
    
    public override void Start()
    {
        // Defaults are a 3-turn delay, 3 HP, a respawn multiplier of 50, and no squad, prefab or
        // loot.
        Initialize(3, 3, 50, null, null, RewardSpawner.Reward.None, "");
    }

    public void Initialize(int respawnDelay, int bonesHP, float respawnHPMultiplier, UnitSquad squad, Unit unitPrefab, RewardSpawner.Reward lootOnDeath, string powerUpLootOnDeath)
    {
        if (initialized)
            return;
        
        base.Initialize();
        maxHealth = bonesHP;
        currentHealth = maxHealth;
        // Multiplies the spawned unit's base max health, then rounds: 0.5 on 10 HP gives 5.
        percentMaxHPOnRespawn = respawnHPMultiplier;
        this.respawnDelay = respawnDelay;
        this.squad = squad;
        if (squad != null)
        {
            squad.bones.Add(this);
        }
        
        this.unitPrefab = unitPrefab;
        this.lootOnDeath = lootOnDeath;
        this.powerUpLootOnDeath = powerUpLootOnDeath;
        
        // Looks the tile up from the rounded position only when none is set yet, then claims it as
        // the tile's entity.
        if (tile == null)
            tile = Managers.B.grid.Get(new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z)));

        if (tile != null)
            tile.entity = this;
        SetVisible(tile != null && !tile.isInFog, true);
        
        currentRespawnDelay = respawnDelay;

        DelayUtils.Wait(this, 1, delegate
        {
            spawnProtectionDurationEnded = true;
        });

        Managers.U.otherTurnEntities.Add(this);
    }

    public int GetOrderInPhase()
    {
        return 2;
    }

    public void StartTurn()
    {
        OnTurnStart.Invoke();
        
        visuals.RotateLocalYBy(15, 0.2f);
        
        SetVisible(tile != null && !tile.isInFog, true);
        
        CheckStartOfTurnHazard();
        
        // Example: with delay 3, successive turns count 2, then 1 (the _readyToCast tween plays),
        // then 0, when the unit spawns.
        currentRespawnDelay--;
        
        infoBox?.SetDelay();
        infoBox?.SetNextAction();

        if (currentRespawnDelay == 1) //One turn away from spawning
        {
            TweenMaterialParamTo("_readyToCast", 1, 0.2f, Style.BackOut);
        }

        if (currentRespawnDelay <= 0)
        {
            SpawnEnemy();
        }
        else
        {
            // Turns that do not spawn end after 0.1 s, timed on Managers.U.
            DelayUtils.Wait(Managers.U, 0.1f, () => FinishTurn());
        }
    }

    public void FinishTurn(bool force = false)
    {
        // Advances the turn only while these bones are the playing entity.
        if (Managers.U.playingEntity is SkeletonBones p && p == this) Managers.U.NextTurn();
    }

    public override void DeathImpact(Unit damageDealer, float delay = 0)
    {
        if (triggeredDeathEffects)
            return;

        // Unregisters from the summoner before the null check and the base death logic.
        if(invokedByUnit){
            invokedByUnit.invokedUnitsAsBones.Remove(this);
        }

        if (this == null || gameObject == null)
            return;

        base.DeathImpact(damageDealer, delay);

        Managers.U.otherTurnEntitiesWaitingForTurn.Remove(this);
        Managers.U.otherTurnEntities.Remove(this);
        
        squad?.bones.Remove(this);
        
        // Spawns the reward on the bones' tile only when one was set.
        if (lootOnDeath != RewardSpawner.Reward.None)
        {
            Managers.B.CreateReward(lootOnDeath, GetTile());
        }

        Managers.U.OnEnemyDeath.Invoke();
    }

    public void CheckStartOfTurnHazard()
    {
        Managers.B.hazards.ForEach(h =>
        {
            if (h != null
                && h.GetHazardAOE().Contains(tile)
                && h.triggerType == HazardTriggerType.TriggerOnStartTurnInside
                && h.isDangerous)
                h.OnStartTurnInside(this);
        });
    }
    
    public void SpawnEnemy()
    {
        if (!isActiveAndEnabled)
            return;

        // With no prefab, the bones end the turn, leave the turn and target lists, and are
        // destroyed at once.
        if (unitPrefab == null)
        {
            FinishTurn();
            
            Managers.U.otherTurnEntities.Remove(this);
            Managers.U.visibleTargetables.Remove(this);
            Managers.U.otherTurnEntitiesWaitingForTurn.Remove(this);
            
            Destroy(gameObject);
            
            return;
        }
        
        infoBox?.Disable();
        infoBox = null;

        SpawnBurstFX();

        //unstack tile.entity if it was this bones
        if (tile != null && tile.entity as DestructibleObject == this)
            tile.entity = null;

        Unit u = Instantiate(unitPrefab, transform.position, transform.rotation, transform.parent);
        
        // Moves the summoner's link from these bones to the new unit.
        if (invokedByUnit)
        {
            invokedByUnit.invokedUnitsAsBones.Remove(this);
            invokedByUnit.invokedUnits.Add(u);
        }
        
        u.unitPrefab = unitPrefab;
        
        // Applied one frame after instantiation, from the unit's base max health.
        DelayUtils.WaitOneFrame(this, () => u.SetHealth(Mathf.RoundToInt(u.data.baseStats.maxHealth * percentMaxHPOnRespawn), true));
        
        u.revived = true;
        u.ai.delayLeft = 2;
        u.ai.lootOnDeath = lootOnDeath;
        u.ai.powerUpLootOnDeath = powerUpLootOnDeath;

        Managers.U.AddUnit(u);
        Managers.U.OnEnemySpawned.Invoke();

        //squad handling
        squad?.bones.Remove(this);
        // Replaces the bones with the new unit in the squad.
        squad?.AddUnitToSquad(u);

        // Cleanup waits 0.1 s; the unit then faces the hero before the bones end their turn and
        // are destroyed.
        DelayUtils.Wait(Managers.U, 0.1f, delegate
        {
            u.LookTowards(Managers.HERO.tile);
            
            FinishTurn();
            Managers.U.otherTurnEntities.Remove(this);
            Managers.U.visibleTargetables.Remove(this);
            Managers.U.otherTurnEntitiesWaitingForTurn.Remove(this);

            Destroy(gameObject);
        });
    }

    public void SpawnBurstFX()
    {
        if (unitPrefab == null || !unitPrefab.data.SpawnFX || tile == null)
            return;

        Instantiate(unitPrefab.data.SpawnFX, tile.highPos, Quaternion.identity, Managers.B.VFXHolder);
    }
}
