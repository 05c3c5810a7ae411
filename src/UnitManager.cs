/*
 * Tracks the level's units and other turn-taking entities and runs the turn loop, one phase at a
 * time. StartPhase copies units, other entities and next-phase triggers into waiting lists.
 * NextTurn waits until no level standby, turn-sequence standby or queued power trigger is pending,
 * then starts the highest-priority waiting entity, or ends the phase once none is left. While
 * checks are enabled, Update times the current turn and force-finishes one that runs too long. At
 * level start it also hands out enemy loot from per-run mixed bags and applies resistances, and it
 * keeps enemy attack zones and aura buffs up to date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine;
using Random = UnityEngine.Random;

public class UnitManager : MonoBehaviour
{
    [SerializeField] public UnityEvent OnPhaseStart;
    [SerializeField] public UnityEvent OnSquadSpawned;
    [SerializeField] public UnityEvent OnEnemySpawned;
    [SerializeField] public UnityEvent OnEnemyDeath;
    [SerializeField] public UnityEvent OnEliteTakeDamage;
    [SerializeField] public UnityEvent OnEliteDeath;
    [SerializeField] public UnityEvent OnBossTakeDamage;
    [SerializeField] public UnityEvent OnBossDeath;
    [SerializeField] public UnityEvent OnLevelCompleted;

    public UnitManagerData data;

    public bool editState;
    public ITurnBaseEntity playingEntity; // current playing entity
    public Unit playingUnit => playingEntity as Unit;
    /// <summary>
    /// Only ResetCrashTimer sets this, so it holds the entity seen at the last timer reset rather
    /// than strictly the previous frame.
    /// </summary>
    public ITurnBaseEntity playingEntityLastFrame;
    public Unit playingUnitLastFrame => playingEntityLastFrame as Unit;
    public TurnTrigger playingTrigger => playingEntity as TurnTrigger;
    /// <summary>
    /// Seconds the current turn has lasted, whatever kind of entity plays it. TurnIsTooLong adds to
    /// it each checked frame, and ResetCrashTimer and NextQueuedTrigger set it back to zero.
    /// </summary>
    public float playingUnitDuration;
    public int currentPhase;
    public int currentPhaseLastFrame;
    public List<Unit> units;
    public List<Unit> enemies = new List<Unit>();
    public List<Unit> visibleEnemies = new List<Unit>();
    public List<ITargetableEntity> visibleTargetables = new List<ITargetableEntity>();
    public List<Unit> elites = new List<Unit>();
    public List<Unit> bosses = new List<Unit>();
    public List<Unit> unitsWaitingForTurn;
    public List<TurnTrigger> triggersWaitingForTurn;
    public List<TurnTrigger> triggersNextTurn; // queue next turn triggers until end of phase
    public List<ITurnBaseEntity> otherTurnEntities; // other entities
    public List<ITurnBaseEntity> otherTurnEntitiesWaitingForTurn;
    public List<IDamageableEntity> otherDamageableEntities; // all other damageable entity not taking turns
    public List<Unit> enemiesActive; // current active enemies
    /// <summary>
    /// Names of pending sequences that block NextTurn while any remain. Duplicate names are
    /// allowed, and each Add needs its own Remove.
    /// </summary>
    public List<string> turnSequenceStandby;
    public List<UnitSquad> squads;
    public List<EnemySpawner> spawners;
    public bool waitingForBossIntro;
    public bool startedBossIntro;

    public List<Tile> enemyFlankedAttackZone = new List<Tile>();
    public List<Tile> enemyCoveredAttackZone = new List<Tile>();
    public List<Tile> enemyLowCoveredAttackZone = new List<Tile>();
    public List<Tile> enemyAttackZone = new List<Tile>();

    public bool tilesAreSinking;
    public Unit hero;
    public GameObject applyMarkPrefab;
    public GameObject markedPrefab;
    public GameObject hitMarkPrefab;
    public GameObject stunPrefab;
    public GameObject stunnedPrefab;
    public GameObject bossBonusDamagePrefab;
    public GameObject healOnHitPrefab;
    public LineRenderer healOnHitLinePrefab;
    public GameObject hitAdjacentPrefab;
    public GameObject enableLowHealthDamagePrefab;
    public GameObject ongoingLowHealthDamagePrefab;
    public GameObject traversingAttackPrefab;
    public GameObject applyBleedPrefab;
    public GameObject ongoingBleedPrefab;
    public GameObject aimFromCoverPrefab;
    public GameObject flankingHitPrefab;
    public GameObject flankingPrecisionPrefab;
    public Orb orbPrefab;
    public GameObject orbHitPrefab;
    public GameObject orbStunPrefab;
    public GameObject chainPlayAgainPrefab;
    public GameObject chainBonusDamagePrefab;
    public PowerData powerData;

    public void CacheAttackZones()
    {
        // Flanked tiles take precedence: the covered and low-covered lists exclude them, so a tile
        // flanked by one enemy and covered by another counts only as flanked. The full attack zone
        // is only deduplicated. StartPhase calls this, so the lists reflect the zones at phase
        // start.
        enemyFlankedAttackZone = enemies.SelectMany(e => e.ai.flankedAttackZone).Distinct().ToList();
        enemyCoveredAttackZone = enemies.SelectMany(e => e.ai.coveredAttackZone).Distinct().Except(enemyFlankedAttackZone).ToList();
        enemyLowCoveredAttackZone = enemies.SelectMany(e => e.ai.lowCoveredAttackZone).Distinct().Except(enemyFlankedAttackZone).ToList();
        enemyAttackZone = enemies.SelectMany(e => e.ai.attackZone).Distinct().ToList();
    }

    #region Singleton
    private static UnitManager _instance;

    public static UnitManager instance
    {
        get
        {
            // Returns the cached instance, or searches the scene once and caches what it finds.
            return _instance != null ? _instance : (_instance = FindObjectOfType<UnitManager>() ?? _instance);
        }
    }
    #endregion

    public void Awake()
    {
        // The first instance to wake claims the singleton, and any later one destroys its own
        // GameObject.
        if (_instance == null)
        {
            _instance = this;
        }
        if (_instance != this)
        {
            Destroy(gameObject);
        }

        // These lists must exist before the first NextTurn, which reads queuedTriggers.
        otherTurnEntities = new List<ITurnBaseEntity>();
        otherDamageableEntities = new List<IDamageableEntity>();
        triggersWaitingForTurn = new List<TurnTrigger>();
        otherTurnEntitiesWaitingForTurn  = new List<ITurnBaseEntity>();
        triggersNextTurn = new List<TurnTrigger>();
        queuedTriggers = new List<QueuedTrigger>();

        OnBossDeath.AddListener(OnAnyBossDeath);
    }

    public void Start()
    {
        // Delays the first phase by three frames. InitLoot and InitResistances read the enemies
        // list at that point, so a unit registered later gets no loot or resistance from them.
        this.WaitForFrames(3,LateStart);
    }

    public void LateStart()
    {
        currentPhase = 1;
        // StartPhase only schedules NextTurn for the next frame, so loot and resistances are set
        // before any turn plays.
        StartPhase();
        InitLoot();
        InitResistances();
    }

    public void Update()
    {
        CheckIfTurnsCrashed();
    }

    public void AddUnit(Unit unit)
    {
        // AddUnique makes repeated registration a no-op. Only units with an AI count as enemies,
        // and their visibility is sampled only here, with later changes coming through
        // UnitChangedVisibility.
        units.AddUnique(unit);

        if (unit.ai != null)
        {
            enemies.AddUnique(unit);
            
            if (unit.data.type == UnitData.Type.Elite)
            {
                elites.AddUnique(unit);
            }
            
            if (unit.data.type == UnitData.Type.Boss)
            {
                bosses.AddUnique(unit);
            }

            if (unit.isVisible)
            {
                visibleEnemies.AddUnique(unit);
                visibleTargetables.AddUnique(unit);
            }
        }
    }

    public void RemoveUnit(Unit unit)
    {
        // unitsWaitingForTurn is not touched here. NextTurn prunes null or inactive entries from
        // it instead.
        units.Remove(unit);
        enemies.Remove(unit);
        elites.Remove(unit);
        bosses.Remove(unit);
        visibleEnemies.Remove(unit);
        visibleTargetables.Remove(unit);
    }

    public void UnitChangedVisibility(Unit unit, bool newVisibility)
    {
        // Units without an AI are never tracked as visible enemies or targetables.
        if (unit.ai == null)
        {
            return;
        }
        
        if (newVisibility)
        {
            visibleEnemies.AddUnique(unit);
            visibleTargetables.AddUnique(unit);
        }
        else
        {
            visibleEnemies.Remove(unit);
            visibleTargetables.Remove(unit);
        }
    }

    public void NonUnitTargetableChangedVisibility(ITargetableEntity targetable, bool newVisibility)
    {
        if (newVisibility)
        {
            visibleTargetables.AddUnique(targetable);
        }
        else
        {
            visibleTargetables.Remove(targetable);
        }
    }

    public void InitLoot()
    {
        if (!data.enemiesCanDropLoot) return;

        // make sure we have up to date drop rates, if not init them
        if (Managers.S.save.dropRates == null || Managers.S.save.dropRates.Count == 0)
        {
            // Seeds the saved rates only when none exist, storing dropsPerLevel as a percentage
            // (1.5 becomes 150).
            data.baseDropRates.ForEach(ld =>
            {
                if (ld.rewardType == RewardSpawner.Reward.PowerUp)
                {
                    Managers.S.save.AddDropRatePercentPowerUp(ld.powerUp, ld.dropsPerLevel*100);
                }
                else
                {
                    Managers.S.save.AddDropRatePercent(ld.rewardType, ld.dropsPerLevel*100);
                }
            });
        }
        
        // compute intial mixed bags for each type of loot
        var enemiesThatCanLoot = enemies.Except(bosses).Clone().Shuffle();
        
        // Drop-rate entries are shuffled and capped at the number of lootable enemies. Each entry
        // draws an amount from its bag and gives that reward to that many enemies, which are then
        // removed, so each enemy carries at most one loot. For example, with 5 enemies and a first
        // draw of 2, two enemies get that reward and the next entry picks from the remaining 3.
        Managers.S.save.dropRates.Shuffle().Take(enemiesThatCanLoot.Count).ForEach(ld =>
        {
            var enemiesToLoot = enemiesThatCanLoot.Take(GetAmountOfLootOfType(ld)).ToList();
            enemiesToLoot.ForEach(e =>
            {
                e.ai.lootOnDeath = ld.rewardType;
                e.ai.powerUpLootOnDeath = ld.powerUp;
            });
            enemiesThatCanLoot.Remove(enemiesToLoot);
        });
    }

    public int GetAmountOfLootOfType(LootData lootData)
    {
        // refill bag when empty
        if (GetLootMixedBag(lootData).Count == 0)
        {
            // The bag lives in the current run, so its values are used up across levels and
            // refilled only when empty.
            RefillLootMixedBag(lootData);
        }
        
        // retrieve amount of loot, then delete it from the bag
        var lootAmount = GetLootMixedBag(lootData).Get(0);
        // Values are consumed from the front, one per call.
        GetLootMixedBag(lootData).RemoveAt(0);
        return lootAmount;
    }

    public void RefillLootMixedBag(LootData lootData)
    {
        // Example: dropsPerLevel 1.3 with a bag size of 10 gives 0.3 × 10 = 3 upper values. The
        // bag then holds three 2s and seven 1s, shuffled, which totals 13 and averages 1.3 per
        // level.
        var amountOfUpperValues = lootData.dropsPerLevel.Frac().Times(data.dropRateMixedBagSize).CoinFlipRound();
        var refilledBag = this.GenerateList(data.dropRateMixedBagSize, i => i < amountOfUpperValues ? lootData.dropsPerLevel.RoundUp() : lootData.dropsPerLevel.RoundDown()).Shuffle();
        GetLootMixedBag(lootData).AddRange(refilledBag);
    }

    public List<int> GetLootMixedBag(LootData lootData)
    {
        // Power-up bags are keyed by power-up id, and other rewards by reward type. Each branch
        // creates the dictionary, the entry or a null list as needed, so callers always receive a
        // live list.
        if (lootData.rewardType == RewardSpawner.Reward.PowerUp)
        {
            Managers.S.currentRun.enemyPowerupLootMixedBags ??= new Dictionary<string, List<int>>();
            Managers.S.currentRun.enemyPowerupLootMixedBags.TryAdd(lootData.powerUp, new List<int>());
            Managers.S.currentRun.enemyPowerupLootMixedBags[lootData.powerUp] ??= new List<int>();
            return Managers.S.currentRun.enemyPowerupLootMixedBags[lootData.powerUp];
        }
        else
        {
            Managers.S.currentRun.enemyLootMixedBags ??= new Dictionary<RewardSpawner.Reward, List<int>>();
            Managers.S.currentRun.enemyLootMixedBags.TryAdd(lootData.rewardType, new List<int>());
            Managers.S.currentRun.enemyLootMixedBags[lootData.rewardType] ??= new List<int>();
            return Managers.S.currentRun.enemyLootMixedBags[lootData.rewardType];
        }
    }

    public void InitResistances()
    {
        if (Managers.S?.buildData?.gameConfig?.enableResistances != true) return;
        
        // Bosses are excluded. Skip(1) leaves the first damage entry out of the resistance
        // choices.
        var resistanceAmount = data.resistantEnemiesPerMap.CoinFlipRound();
        var resistantEnemies = enemies.Except(bosses).Shuffle().Take(resistanceAmount).ToList();
        resistantEnemies.ForEach(e =>
        {
            e.ApplyResistance(data.damageData.damages.Skip(1).Random().damageID);
        });
    }
    
    public void OnCoverChanged()
    {
        Managers.B.UpdateCoverFeedbacks();
        
        ReloadAttackZones();
    }

    public void ReloadAttackZones()
    {
        // Only enemies whose next turn is an attack recompute their zones after a cover change.
        // Null entries and units without an AI are skipped.
        enemiesActive.ForEach(e =>
        {
            if (e?.ai != null && e.ai.playNextTurn && e.ai.nextTurnAction == UnitControllerAI.Action.Attack)
            {
                e.ai.GetAttackZones();
            }
        });
    }
    
    public void StartPhase()
    {
        OnPhaseStart.Invoke();
        // These are snapshots, so entities added during the phase wait for the next one. Moving
        // triggersNextTurn into the waiting list and then clearing it makes triggers registered
        // now play next phase.
        unitsWaitingForTurn = units.Clone();
        otherTurnEntitiesWaitingForTurn = otherTurnEntities.Clone();
        triggersWaitingForTurn = triggersNextTurn.Clone();
        triggersNextTurn.Clear();
        
        // cache current attack zones
        CacheAttackZones();
        
        // wait for turn - dont remove until actually played this phase, which includes units that might be dead
        units.ForEach(u => u.SetTurnState(Unit.TurnState.WAITING_FOR_TURN));
        
        if (currentPhase == 1 && Managers.B.quest.startTideEarly)
        {
            Tide.Activate();
        }
        
        // The first turn starts one frame later.
        this.WaitOneFrame(NextTurn);
    }

    public void NextTurn()
    {
        if (Managers.L.gameOver) return;
        if (units.Count == 0) return;

        // crash debug
        if (playingUnit != null)
        {
            // Builds the context string that UncrashTurns logs if this unit's turn hangs.
            var allTurnSequenceStandby = "";
            turnSequenceStandby.ForEach(t => { allTurnSequenceStandby += " " + t; });
            var allQueuedTriggers = "";
            queuedTriggers.ForEach(t => { allQueuedTriggers += " " + (t as QueuedTriggerPower).cachedTrigger.trigger; });
            playingUnit.crashContext = "waiting for turn sequence standby " + allTurnSequenceStandby + " or queued trigger " + allQueuedTriggers;
        }
        
        // wait for no turn sequence standby and queued trigger to make sure we are in the right place before playing the next unit turn
        this.When(() => !Managers.L.standby && turnSequenceStandby.IsEmpty() && queuedTriggers.IsEmpty(), () =>
        {
            // Polls every 0.1 s, up to 1000 checks. Dead or disabled units are pruned first, so
            // they never take a turn.
            unitsWaitingForTurn.Remove(u => u == null || !u.isActiveAndEnabled); // remove dead/null/destroyed
            if (GetWaitingForTurnEntities().Any())
            {
                playingEntity = GetNextPlayingEntity();
                // The chosen entity leaves its own waiting list before StartTurn, so it cannot be
                // picked twice in one phase.
                if (playingEntity is Unit)
                {
                    unitsWaitingForTurn.Remove(playingUnit);
                }
                else if (playingEntity is TurnTrigger)
                {
                    triggersWaitingForTurn.Remove(playingEntity as TurnTrigger);
                }
                else
                {
                    otherTurnEntitiesWaitingForTurn.Remove(playingEntity);
                }
                playingEntity.StartTurn();
            }
            else
            {
                EndPhase();
            }
        }, 0.1f, checkLimit: 1000);
    }

    public ITurnBaseEntity GetNextPlayingEntity()
    {
        if (GetWaitingForTurnEntities().IsEmpty())
        {
            return null;
        }

        // Ordering keys in sequence: player-controlled units, then triggers, then lowest delay
        // left, then order in phase, then distance to the hero. Non-units use 999 for delay and
        // distance, so they rank after units on those keys. Example: with the hero, a trigger and
        // enemies at delay 0 and 1, play goes hero, trigger, delay-0 enemy, delay-1 enemy.
        return (from e in GetWaitingForTurnEntities()
                orderby (e as Unit)?.player != null ? 0 : 1,
                        e is TurnTrigger ? 0 : 1,
                        (e as Unit)?.GetDelayLeft() ?? 999,
                        e.GetOrderInPhase(),
                        (e as Unit)?.GetDistanceToHero() ?? 999
                select e).First();
    }

    /// <summary>
    /// Builds a fresh combined list on every call, in the order units, triggers, other entities.
    /// </summary>
    private List<ITurnBaseEntity> GetWaitingForTurnEntities()
    {
        var entitiesWaitingForTurn = new List<ITurnBaseEntity>();
        unitsWaitingForTurn.ForEach(u => entitiesWaitingForTurn.Add(u));
        triggersWaitingForTurn.ForEach(t => entitiesWaitingForTurn.Add(t));
        otherTurnEntitiesWaitingForTurn.ForEach(e => entitiesWaitingForTurn.Add(e));
        return entitiesWaitingForTurn;
    }
    
    public void EndPhase()
    {
        // The phase counter moves first, so the tide, auras and power hooks see the new phase. The
        // next phase then waits until no unit is in an ATTACK or CAST animation.
        currentPhase++;
        
        Tide.NextStep();
        
        UpdateAuras();
        
        PowerUtilsPlayer.OnPhaseEnd();
        
        // wait for no unit not attacking animation to make sure we are in the right place before starting the new turn sequences
        this.When(() => Managers.U.units.All(u => u.animState != Unit.AnimState.ATTACK && u.animState != Unit.AnimState.CAST), ()=>
        {
            StartPhase();
        }, 0.1f, checkLimit: 1000);
    }

    /// <summary>
    /// Skips the hero's turn: it hides the move zone, records the skip and force-finishes the turn.
    /// </summary>
    public void Wait()
    {
        hero.player.SetMoveZone(false);
        hero.OnWait.Invoke();
        hero.player.lastAction = UnitControllerPlayer.PlayerAction.Skip;
        PowerUtilsPlayer.StopIconPreview();
        PowerUtilsPlayer.OnSkipTurn();
        hero.FinishTurn(force: true);
    }
    
    public void CheckIfTurnsCrashed()
    {
        // General condition for all possible editor contexts
        if (!NeedCheckIfTurnsCrashed()) return;
        
        // A new entity or phase restarts the timer before the threshold is checked.
        if (TurnChangedLastFrame())
        {
            ResetCrashTimer();
        }

        if (TurnIsTooLong() && !ForgiveLongTurn())
        {
            UncrashTurns();
        }
    }

    public bool NeedCheckIfTurnsCrashed()
    {
        // The watchdog is idle before the first phase, while paused and while the hero waits for
        // input. In those cases the timer neither grows nor resets.
        if (currentPhase < 1) return false;
        if (Managers.L.paused) return false;
        if (hero.turnState == Unit.TurnState.AWAITING_INPUTS) return false;
        return true;
    }

    private bool TurnChangedLastFrame()
    {
        // Compares against the values stored at the last ResetCrashTimer.
        if (playingEntityLastFrame != playingEntity) return true;
        if (currentPhase != currentPhaseLastFrame) return true;
        return false;
    }

    public void ResetCrashTimer()
    {
        playingEntityLastFrame = playingEntity;
        currentPhaseLastFrame = currentPhase;
        playingUnitDuration = 0;
    }

    public void AddTurnSequenceStandby(string standbyName) => turnSequenceStandby.Add(standbyName);
    /// <summary>
    /// Removes only the first matching name, so two sequences sharing a name stay balanced.
    /// </summary>
    public void RemoveTurnSequenceStandby(string standbyName) => turnSequenceStandby.RemoveFirst(s => s == standbyName);
    
    /// <summary>
    /// FIFO list of power triggers. triggeringQueue stays true from the moment one starts until
    /// CallbackEndQueuedTrigger, so only one runs at a time.
    /// </summary>
    public List<QueuedTrigger> queuedTriggers;
    public bool triggeringQueue;

    public void NextQueuedTrigger()
    {
        if (queuedTriggers == null || queuedTriggers.IsEmpty() || triggeringQueue) return;
        
        triggeringQueue = true;
        playingUnitDuration = 0; // a bit dirty, reset crash timer while triggering powers
        // For multi-shot attacks the next trigger waits until the unit is no longer PLAYING. The
        // count is checked again because the queue may be cleared meanwhile, for example by
        // UncrashTurns.
        if (playingUnit?.currentAttackData?.shootCount > 1)
        {
            var currUnit = playingUnit;
            this.When(() => currUnit.turnState != Unit.TurnState.PLAYING, () =>
            {
                if (queuedTriggers.Count > 0)
                {
                    var trigger = queuedTriggers[0];
                    queuedTriggers.RemoveAt(0);
                    trigger.Trigger();
                }
            }, 0.1f, checkLimit: 1000);
        }
        else
        {
            var trigger = queuedTriggers[0];
            queuedTriggers.RemoveAt(0);
            trigger.Trigger();
        }
    }

    public void TryStartQueuedTriggers()
    {
        if (queuedTriggers == null || queuedTriggers.IsEmpty() || triggeringQueue) return;
        // The standby entry keeps NextTurn from starting a turn during the 0.1 s delay before the
        // queue begins.
        AddTurnSequenceStandby("wait start queued triggers");
        this.Wait(0.1f, () =>
        {
            RemoveTurnSequenceStandby("wait start queued triggers");
            NextQueuedTrigger();
        });
    }

    public void CallbackEndQueuedTrigger()
    {
        // Clears the busy flag and pops the next trigger, so the queue drains one trigger per
        // callback.
        triggeringQueue = false;
        NextQueuedTrigger();
    }

    bool TurnIsTooLong()
    {
        // Thresholds are 2 s for non-units (including no entity), 4.5 s for units, and 8 s for
        // elites, bosses and the hero. Example: at 5 s an elite's turn still runs, but a regular
        // enemy's turn is skipped.
        playingUnitDuration += Time.deltaTime;
        var longTurnThreshold = 4.5f; // be sure no unit requires more than 4.5 sec

        if (playingEntity is not Unit) longTurnThreshold = 2f; // decorative objects turns are  short
        if (playingUnit?.isBossOrElite ?? false) longTurnThreshold = 8f;
        if ((playingEntity as Unit) == Managers.HERO) longTurnThreshold = 8;

        return playingUnitDuration > longTurnThreshold;
    }

    bool ForgiveLongTurn()
    {
        // Only the hero is forgiven, and only in free move or with the move-everywhere cheat.
        if (playingUnit != hero) return false;
        if (Managers.B.freeMove) return true;
        if (Managers.S.cheats.moveEverywhere) return true;
        return false;
    }

    void UncrashTurns()
    {
        if (playingEntity != null)
        {
            if (playingEntity is Unit || playingEntity is DestructibleObject)
            {
                 Debug.LogError($"skipping {playingEntity}'s turn after {playingUnitDuration} seconds at tile {playingUnit?.tile?.pos}\tContext: {playingUnit?.crashContext}");
            }
            else if (playingEntity is TurnTrigger)
            {
                Debug.LogError($"skipping {playingTrigger}'s turn after {playingUnitDuration} seconds, {playingTrigger?.crashContext}");
            }
        }
        
        // Logs the leftover standbys and triggers, then clears them and the busy flag, so the next
        // NextTurn is not blocked by them.
        if (!turnSequenceStandby.IsEmpty())
        {
            var sequenceStandby = "Remaining turn sequence standby : ";
            turnSequenceStandby.ForEach(s => sequenceStandby += s+", ");
            Debug.LogError("   > " + sequenceStandby);
        }
        
        if (!queuedTriggers.IsEmpty())
        {
            var remainingTriggers = "Remaining queued triggers : ";
            queuedTriggers.ForEach(s => remainingTriggers += (s as QueuedTriggerPower)?.cachedTrigger.trigger+", ");
            Debug.LogError("   > " + remainingTriggers);
        }
        
        Managers.U.turnSequenceStandby.Clear();
        Managers.U.queuedTriggers.Clear();
        triggeringQueue = false;
        
        // Without a playing entity there is no turn to finish, so the loop is restarted directly.
        if (playingEntity != null)
        {
            playingEntity.FinishTurn(force: true);
        }
        else
        {
            NextTurn();   
        }
    }
    
    public void UpdateInvisibleActiveEnemies()
    {
        // Copies every enemy, visible or not, into the active list.
        enemiesActive = enemies.ToList();
    }
    
    public void KillAllEnemies(bool drown = false)
    {
        // Unity compares a destroyed component as equal to null, so this stops calls on a
        // destroyed manager.
        if (this == null) return;
        
        // Input is blocked and the level paused until the staggered deaths finish.
        Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, true);
            
        Managers.L.RequestPause();
        float killDelay = 0f;
        
        // Iterates from the end so entries removed from enemies during the loop don't shift the
        // ones still to visit.
        for (int i = enemies.Count-1; i >= 0; i--)
        {
            if (enemies[i] == null) continue; // weird edge cases occurs sometimes and wont kill all enemies
            if (enemies[i].isVisible)
            {
                // Visible enemies die 0.2 s apart. With three visible enemies the delays are 0.2,
                // 0.4 and 0.6 s, and the resume fires at 0.6 s, while hidden enemies die at once.
                killDelay += 0.2f;
                if (!drown)
                {
                    enemies[i].currentHealth = 0; // don't drain mana on drown kill
                }
                enemies[i].DeathImpact(null, killDelay, true);
            }
            else
            {
                enemies[i].DeathImpact(null, 0, true); 
            }
        }
        
        // Skeleton bones among the non-turn damageables are destroyed too.
        otherDamageableEntities.Where(e => e is SkeletonBones).ToList().ForEach(e =>
        {
            e.DeathImpact(null);
        });
        
        // The delayed resume runs only while the object is active. Otherwise only the input layer
        // is released and no resume is requested.
        if (gameObject.activeInHierarchy)
        {
            this.Wait(killDelay, () =>
            {
                Managers.L?.RequestResume(); 
                Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, false);
            });
        }
        else
        {
            Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, false);
        }
    }
    
    public void OnAnyBossDeath()
    {
        // Also true when no bosses are registered. A boss counts as dead if flagged so or if its
        // health is at or below 0.
        if (bosses.Count == 0 || bosses.All(u => u.isDead || u.currentHealth <= 0))
        {
            OnAllBossDeath();
        }
    }
    
    public void OnAllBossDeath()
    {
        Managers.MUSIC.KillMusic();
    }

    public int CountDamagedEnemies()
    {
        // Counts visible, living enemies below their maximum health.
        return enemies.Count(e => e.GetCurrentHealth() < e.GetMaxHealth() && !e.isDead && e.isVisible);
    }

    public void UpdateAuras()
    {
        // Each aura source first strips its buff from every enemy it buffs, then reapplies it to
        // current targets, so units that moved in or out are updated.
        enemies.Where(u => u.ai.appliesAuraBuff).ToList().ForEach(u =>
        {
            RemoveAuraBuffOnAll(u.ai);
            CheckAddAuraBuffOnAll(u.ai);
        });
    }

    public void RemoveAuraBuffOnAll(UnitControllerAI auraSource)
    {
        if (!auraSource.appliesAuraBuff) return;
        
        enemies.Where(u => u.buffedByUnits.Contains(auraSource.unit)).ToList().ForEach(auraSource.AuraBuffRemoveUnit);
    }
    
    public void CheckAddAuraBuffOnAll(UnitControllerAI auraSource)
    {
        if (!auraSource.appliesAuraBuff) return;
        
        // A radius of 0 or less covers every non-null enemy, the source included. Otherwise only
        // enemy units standing inside the circle are buffed.
        if (auraSource.unit.data.auraAreaRadius <= 0)
        {
            enemies.NotNull().ToList().ForEach(auraSource.AuraBuffUnit);
        }
        else
        {
            GetAuraBuffArea(auraSource.unit).Select(t => t.unit).NotNull().Where(u => u.isEnemy).ToList().ForEach(auraSource.AuraBuffUnit);
        }
    }
    
    public List<Tile> GetAuraBuffArea(Unit auraSource)
    {
        return GeometryUtils.Circle(auraSource.tile, auraSource.data.auraAreaRadius);
    }

    public void ForceInfoBoxUpdateForAll()
    {
        visibleEnemies.ForEach(u =>
        {
            u.ai.GetInfoBox()?.SetForUpdate();
        });
    
        // Entities that are not damageable become null here and are skipped.
        otherTurnEntities.Select(e => e as IDamageableEntity).ToList().ForEach(e =>
        {
            if (e != null)
            {
                e.TryGetInfoBox()?.SetForUpdate();
            }
        });
    }
}
