/*
 * Drives one combat unit on the tile grid. Start sets up its stats and health. The unit then walks
 * pathfinding routes tile by tile with tweens, runs attacks from animation to projectile to
 * per-hit impact, and applies damage, protection, buffs and death. Most control passes through
 * chains of callbacks: animation events call AttackAnimEvent or FinishTakeDamageAnim, each
 * movement tween calls the next step, and DelayUtils waits until counters such as waitingTriggers
 * or sentProjectiles settle. FinishTurn then hands the turn on through Managers.U.NextTurn. The
 * UnityEvent2 fields let scene objects react to each step, and crashContext keeps a text trace of
 * recent transitions.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Events;

public partial class Unit : TileContent, ITurnBaseEntity, IDamageableEntity, ITargetableEntity {
   // events
   public UnityEvent2 OnHoverEnter;
   /// <summary>
   /// HoverExitTarget invokes this only while the unit is visible. The tile selector and aim
   /// feedbacks are cleared either way.
   /// </summary>
   public UnityEvent2 OnHoverExit;
   [Tooltip("Called when exiting the fog")]
   public UnityEvent2 OnSetVisible;
   [Tooltip("Called when entering the fog")]
   public UnityEvent2 OnSetInvisible;
   public UnityEvent2 OnPlayNextTurn;
   public UnityEvent2 OnAttackNextTurn;
   public UnityEvent2 OnCastNextTurn;
   public UnityEvent2 OnMoveNextTurn;
   /// <summary>
   /// StartTurn invokes this for every unit except an idle AI, whose turn is ended at once instead.
   /// </summary>
   public UnityEvent2 OnTurnStart;
   public UnityEvent2 OnWait;
   public UnityEvent2 OnTurnEnd;
   public UnityEvent2 OnIdleBreak;
   public UnityEvent2 OnStartMovement;
   /// <summary>
   /// Receives the raw floor multiplier, not the bonus-scaled speed that SetRunSpeed writes into
   /// the animator.
   /// </summary>
   public UnityEvent2<float> OnSetRunSpeed;
   public UnityEvent2<FootStep> OnFootstep;
   /// <summary>
   /// Fired at the end of every SetTile call. That includes each step of a path, the jumps through
   /// fog, and the landing after a push.
   /// </summary>
   public UnityEvent2 OnReachNewTile;
   public UnityEvent2 OnFinishMovement;
   public UnityEvent2 OnDigImpact;
   public UnityEvent2 OnDigOut;
   /// <summary>
   /// Receives the clamped change, new health minus old. A unit at 3 health taking 5 damage passes
   /// -3, not -5.
   /// </summary>
   public UnityEvent2<int> OnHealthChanged;
   /// <summary>
   /// Same clamped change as OnHealthChanged, used when SetHealth is called with instant true, as
   /// InitHP does when the unit spawns.
   /// </summary>
   public UnityEvent2<int> OnHealthChangedInstant;
   [Tooltip("Called at the beginning of the attack animation")]
   public UnityEvent2<Attack> OnAttackStart;
   public UnityEvent2<Attack> OnAlternativeAttackStart;
   [Tooltip("Called at the beginning of the attack animation if the attacked was buffed with a conditional power")]
   public UnityEvent2<Attack> OnBuffedAttackStart;
   [Tooltip("Called when the attack animation impacts, and the projectile (if any) is launched")]
   public UnityEvent2 OnAttackAnimEvent;
   /// <summary>
   /// Replaces OnAttackAnimEvent for the primary attack once currentTurnAttackCount is above 1,
   /// that is, for follow-up hits in the same turn.
   /// </summary>
   public UnityEvent2 OnAttack2AnimEvent;
   [Tooltip("Called when the attack animation impacts (if melee), or the projectile arrives (if ranged)")]
   public UnityEvent2<Attack.EntityHit> OnAttackTry;
   [Tooltip("Called at the same time as Attack Try, if the attack hits")]
   public UnityEvent2<Attack.EntityHit> OnAttackImpact;
   /// <summary>
   /// Replaces OnAttackImpact for the primary attack on follow-up hits, using the same
   /// currentTurnAttackCount test as OnAttack2AnimEvent.
   /// </summary>
   public UnityEvent2<Attack.EntityHit> OnAttack2Impact;
   [Tooltip("Called at the same time as Attack Try, if the attack hits and is a crit")]
   public UnityEvent2<Attack.EntityHit> OnCritAttackImpact;
   [Tooltip("Called at the same time as Attack Try, if the attack misses")]
   public UnityEvent2<Attack.EntityHit> OnAttackMiss;
   [Tooltip("Called at the same time as Attack Try, if the attack hits a protected unit")]
   public UnityEvent2<Attack.EntityHit> OnAttackOnProtected;
   [Tooltip("Called at the same time as Attack Try, if the attack targeting them misses")]
   public UnityEvent2<Attack.EntityHit> OnDodge;
   [Tooltip("Called replacing to OnAttackTry if the attack is the secondary attack")]
   public UnityEvent2<Attack.EntityHit> OnAlternativeAttackTry;
   [Tooltip("Called replacing to OnAttackImpact if the attack is the secondary attack")]
   public UnityEvent2<Attack.EntityHit> OnAlternativeAttackImpact;
   [Tooltip("Called replacing the OnAttackAnimEvent if the attack is the secondary attack")]
   public UnityEvent2 OnAlternativeAttackAnimEvent;
   [Tooltip("Called when next attack is secondary, during the aim")]
   public UnityEvent2 OnAlternativeAttackNextTurn;
   public UnityEvent2 OnCastStart;
   public UnityEvent2 OnCastImpact;
   public UnityEvent2 OnTakeDamageTry;
   /// <summary>
   /// Receives the amount passed to TakeDamage before SetHealth clamps the health, so overkill
   /// damage shows in full here.
   /// </summary>
   public UnityEvent2<int> OnTakeDamageImpact;
   public UnityEvent2<Unit> OnTakeDamageFromSource;
   public UnityEvent2<Vector3> OnTakeDamageFromDirection;
   public UnityEvent2 OnTakeNonLethalDamageImpact;
   /// <summary>
   /// Receives the attacker. Fired by HitMiss, and by TryAttackImpact when an AOE attack's hit list
   /// leaves out the intended main target.
   /// </summary>
   public UnityEvent2<Unit> OnTakeDamageMiss;
   public UnityEvent2 OnUpdateHealthBar;
   /// <summary>
   /// Fired by TriggerDeath only if the unit is visible at the moment of death.
   /// </summary>
   public UnityEvent2 OnDeathImpactWhileVisible;
   public UnityEvent2 OnDeathImpactIfMainQuest;
   /// <summary>
   /// When a death dialogue is picked in TriggerDeath, this is held back until the dialogue's end
   /// event fires.
   /// </summary>
   public UnityEvent2 OnDeathImpact;
   public UnityEvent2 OnFinishDeathAnim;
   public UnityEvent2 OnDrown;
   public UnityEvent2 OnMarked;
   public UnityEvent2 OnGetStunned;
   public UnityEvent2 OnPickUpPearl;
   public UnityEvent2 OnHitMark;
   public UnityEvent2 OnTargetBossWithBonusDamage;
   public UnityEvent2 OnHitBossWithBonusDamage;
   public UnityEvent2 OnHealOnHit;
   public UnityEvent2 OnHitAdjacent;
   public UnityEvent2 OnEnableLowHealthDamage;
   public UnityEvent2 OnTraversingAttack;
   public UnityEvent2 OnApplyBleed;
   public UnityEvent2 OnAttackFromCover;
   [Tooltip("Called at the beginning of the attack animation if the attacked was buffed by a flanking power")]
   public UnityEvent2<Attack> OnFlankingAttackStart;
   [Tooltip("Called at the beginning of the attack animation if the attacked was buffed by an interrupt power")]
   public UnityEvent2<Attack> OnInterruptingAttackStart;
   public UnityEvent2 OnBuyItem;
   public UnityEvent2 OnSkinEquip;
   public UnityEvent2 OnSpawned;
   public UnityEvent2 OnIntroSequenceEnd;
   public UnityEvent2 OnIntroEvent1;
   public UnityEvent2 OnIntroEvent2;
   public UnityEvent2 OnReload;
   public UnityEvent2 OnUseAmmo;

   // state
   public UnitData data;
   public UnitStats stats;
   public bool editState;
   /// <summary>
   /// Only these transitions are set in this code: AWAITING_INPUTS in StartTurn, PLAYING when a
   /// move, attack or enemy cast begins, and HAS_PLAYED in FinishTurn.
   /// </summary>
   public TurnState turnState;
   public Tile tile;
   /// <summary>
   /// SetHealth keeps this between 0 and maxHealth. DeathImpact writes 0 directly for units that
   /// explode on death.
   /// </summary>
   public int currentHealth;
   /// <summary>
   /// Mirrors the last trigger sent to the animator. SetAnimState resets and sets triggers by this
   /// enum's name, so each name must match an animator trigger.
   /// </summary>
   public AnimState animState;
   public Attack attack;
   /// <summary>
   /// 0 selects the primary attack events. Any other value routes to the alternative events and
   /// indexes data.behavior.attacks through currentAttackData.
   /// </summary>
   public int currentAttackID;
   /// <summary>
   /// Set on the target by AttackElementImpact. FinishOpponentAttack uses it to complete that
   /// attacker's hit on this unit, then clears it.
   /// </summary>
   public Unit currentAttacker;
   /// <summary>
   /// Filled by UpdatePossiblePaths. tilesInWalkRange holds the destination of each path in the
   /// same order.
   /// </summary>
   public List<List<Tile>> possiblePaths;
   public List<Tile> tilesInWalkRange;
   public List<Unit> buffedByUnits;
   /// <summary>
   /// Queue of pending text popups. Buffs append to it and SpawnBuffFX drains it oldest first.
   /// </summary>
   public List<TextFeedback.TextFeedbackParams> waitingListFeedbacks;
   /// <summary>
   /// Reset in StartTurn. The final wait in TryAttackImpact holds FinishAttack back until this is
   /// no longer above zero.
   /// </summary>
   public int sentProjectiles;
   public GameObject spawnedProtectionFX;
   public GameObject spawnedEvasiveFX;
   public GameObject spawnedBullsEyeFX;
   /// <summary>
   /// Tiles still to walk. The head is the next tile to enter, and the path is emptied when
   /// movement ends.
   /// </summary>
   public List<Tile> cachedPath;
   /// <summary>
   /// Makes DeathImpact run only once, even if more damage lands after health has reached zero.
   /// </summary>
   public bool triggeredDeathEffects;
   public Tile previousTile;
   /// <summary>
   /// Passed from MoveAlongPath to OnPathEnd and FinishTurn, so a forced move can end the turn
   /// without being in PLAYING.
   /// </summary>
   public bool forcedMove;
   public bool missedLastTurn;
   /// <summary>
   /// Debug trace of the last steps. Some steps overwrite it and others append to it.
   /// </summary>
   public string crashContext;
   public int turnsPlayed;
   /// <summary>
   /// Default unit that SpawnBones respawns from the bones. Start logs an error when bones are set
   /// without it, unless the unit respawns as another unit.
   /// </summary>
   public Unit unitPrefab;
   /// <summary>
   /// Set once FinishAttack's last wait completes. Later FinishAttack calls return at once until
   /// StartTurn clears it.
   /// </summary>
   public bool currentAttackFinished;
   public string resistance;
   /// <summary>
   /// FinishAttack ends the turn only after this reaches zero. StartTurn resets it to zero.
   /// </summary>
   public int waitingTriggers;
   /// <summary>
   /// When true, TakeDamage skips the hurt animation and completes the attacker's hit directly.
   /// </summary>
   public bool animCantBeInterrupted;
   public GameObject resistanceFX;
   /// <summary>
   /// Non-null means another unit invoked this one. That makes ignoreOnKill true, and on death the
   /// unit takes itself out of the invoker's invokedUnits list.
   /// </summary>
   public Unit invokedByUnit;
   public List<Unit> invokedUnits;
   public List<SkeletonBones> invokedUnitsAsBones;
   public bool revived;
   public bool previewedDying;
   public bool beingPushed;
   public bool isIceShielded;
   public int iceShieldRemainingDuration;
   public int evasiveRemainingDuration;
   /// <summary>
   /// Copied into the tile's previousUnitValues when the unit dies.
   /// </summary>
   public bool wasFullLifeAtPlayerTurnStart;
   /// <summary>
   /// Read from the material in Start. StopBullsEyeFeedbacks tweens the fresnel color back to it.
   /// </summary>
   public Color baseFresnelColor;
   public Unit deathSource;
   /// <summary>
   /// Raised by StartAttack and StartFollowingAttack. FinishAttack compares it to
   /// multipleAttackHitCount for players and to shootCount for AI without projectiles.
   /// </summary>
   public int currentTurnAttackCount;
   /// <summary>
   /// Raised once per TryAttackImpact call, so it counts resolved melee swings and projectile
   /// impacts. It is compared with shootCount.
   /// </summary>
   public int currentTurnProjectileAttackFinished;
   public int attackCountThisCombat;
   public int previewedDamage;
   /// <summary>
   /// Cleared whenever a new animation state starts and set by the animation's event handler.
   /// SetAnimState reads it before allowing a return to idle or an interruption.
   /// </summary>
   public bool finishedCurrentAnimCallbacks;
   public int currentUnitKilledThisTurn;
   /// <summary>
   /// Saved by StartAttack. StartFollowingAttack aims every follow-up hit back at this target.
   /// </summary>
   public IDamageableEntity previousAttackTarget;
   public Tile cachedHitTile;
   /// <summary>
   /// True from StartTurn until DecrementTemporaryStats. A BASE buff of duration 2 applied in that
   /// window is stored with duration 3.
   /// </summary>
   public bool statBuffsShouldStayOneMoreTurn;
   public bool isProtected;
   public bool unTargetable;
   public bool unDamageable;
   public bool physicallyNotOnTile;
   /// <summary>
   /// Bonus damage for the next attack, keyed by damage type. It is summed into the shown damage
   /// and cleared when an attack starts.
   /// </summary>
   public Dictionary<string, int> nextAttackDamageBuff;
   public List<string> currentNextAttackBuffSources;
   public bool nextAttackStuns;
   public bool bullsEye;
   /// <summary>
   /// Adds up over several GainBullsEye calls. DecrementBullsEye sets it back to zero when an
   /// attack finishes.
   /// </summary>
   public int bullsEyePrecisionBuff;
   public bool evasive;
   public bool ignoreMudSlow;

   // references
   public UnitController controller;
   /// <summary>
   /// Several methods return early when this is null, so a unit without an animator still runs its
   /// logic.
   /// </summary>
   public Animator animator;
   public Transform body;
   public TooltipTrigger tooltipTrigger;
   public Transform gunPosition;
   public Transform gunPosition2;
   public ParticleSystem mudFX;
   public ParticleSystem pushedFX;
   public UnitSounds unitSounds;
   /// <summary>
   /// Cached in Start. GetPositionOf, SetTile and the movement tweens read it, so they rely on
   /// Start having run.
   /// </summary>
   private Transform _transform;

   /// <summary>
   /// Snapshot of the attack's hits taken when it starts. TryAttackImpact resolves it once, then
   /// clears it, so later impacts of the same volley resolve nothing again.
   /// </summary>
   public List<Attack.EntityHit> cachedEntityHits = new List<Attack.EntityHit>();
   public List<Attack.CoverHit> cachedCoverHits = new List<Attack.CoverHit>();

   /// <summary>
   /// Only AI units get a value: the entry currentAttackID of the behavior's attack list. A known
   /// count that is not above the ID returns null; with 2 attacks and ID 2 the test 2 &lt;= 2
   /// holds, so the result is null.
   /// </summary>
   public AIAttackData currentAttackData {
      get {
         if (ai != null) {
            int? attackCount = data?.behavior?.attacks?.Count;
            if (!(attackCount <= currentAttackID)) {
               return data?.behavior?.attacks[currentAttackID];
            }
         }
         return null;
      }
   }

   public bool isAlly => data != null && data.team == UnitData.Team.Ally;
   public bool isEnemy => data != null && data.team == UnitData.Team.Enemy;

   /// <summary>
   /// Only enemies can count as boss or elite. An ally with a Boss type still returns false.
   /// </summary>
   public bool isBossOrElite {
      get {
         if (isEnemy) {
            return data.type == UnitData.Type.Boss || data.type == UnitData.Type.Elite;
         }
         return false;
      }
   }

   /// <summary>
   /// Based on membership in Managers.U.units, not on health. A unit at 0 health still counts as
   /// alive until OnDestroy takes it out.
   /// </summary>
   public bool isDead => !Managers.U.units.Contains(this);
   /// <summary>
   /// Both casts give null when the controller is of the other type, so at most one of player and
   /// ai is non-null.
   /// </summary>
   public UnitControllerPlayer player => controller as UnitControllerPlayer;
   public UnitControllerAI ai => controller as UnitControllerAI;
   /// <summary>
   /// Every non-Normal type doubles the height used by GetPositionOf.
   /// </summary>
   public float size => data.type != UnitData.Type.Normal ? 2f : 1f;
   public bool ignoreOnKill => revived || invokedByUnit != null;

   /// <summary>
   /// The height is measured from size. A normal unit has its chest at 0.5 and overhead at 1.5; a
   /// boss of size 2 has its chest at 1.5 and overhead at 2.5.
   /// </summary>
   public Vector3 GetPositionOf(BodyPart bodyPart) {
      float height;
      switch (bodyPart) {
         case BodyPart.FEET: height = 0f; break;
         case BodyPart.CHEST: height = size - 0.5f; break;
         case BodyPart.HEAD: height = size; break;
         case BodyPart.OVERHEAD: height = size + 0.5f; break;
         // Any BodyPart value outside the four cases throws instead of returning a position.
         default: throw new System.ArgumentOutOfRangeException();
      }
      return Vector3Utils.AddY(_transform.position, height);
   }

   public Vector3 feet => GetPositionOf(BodyPart.FEET);
   public Vector3 chest => GetPositionOf(BodyPart.CHEST);
   public Vector3 head => GetPositionOf(BodyPart.HEAD);
   public Vector3 overHead => GetPositionOf(BodyPart.OVERHEAD);
   public Vector3 gunPos => gunPosition.position;
   public Vector3 gunPos2 => gunPosition2.position;

   public Stat moveSpeed => stats.moveSpeed;
   public Stat maxHealth => stats.maxHealth;
   public Stat precision => stats.precision;

   /// <summary>
   /// An AI attack with overridePrecision replaces the stat. Otherwise the precision stat is cast
   /// to int.
   /// </summary>
   public int currentPrecision {
      get {
         if (ai != null && currentAttackData.overridePrecision) {
            return currentAttackData.overriddenPrecision;
         }
         return (int)precision;
      }
   }

   public Stat damage => stats.damage;
   public Stat evasion => stats.evasion;
   public Stat armor => stats.armor;
   public Stat crit => stats.crit;
   public Stat critMult => stats.critMult;

   public Stat GetStat(UnitStats.Name statName) {
      return stats.GetStat(statName);
   }

   /// <summary>
   /// Lets a unit be used where a grid coordinate is expected. It reads tile.pos, so the unit needs
   /// a tile.
   /// </summary>
   public static implicit operator Vector2Int(Unit u) {
      return u.tile.pos;
   }

   /// <summary>
   /// Looks up the grid entry at that coordinate. The explicit cast throws if the occupant is some
   /// other kind of object.
   /// </summary>
   public static implicit operator Unit(Vector2Int v2i) {
      return (Unit)Managers.B.grid.Get(v2i);
   }

   /// <summary>
   /// The order matters here. _transform is cached before SetTile moves it. Health is set before
   /// SetTile checks it. The unit is registered before visibility and auras are updated.
   /// </summary>
   public void Start() {
      _transform = transform;
      baseFresnelColor = GetMaterialColor("_fresnelColor");
      if (pushedFX) {
         pushedFX.Stop();
      }
      InitStats();
      // Snaps the spawned unit onto the closest free tile instead of its raw scene position.
      SetTile(GeometryUtils.ClosestFreeTile(_transform.position));
      Managers.U.AddUnit(this);
      // A unit is visible only if it has a tile and that tile is outside the fog.
      SetVisible(tile != null && !tile.isInFog, true);
      Managers.U.UpdateAuras();
      waitingListFeedbacks = new List<TextFeedback.TextFeedbackParams>();
      nextAttackDamageBuff = new Dictionary<string, int>();
      currentNextAttackBuffSources = new List<string>();
      OnSpawned.Invoke();
      // A boss or elite with an intro animation starts hidden or shown as its data asks, and stays
      // untargetable until the intro.
      if (isBossOrElite && data.hasIntroAnim) {
         StartBeforeIntroAnim();
      }
      if (!data.respawnAsOtherUnit && data.bones != null && unitPrefab == null) {
         Debug.LogError(name + " was not spawned with a spawner, its bones won't work correctly");
      }
   }

   /// <summary>
   /// Stats come from data first, because InitHP reads the resulting maxHealth.
   /// </summary>
   public void InitStats() {
      stats.Init(data);
      InitHP();
   }

   /// <summary>
   /// Non-players get maxHealth raised by the ascension health percentage. Players start at the
   /// run's maximum minus lostHp: max 8 with 3 lost gives 5.
   /// </summary>
   public void InitHP() {
      if (!player) {
         maxHealth.SetTotalValueTo(MathUtils.Round(MathUtils.AddPercent(maxHealth.value, Managers.U.data.AscensionEnemyHealthBonus())));
      }
      int startHealth = player ? (int)maxHealth - Managers.S.currentRun.lostHp : (int)maxHealth;
      SetHealth(startHealth, true);
   }

   /// <summary>
   /// Also called directly from TriggerDeath and DeathImpact, so the removal can run again when
   /// Unity later destroys the object.
   /// </summary>
   public void OnDestroy() {
      Managers.U.RemoveUnit(this);
      Managers.U.unitsWaitingForTurn.Remove(this);
   }

   /// <summary>
   /// Returns true only when a new trigger was sent. Callers treat false as a cue to run the
   /// animation's end callback themselves, as StartAttack and TakeDamage do.
   /// </summary>
   public bool SetAnimState(AnimState newAnimState) {
      if (animator == null) return false;
      if (animState == newAnimState) return false;
      // Blocked for intro bosses while Managers.U.waitingForBossIntro is set.
      if (isBossOrElite && data.hasIntroAnim && Managers.U.waitingForBossIntro) return false;
      // A unit at 0 health accepts only DEATH, unless it explodes on death.
      if (currentHealth <= 0 && newAnimState != AnimState.DEATH && !data.onDeathExplodes) return false;
      // Going back to IDLE from an attack, cast or idle breaker waits until that animation's event
      // has run. Its gameplay callbacks are never skipped this way.
      if (newAnimState == AnimState.IDLE
         && (animState == AnimState.IDLE_BREAKER || animState == AnimState.CAST || animState == AnimState.ATTACK)
         && !finishedCurrentAnimCallbacks) {
         return false;
      }
      // Unseen units play nothing. The requested state's callbacks run at once through FinishAnim,
      // and the animator is moved to IDLE unless it is already there.
      if (!isVisible) {
         crashContext += "\n anim when not visible, bypassing it.";
         FinishAnim(newAnimState);
         if (animState == AnimState.IDLE) {
            return false;
         }
         newAnimState = AnimState.IDLE;
      }
      // A hurt or death interruption first runs the callbacks still pending for the current state,
      // so an attack or cast cut short still lands.
      if ((newAnimState == AnimState.HURT || newAnimState == AnimState.DEATH) && !finishedCurrentAnimCallbacks) {
         crashContext += "\n hurt or dead when not finished previous anim callbacks, finish them instantly.";
         FinishAnim(animState);
      }
      crashContext = crashContext + " transition " + animState.ToString() + "->" + newAnimState.ToString();
      finishedCurrentAnimCallbacks = false;
      // The old trigger is cleared before the new one is set. A trigger left unconsumed would
      // otherwise fire a stale transition later.
      animator.ResetTrigger(animState.ToString());
      animState = newAnimState;
      animator.SetTrigger(animState.ToString());
      return true;
   }

   /// <summary>
   /// Makes the unit untargetable and sets waitingForBossIntro. In WORLD3 only this unit's
   /// visibility is adjusted; elsewhere each unit in Managers.U.bosses is shown, or hidden if
   /// flagged invisibleBeforeBossAnim.
   /// </summary>
   public void StartBeforeIntroAnim() {
      unTargetable = true;
      if (Managers.L.GetBiome() == LevelManager.Biome.WORLD3) {
         if (!isVisible && !data.invisibleBeforeBossAnim) {
            SetVisible(true, false);
         }
         if (isVisible && data.invisibleBeforeBossAnim) {
            SetVisible(false, false);
         }
         animator.SetTrigger("BOSS_BEFORE_INTRO");
      } else {
         Managers.U.bosses.ForEach(u => {
            if (!u.isVisible && !u.data.invisibleBeforeBossAnim) {
               u.SetVisible(true, false);
            }
            if (u.isVisible && u.data.invisibleBeforeBossAnim) {
               u.SetVisible(false, false);
            }
            animator.SetTrigger("BOSS_BEFORE_INTRO");
         });
      }
      Managers.U.waitingForBossIntro = true;
   }

   /// <summary>
   /// Shows the unit and plays the intro trigger. It leaves unTargetable and waitingForBossIntro as
   /// they are.
   /// </summary>
   public void StartBossAnim() {
      SetVisible(true, false);
      animator.SetTrigger("BOSS_INTRO");
   }

   /// <summary>
   /// Going underground clears any pending DIG_OUT trigger, so a stale one cannot pop the unit
   /// straight back out.
   /// </summary>
   public void SetDigging(bool newDigging) {
      animator.SetBool("IS_UNDERGROUND", newDigging);
      if (newDigging) {
         animator.ResetTrigger("DIG_OUT");
         return;
      }
      animator.SetTrigger("DIG_OUT");
   }

   /// <summary>
   /// Runs the gameplay callback tied to each animation as if its event had fired. States not
   /// listed, such as RUN or IDLE, do nothing.
   /// </summary>
   public void FinishAnim(AnimState newAnimState) {
      switch (newAnimState) {
         case AnimState.ATTACK: AttackAnimEvent(); break;
         case AnimState.HURT: FinishTakeDamageAnim(); break;
         case AnimState.DEATH: FinishDeathAnim(); break;
         case AnimState.IDLE_BREAKER: ai?.FinishIdleBreakerAnim(); break;
         case AnimState.CAST: CastAnimEvent(); break;
      }
   }

   /// <summary>
   /// The animator speed is the floor multiplier times the movement bonus: mud at 0.5 with a bonus
   /// of 1.25 gives 0.625.
   /// </summary>
   public void SetRunSpeed(float speed) {
      if (animator == null) return;
      animator.SetFloat("RUN_SPEED", speed * GetMoveVisualsBonusPercent());
      OnSetRunSpeed.Invoke(speed);
   }

   public void SetIdleSpeed(float speed) {
      if (animator == null) return;
      animator.SetFloat("IDLE_SPEED", speed);
   }

   /// <summary>
   /// Skips animators without a BEHIND_COVER parameter. The tween length is 0.2 seconds per unit of
   /// change, so going from 0 to 2 takes 0.4 seconds.
   /// </summary>
   public void UpdateCoverAnim() {
      float coverValue = GetCoverValue();
      if (animator == null) return;
      if (ListUtils.None(animator.parameters, param => param.name == "BEHIND_COVER")) return;

      float Get() {
         return animator.GetFloat("BEHIND_COVER");
      }

      // Returns when the value is already close, so no tween restarts when nothing changed.
      if (MathUtils.IsAbout(animator.GetFloat("BEHIND_COVER"), coverValue)) return;
      TweenXtensions.TweenFloatTo(this, Get, f => animator.SetFloat("BEHIND_COVER", f), coverValue, MathUtils.Abs(Get() - coverValue) * 0.2f, Style.Linear);
   }

   /// <summary>
   /// Allies with no weapon, or while fighting is disabled, get 2. Any unit next to cover in one of
   /// the four cardinal directions gets 1. All others get 0.
   /// </summary>
   public int GetCoverValue() {
      if (isAlly && (player.currentWeapon == null || !Managers.B.enableFight)) {
         return 2;
      }
      if (TileUtils.CardinallyAdjacentTiles(tile).Any(t => t.isCover)) {
         return 1;
      }
      return 0;
   }

   /// <summary>
   /// Plays the power-up transition at 0.7 speed while the dissolve goes from 1 to 0 over 0.75
   /// seconds. The spawn FX appears 0.2 seconds later if data has one.
   /// </summary>
   public void IntroSequenceAnim() {
      SetMaterialParam("_dissolve", 1f);
      animator.speed = 0.7f;
      animator.Play("POWERUP_TO_IDLE");
      TweenMaterialParamTo("_dissolve", 0f, 0.75f, Style.Linear);
      if (!data.SpawnFX) return;
      DelayUtils.Wait(this, 0.2f, () => {
         Instantiate(data.SpawnFX, feet, Quaternion.identity, Managers.B.VFXHolder);
      });
   }

   /// <summary>
   /// Enemies never get the flanking pose.
   /// </summary>
   public void SetFlanking(bool isFlanking) {
      if (animator == null || isEnemy) return;
      animator.SetBool("FLANKING", isFlanking);
   }

   public void SetTurnState(TurnState newTurnState) {
      turnState = newTurnState;
   }

   public int GetOrderInPhase() {
      return data.orderInPhase;
   }

   /// <summary>
   /// Non-AI units report no delay.
   /// </summary>
   public int GetDelayLeft() {
      return ai != null ? ai.delayLeft : 0;
   }

   /// <summary>
   /// Rounded grid distance from this AI to the hero's tile. Non-AI units report 0.
   /// </summary>
   public int GetDistanceToHero() {
      if (ai != null) {
         return MathUtils.Round(GeometryUtils.DistanceTo(tile, Managers.HERO.tile));
      }
      return 0;
   }

   /// <summary>
   /// Resets every per-turn counter and cache, runs start-of-turn hazards, and ticks down the ice
   /// shield and evasive timers. Then it either waits for input or, for an idle AI, ends the turn
   /// at once.
   /// </summary>
   public void StartTurn() {
      sentProjectiles = 0;
      currentTurnAttackCount = 0;
      currentTurnProjectileAttackFinished = 0;
      waitingTriggers = 0;
      currentAttackFinished = false;
      currentUnitKilledThisTurn = 0;
      cachedEntityHits.Clear();
      cachedCoverHits.Clear();
      cachedHitTile = null;
      // Hazards act before the ice shield and evasive durations are reduced for this turn.
      CheckStartOfTurnHazard();
      DecrementIceShield();
      DecrementEvasive();
      SetTurnState(TurnState.AWAITING_INPUTS);
      statBuffsShouldStayOneMoreTurn = true;
      if (ai == null || !ai.idle) {
         OnTurnStart.Invoke();
         return;
      }
      // Forced because the state is AWAITING_INPUTS, which a plain FinishTurn call ignores.
      FinishTurn(true);
   }

   /// <summary>
   /// Only the unit whose turn it is can end it. Without force only a PLAYING unit can, so a second
   /// call after HAS_PLAYED does not advance the turn again.
   /// </summary>
   public void FinishTurn(bool force = false) {
      if (Managers.U.playingUnit != this) return;
      if (turnState != TurnState.PLAYING && !force) return;
      SetTurnState(TurnState.HAS_PLAYED);
      OnTurnEnd.Invoke();
      Managers.U.NextTurn();
   }

   public bool GetTakeOnlyOneDamageWhenHurt() {
      return data.takeOnlyOneDamageWhenHurt;
   }

   /// <summary>
   /// Does nothing when the state does not change. Ice shields fade their FX in or out and hold the
   /// turn sequence under the key "shield" meanwhile. Ordinary protection swaps instantly between
   /// its aura and burst or broken FX.
   /// </summary>
   public void SetProtection(bool newProtected) {
      if (newProtected == isProtected) return;
      isProtected = newProtected;
      if (isProtected) {
         if (isIceShielded) {
            Managers.U.AddTurnSequenceStandby("shield");
            spawnedProtectionFX = Instantiate(Managers.U.powerData.iceShieldFX, feet, Quaternion.identity, _transform);
            if (Managers.U.powerData.iceShieldBurstFX != null) {
               Instantiate(Managers.U.powerData.iceShieldBurstFX, chest, Quaternion.identity, Managers.B.VFXHolder);
            }
            Utils.SetMaterialParam(spawnedProtectionFX.GetComponent<Renderer>(), "_intensity", 0f);
            TweenXtensions.TweenMaterialParamTo(spawnedProtectionFX, "_intensity", 1f, 1f, Style.Linear);
            DelayUtils.Wait(this, 0.3f, () => Managers.U.RemoveTurnSequenceStandby("shield"));
         } else {
            Vector3 fxPosition = Vector3Utils.AddY(feet, 0.5f);
            spawnedProtectionFX = Instantiate(Managers.U.data.protectedFX, fxPosition, Quaternion.identity, _transform);
            Instantiate(Managers.U.data.protectedBurstFX, fxPosition, Quaternion.identity, Managers.B.VFXHolder);
         }
         // A unit hidden by fog keeps its protection FX disabled.
         if (!isVisible) {
            spawnedProtectionFX?.SetActive(false);
         }
      } else {
         if (isIceShielded) {
            Managers.U.AddTurnSequenceStandby("shield");
            spawnedProtectionFX?.GetComponentInChildren<MoreMountains.Feedbacks.MMF_Player>()?.PlayFeedbacks();
            if (spawnedProtectionFX != null) {
               TweenXtensions.TweenMaterialParamTo(spawnedProtectionFX, "_intensity", 0f, 0.5f, Style.Linear);
            }
            DelayUtils.Wait(this, 0.5f, () => {
               Managers.U.RemoveTurnSequenceStandby("shield");
               Destroy(spawnedProtectionFX);
            });
         } else {
            Instantiate(Managers.U.data.protectedBrokenFX, Vector3Utils.AddY(feet, 0.5f), Quaternion.identity, Managers.B.VFXHolder);
            Destroy(spawnedProtectionFX);
         }
         // Losing protection always ends the ice shield too, whichever kind it was.
         isIceShielded = false;
      }
      player?.infoBox?.UpdateIcons();
   }

   /// <summary>
   /// Refreshing an active ice shield keeps the longer duration: 1 left with a stat of 2 becomes 2,
   /// while 3 left stays 3. If the unit is already protected without ice, SetProtection returns
   /// early, so only the flags and duration change.
   /// </summary>
   public void GainIceShield() {
      int shieldDuration = Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.ShieldDuration);
      if (isIceShielded && isProtected) {
         iceShieldRemainingDuration = System.Math.Max(iceShieldRemainingDuration, shieldDuration);
         return;
      }
      // The flag is set before SetProtection so that call takes the ice shield branch.
      isIceShielded = true;
      iceShieldRemainingDuration = shieldDuration;
      SetProtection(true);
      player?.infoBox?.UpdateIcons();
   }

   /// <summary>
   /// Counts down only while the unit is protected, shielded and has turns left. A player with a
   /// chain above 0 keeps the full duration. At 0 the flags are cleared directly, so no
   /// broken-shield FX plays; the aura fades for 1 second and is then destroyed.
   /// </summary>
   public void DecrementIceShield() {
      if (isProtected && isIceShielded && iceShieldRemainingDuration > 0 && (player?.currentChain ?? 0) <= 0) {
         iceShieldRemainingDuration--;
         if (iceShieldRemainingDuration <= 0) {
            isProtected = false;
            isIceShielded = false;
            TweenXtensions.TweenMaterialParamTo(spawnedProtectionFX, "_intensity", 0f, 1f, Style.Linear);
            DelayUtils.Wait(this, 1f, () => Destroy(spawnedProtectionFX));
            player?.infoBox?.UpdateIcons();
         }
      }
   }

   /// <summary>
   /// Refreshing keeps the longer duration, as the ice shield does. A player gaining evasion also
   /// refreshes the enemy target, then gets an aura and a burst FX.
   /// </summary>
   public void GainEvasive() {
      int evasionDuration = Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.EvasionDuration);
      if (evasive) {
         evasiveRemainingDuration = System.Math.Max(evasiveRemainingDuration, evasionDuration);
         return;
      }
      evasive = true;
      evasiveRemainingDuration = evasionDuration;
      if (player) {
         Managers.CONTROLS.UpdateEnemyTarget();
      }
      spawnedEvasiveFX = Instantiate(Managers.U.powerData.evasiveAuraFX, feet, Quaternion.identity, _transform);
      Instantiate(Managers.U.powerData.evasiveBurstFX, feet, Quaternion.identity, Managers.B.VFXHolder);
      player?.infoBox?.UpdateIcons();
   }

   /// <summary>
   /// Ticks at each StartTurn. A duration of 2 drops to 1 and then to 0, which removes the aura and
   /// the flag.
   /// </summary>
   public void DecrementEvasive() {
      if (!evasive) return;
      evasiveRemainingDuration--;
      if (evasiveRemainingDuration <= 0) {
         Destroy(spawnedEvasiveFX);
         spawnedEvasiveFX = null;
         evasive = false;
         player?.infoBox?.UpdateIcons();
      }
   }

   /// <summary>
   /// Precision bonuses add up. The visual feedback starts only on the first gain.
   /// </summary>
   public void GainBullsEye(int precisionBuff) {
      bullsEyePrecisionBuff += precisionBuff;
      if (bullsEye) return;
      bullsEye = true;
      StartBullsEyeFeedbacks();
   }

   public void StartBullsEyeFeedbacks() {
      TweenMaterialColorTo("_fresnelColor", Managers.U.powerData.bullsEyeFresnel, 0.2f, Style.Linear);
      player?.infoBox?.UpdateIcons();
      Managers.UI.hUD.UpdateStats();
   }

   public void StopBullsEyeFeedbacks() {
      TweenMaterialColorTo("_fresnelColor", baseFresnelColor, 0.2f, Style.Linear);
      player?.infoBox?.UpdateIcons();
      Managers.UI.hUD.UpdateStats();
   }

   /// <summary>
   /// Clears the whole bonus rather than one step. FinishAttack calls it, so bull's eye lasts for
   /// one attack.
   /// </summary>
   public void DecrementBullsEye() {
      if (!bullsEye) return;
      bullsEyePrecisionBuff = 0;
      bullsEye = false;
      StopBullsEyeFeedbacks();
   }

   /// <summary>
   /// BASE changes a stat, STATUS sets a status, and ATTACK_BUFF adds damage to the next attack.
   /// </summary>
   public void ApplyStatBonusData(StatBonusData buff, StatModifier.SourceType source, Unit unitSource = null) {
      switch (buff.type) {
         case StatBonusData.StatType.BASE:
            // Adds one turn while statBuffsShouldStayOneMoreTurn is set.
            int duration = statBuffsShouldStayOneMoreTurn ? buff.modifier.duration + 1 : buff.modifier.duration;
            AddModifierStat(buff.statName, new StatModifier(buff.modifier.value, buff.modifier.type, source, duration, unitSource), true);
            break;
         case StatBonusData.StatType.STATUS:
            ApplyStatus(buff);
            break;
         // Bonuses of the same damage type add up: two +1 fire buffs give fire 2.
         case StatBonusData.StatType.ATTACK_BUFF:
            if (nextAttackDamageBuff.ContainsKey(buff.damageType)) {
               nextAttackDamageBuff[buff.damageType] += buff.damageAmount;
            } else {
               nextAttackDamageBuff.Add(buff.damageType, buff.damageAmount);
            }
            waitingListFeedbacks.Add(new TextFeedback.TextFeedbackParams(string.Format("+{0}", buff.damageAmount) + Utils.iconDamage, TextFeedback.Color.WHITE));
            break;
      }
   }

   private void ApplyStatus(StatBonusData buff) {
      switch (buff.status) {
         case StatBonusData.StatusType.PROTECTED:
            SetProtection(true);
            break;
         // Stuns apply only to AI controllers; players are unaffected.
         case StatBonusData.StatusType.STUN:
            if (ai != null) {
               EnemyUtils.TryStun(ai);
            }
            break;
         case StatBonusData.StatusType.ICE_SHIELD:
            GainIceShield();
            break;
         case StatBonusData.StatusType.EVASIVE:
            GainEvasive();
            break;
         // During an ongoing attack turn the gain is deferred until the turn state leaves PLAYING.
         // The FinishAttack of the attack in progress then cannot clear the new bonus.
         case StatBonusData.StatusType.BULLS_EYE:
            if (unit.attack != null && unit.turnState == TurnState.PLAYING) {
               DelayUtils.When(this, () => unit.turnState != TurnState.PLAYING, () => {
                  GainBullsEye(MathUtils.Round(buff.modifier.value));
               }, 0.1f, 1000);
               break;
            }
            GainBullsEye(MathUtils.Round(buff.modifier.value));
            break;
         case StatBonusData.StatusType.NEXT_ATTACK_STUNS:
            unit.nextAttackStuns = true;
            break;
      }
   }

   /// <summary>
   /// Applies every buff first, so the queued popups and the single FX play once for the whole
   /// list.
   /// </summary>
   public void Buff(List<StatBonusData> buffs, StatModifier.SourceType source, Unit unitSource = null) {
      buffs.ForEach(b => ApplyStatBonusData(b, source, unitSource));
      SpawnBuffFX();
      if (isAlly) {
         Managers.UI.hUD.UpdateStats();
      }
   }

   public void Buff(StatBonusData buff, StatModifier.SourceType source = StatModifier.SourceType.POWER, Unit unitSource = null) {
      ApplyStatBonusData(buff, source, unitSource);
      SpawnBuffFX();
      if (isAlly) {
         Managers.UI.hUD.UpdateStats();
      }
   }

   /// <summary>
   /// Shows queued popups oldest first until the queue is empty, pacing them through
   /// DelayUtils.While. Then it spawns the unit's buff FX if there is one.
   /// </summary>
   public void SpawnBuffFX() {
      if (!ListUtils.IsEmpty(waitingListFeedbacks)) {
         DelayUtils.While(this, () => waitingListFeedbacks.Count > 0, () => {
            TextFeedback.TextFeedbackParams feedback = waitingListFeedbacks[0];
            TextFeedback.NewBouncy().Init(this, feedback.text, feedback.color);
            waitingListFeedbacks.RemoveAt(0);
         }, 0.3f, null, 1000);
      }
      if (!data.BuffFX) return;
      Instantiate(data.BuffFX, _transform.position, Quaternion.identity, Managers.B.VFXHolder);
   }

   /// <summary>
   /// Clears the extra-turn flag first, so buffs applied later this turn get no extra turn. Then it
   /// decrements every non-null stat through DelayUtils.ForEach.
   /// </summary>
   public void DecrementTemporaryStats() {
      statBuffsShouldStayOneMoreTurn = false;
      DelayUtils.ForEach(ListUtils.NotNull(stats.stats), s => s.DecrementTemporary());
   }

   /// <summary>
   /// Adds a copy of the modifier to the stat. Player modifiers of type THIS_RUN are also recorded
   /// as ally team modifiers for the run. Feedback is blue for positive values ("+2"); zero or
   /// negative is red with its own sign ("-1").
   /// </summary>
   public void AddModifierStat(UnitStats.Name statName, StatModifier modifier, bool displayFeedback = false) {
      stats.GetStat(statName).Add(new StatModifier(modifier));
      if (modifier.duration <= 0) {
         modifier.duration = 1;
      }
      if (player != null && modifier.type == StatModifier.Type.THIS_RUN) {
         Managers.S.currentRun.temporaryStatModifiers.Add(new Save.TeamModifier(UnitData.Team.Ally, statName, modifier.value));
      }
      if (!displayFeedback) return;
      if (modifier.value > 0f) {
         waitingListFeedbacks.Add(new TextFeedback.TextFeedbackParams(string.Format("+{0}", modifier.value) + UnitStats.GetStatSymbol(statName), TextFeedback.Color.BLUE));
         return;
      }
      waitingListFeedbacks.Add(new TextFeedback.TextFeedbackParams(string.Format("{0}", modifier.value) + UnitStats.GetStatSymbol(statName), TextFeedback.Color.RED));
   }

   /// <summary>
   /// Removes only the first modifier with the same type, close value, source and source unit;
   /// duration is ignored. Two identical buffs need two calls.
   /// </summary>
   public void RemoveModifierStat(UnitStats.Name statName, StatModifier modifier) {
      ListUtils.RemoveFirst(stats.GetStat(statName).modifiers, m =>
         m.type == modifier.type
         && MathUtils.IsAbout(m.value, modifier.value)
         && modifier.source == m.source
         && modifier.unitSource == m.unitSource);
   }

   /// <summary>
   /// Empty and "base" both mean no resistance. Otherwise the resistance material parameter is
   /// enabled and its rune spawned, and an AI refreshes its info box.
   /// </summary>
   public void ApplyResistance(string newResistance) {
      if (newResistance == "") return;
      if (newResistance == "base") return;
      resistance = newResistance;
      DamageType damageType = Managers.U.data.damageData.GetDamageType(resistance);
      SetMaterialParam(damageType.resistanceMaterialParameterName, 1f);
      resistanceFX = Instantiate(damageType.resistanceRune, _transform.position, Quaternion.identity, feedbackHolder);
      if (ai != null) {
         ai?.infoBox?.SetForUpdate();
      }
   }

   /// <summary>
   /// Iterates a copy of the hazard list. Only dangerous hazards that trigger at turn start and
   /// cover this tile act on the unit, while every hazard's cloud turn counter is checked.
   /// </summary>
   public void CheckStartOfTurnHazard() {
      ListUtils.Clone(Managers.B.hazards).ForEach(h => {
         if (h != null && h.GetHazardAOE().Contains(tile) && h.triggerType == HazardTriggerType.TriggerOnStartTurnInside && h.isDangerous) {
            h.OnStartTurnInside(this);
         }
         if (h != null) {
            h.GetComponent<TemporaryEntity>()?.CheckCloudRemainingTurns();
         }
      });
   }

   /// <summary>
   /// Always reports the hero's stats, whatever unit it is called on, and returns an empty string
   /// when there is no hero. While the hero aims or attacks, precision adds the attack's bull's eye
   /// bonus and crit uses the attack's chance. Otherwise crit is the rounded stat plus the cached
   /// next-attack buff, clamped: 95 plus 10 gives 100%.
   /// </summary>
   public string GetCurrentStatValue(UnitStats.Name stat, System.IFormatProvider format = null) {
      Unit hero = Managers.HERO;
      if (hero == null) return "";
      bool aiming = hero.animState == AnimState.AIM || hero.animState == AnimState.ATTACK;
      int bullsEyeBonus = aiming && hero.attack != null ? hero.attack.bullsEyePrecisionBonus : 0;
      int critChance = MathUtils.Clamp(aiming && hero.attack != null
         ? hero.attack.critChance
         : MathUtils.Round(hero.stats.crit.value) + hero.player.cachedCritBuffNextAttack, 0, 100);

      // Base damage plus every pending next-attack bonus: 3 with fire 2 and poison 1 gives 6.
      float DamageWithBuffs() {
         if (hero.nextAttackDamageBuff == null) {
            return hero.stats.damage.value;
         }
         return hero.stats.damage.value + ListUtils.NotNull(hero.nextAttackDamageBuff).Sum(buff => buff.Value);
      }

      // With no format provider, values use F0 and percentages get a "%" suffix. A given provider
      // gets the bare number.
      if (format == null) {
         switch (stat) {
            case UnitStats.Name.MaxHealth: return hero.stats.maxHealth.value.ToString("F0");
            case UnitStats.Name.MoveSpeed: return hero.stats.moveSpeed.value.ToString("F0");
            case UnitStats.Name.Precision: return (hero.stats.precision.value + hero.bullsEyePrecisionBuff + bullsEyeBonus).ToString("F0") + "%";
            case UnitStats.Name.Damage: return DamageWithBuffs().ToString("F0");
            case UnitStats.Name.Evasion: return hero.stats.evasion.value.ToString("F0") + "%";
            case UnitStats.Name.Crit: return critChance.ToString("F0") + "%";
            default: return "";
         }
      }
      switch (stat) {
         case UnitStats.Name.MaxHealth: return hero.stats.maxHealth.value.ToString(format);
         case UnitStats.Name.MoveSpeed: return hero.stats.moveSpeed.value.ToString(format);
         case UnitStats.Name.Precision: return (hero.stats.precision.value + hero.bullsEyePrecisionBuff + bullsEyeBonus).ToString(format);
         case UnitStats.Name.Damage: return DamageWithBuffs().ToString(format);
         case UnitStats.Name.Evasion: return hero.stats.evasion.value.ToString(format);
         case UnitStats.Name.Crit: return critChance.ToString(format);
         default: return "";
      }
   }

   private Tile NextTile() {
      return cachedPath.FirstOrDefault();
   }

   /// <summary>
   /// The final tile uses coverPos, where SetTile places the unit; intermediate tiles use walkPos.
   /// An empty path gives the world origin.
   /// </summary>
   private Vector3 NextTilePos() {
      switch (cachedPath.Count) {
         case 0: return Vector3.zero;
         case 1: return NextTile().coverPos;
         default: return NextTile().walkPos;
      }
   }

   private bool KeepRunning() {
      return cachedPath.Any(t => t != null);
   }

   /// <summary>
   /// Each walkable path ends at its destination, so the tiles in range are the last tiles of every
   /// path.
   /// </summary>
   public void UpdatePossiblePaths() {
      possiblePaths = Pathfinding.WalkablePathsInRange(this);
      tilesInWalkRange = possiblePaths.Select(PathfindingUtils.Destination).ToList();
   }

   /// <summary>
   /// A non-forced move is accepted only while waiting for input; otherwise the turn simply ends.
   /// The path is deduplicated and starts with the current tile. CheckPathNextTile then drives a
   /// loop of MoveToNextTile, MidPathToNextTile and CheckPathNextTile for each tile.
   /// </summary>
   public void MoveAlongPath(List<Tile> path, bool force = false) {
      if (!force && turnState != TurnState.AWAITING_INPUTS) {
         FinishTurn(false);
         return;
      }
      forcedMove = force;
      SetTurnState(TurnState.PLAYING);
      OnStartMovement.Invoke();
      cachedPath = ListUtils.Clone(path.Distinct());
      // For the path [A fog, B fog, C, D] the first visible tile is at index 2. The unit jumps to
      // B and keeps [B, C, D]. If the whole path is fogged, it jumps to the last tile and keeps
      // only that one, which ends the move.
      if (isEnemy && (PathfindingUtils.Origin(cachedPath)?.isInFog ?? false)) {
         // skip the part of the path hidden in the fog
         Tile firstVisibleTile = cachedPath.FirstOrDefault(t => t?.isInFog == false);
         int lastHiddenIndex = (firstVisibleTile == null ? cachedPath.Count : cachedPath.IndexOf(firstVisibleTile)) - 1;
         SetVisible(firstVisibleTile != null, false);
         SetTile(cachedPath[lastHiddenIndex]);
         cachedPath = cachedPath.Skip(lastHiddenIndex).ToList();
      }
      // A failed run animation is only recorded; the movement still goes on.
      if (!SetAnimState(AnimState.RUN)) {
         crashContext = "Run: could not start anim";
      }
      LookTowards(PathfindingUtils.Origin(cachedPath));
      // The first call pops the current tile, then starts walking toward the next one.
      CheckPathNextTile();
   }

   /// <summary>
   /// The first half of each step uses the floor speed of the tile being left. MidPathToNextTile
   /// switches to the next tile's floor for the second half.
   /// </summary>
   private void MoveToNextTile() {
      Tile nextTile = NextTile();
      TileBuilder.Floor floor = tile?.builder?.floor ?? TileBuilder.Floor.Ground;
      float speedMultiplier = Managers.B.data.floorDatas[floor].moveSpeedMultiplier;
      SetRunSpeed(speedMultiplier);
      UpdateMudFX(tile);
      if (isAlly && Managers.B.freeMove) {
         UpdatePossiblePaths();
      }
      if (player) {
         player.SetCurrentPathHighlight(!Managers.B.freeMove);
      }
      // For an AI, a remaining path wholly in fog is skipped by jumping to its end. Stepping from
      // fog toward a visible tile reveals the unit. Stepping into fog from a visible tile hides
      // it.
      if (ai) {
         if (cachedPath.All(t => t.isInFog)) {
            SetTile(PathfindingUtils.Destination(cachedPath));
            cachedPath.Clear();
            OnPathEnd(forcedMove);
            return;
         }
         if (tile.isInFog) {
            if (nextTile?.isInFog == false) {
               SetVisible(true, false);
               SetAnimState(AnimState.RUN);
            } else if (!previousTile.isInFog) {
               SetVisible(false, false);
            }
         }
      }
      LookTowards(nextTile);
      // Duration is distance over speed: 0.5 units at visualsSpeed 4, floor multiplier 1 and bonus
      // 1 takes 0.125 seconds.
      Vector3 halfway = Vector3Utils.VectorTo(_transform.position, NextTilePos()) / 2f;
      float speed = data.visualsSpeed * speedMultiplier * GetMoveVisualsBonusPercent();
      float duration = halfway.magnitude / speed;
      TweenXtensions.Then(TweenXtensions.MoveBy(_transform, halfway, duration, Style.Linear), MidPathToNextTile);
   }

   /// <summary>
   /// Finishes the step over the remaining distance at the entered tile's floor speed, then checks
   /// the path again.
   /// </summary>
   private void MidPathToNextTile() {
      Tile nextTile = NextTile();
      TileBuilder.Floor floor = nextTile?.builder?.floor ?? TileBuilder.Floor.Ground;
      float speedMultiplier = Managers.B.data.floorDatas[floor].moveSpeedMultiplier;
      SetRunSpeed(speedMultiplier);
      UpdateMudFX(nextTile);
      Vector3 remaining = Vector3Utils.VectorTo(_transform.position, NextTilePos());
      if (Vector3Utils.IsNan(remaining)) return;
      float speed = data.visualsSpeed * speedMultiplier * GetMoveVisualsBonusPercent();
      float duration = remaining.magnitude / speed;
      TweenXtensions.Then(TweenXtensions.MoveBy(_transform, remaining, duration, Style.Linear), CheckPathNextTile);
   }

   /// <summary>
   /// Half the relative stat bonus, plus 1. A base speed of 4 with a current value of 6 gives 1 +
   /// 0.5 × 0.5 = 1.25. Free move uses a fixed bonus instead.
   /// </summary>
   public float GetMoveVisualsBonusPercent() {
      float bonus = Managers.B.freeMove ? Managers.B.data.freeMoveVisualsSpeedBonus : moveSpeed.value - moveSpeed.baseValue;
      return MathUtils.Plus(MathUtils.Times(bonus / moveSpeed.baseValue, 0.5f), 1f);
   }

   /// <summary>
   /// Stops on an empty path, when only the current tile is left, on a null head, or on a tile set
   /// to sink. Otherwise it occupies the head, pops it, and goes on while any non-null tile
   /// remains.
   /// </summary>
   private void CheckPathNextTile() {
      if (ListUtils.IsEmpty(cachedPath)
         || (cachedPath.Count == 1 && cachedPath[0] == tile)
         || cachedPath[0] == null
         || cachedPath[0].setForSink) {
         cachedPath.Clear();
         OnPathEnd(forcedMove);
         return;
      }
      SetTile(NextTile());
      cachedPath.RemoveAt(0);
      if (KeepRunning()) {
         MoveToNextTile();
         return;
      }
      OnPathEnd(forcedMove);
   }

   /// <summary>
   /// Returns to idle, refreshes reachable paths and see-behind, then usually ends the turn. The
   /// turn stays open only in the case the conditions below leave out.
   /// </summary>
   private void OnPathEnd(bool force = false) {
      if (animState == AnimState.RUN) {
         SetAnimState(AnimState.IDLE);
      }
      OnFinishMovement.Invoke();
      UpdatePossiblePaths();
      if (isVisible) {
         TileUtils.UpdateSeebehind();
      }
      ITurnBaseEntity nextEntity = Managers.U.GetNextPlayingEntity();
      if (ai?.isDigging != true
         || (nextEntity is Unit nextUnit && nextUnit != Managers.HERO
            && ListUtils.None(data.overrideDelayForAction, d => d.action == UnitControllerAI.Action.Attack && d.delay == 1))
         || !unit.isVisible) {
         FinishTurn(force);
         return;
      }
      crashContext = "Did not finish turn on move end, should be ending when finishing digging";
   }

   /// <summary>
   /// Ignores a null tile and negative health. It frees the old tile only if it holds this unit. An
   /// occupied target is logged and then overwritten. previousTile is updated before tile.
   /// </summary>
   public void SetTile(Tile newTile) {
      if (newTile == null) return;
      if (GetCurrentHealth() < 0) return;
      if (tile != null && tile.unit != null && tile.unit == this) {
         tile.entity = null;
      }
      if (newTile.entity != null) {
         Debug.LogError(newTile + " has an entity " + newTile.entity + " on hit when we tried to assign it to " + unit.name);
      }
      newTile.entity = this;
      _transform.position = newTile.coverPos;
      previousTile = tile;
      tile = newTile;
      UpdateMudFX(newTile);
      UpdateCoverAnim();
      Managers.B.UpdateCoverFeedbacks();
      OnReachNewTile.Invoke();
   }

   /// <summary>
   /// Mud particles play only on difficult floor.
   /// </summary>
   public void UpdateMudFX(Tile closestTile) {
      if (closestTile == null) return;
      if (closestTile.builder.floor == TileBuilder.Floor.Difficult) {
         mudFX.Play();
         return;
      }
      mudFX.Stop();
   }

   /// <summary>
   /// Turns the body about the vertical axis toward the other tile. Units that cannot rotate, and
   /// the null or same-tile cases, do nothing.
   /// </summary>
   public void LookTowards(Tile other) {
      if (data.cannotRotate) return;
      if (other == null || body == null || other == tile || tile == null) return;
      body.rotation = Quaternion.LookRotation(other.worldPos - tile.worldPos, Vector3.up);
   }

   /// <summary>
   /// Computes hits, then clears next-attack buffs; UpdateHits runs before the clear and still sees
   /// them. It snapshots the hits, picks the hit tile, fires the start events, and starts the
   /// attack animation.
   /// </summary>
   public void StartAttack(bool forceMiss = false) {
      crashContext = "Started attack";
      if (attack == null) {
         Debug.LogError("attack was null when attacking!!");
         return;
      }
      previousAttackTarget = attack.intendedMainTarget;
      currentTurnAttackCount++;
      attack.UpdateHits(false);
      nextAttackDamageBuff.Clear();
      currentNextAttackBuffSources.Clear();
      // A forced miss turns every computed entity hit into a miss; cover hits are left alone.
      if (forceMiss) {
         attack.entityHits.ForEach(h => h.result = Attack.HitResult.Missed);
      }
      SetTurnState(TurnState.PLAYING);
      LookTowards(attack.projectileDestination);
      cachedEntityHits = ListUtils.Clone(attack.entityHits);
      cachedCoverHits = ListUtils.Clone(attack.coverHits);
      // A cover hit takes precedence over entity hits for the cached tile.
      if (attack.coverHits.Any()) {
         cachedHitTile = cachedCoverHits.FirstOrDefault().target;
      } else if (attack.entityHits.Any()) {
         cachedHitTile = attack.entityHits.FirstOrDefault().target.GetTile();
      } else {
         cachedHitTile = null;
      }
      if (currentAttackID == 0) {
         OnAttackStart.Invoke(attack);
      } else {
         OnAlternativeAttackStart.Invoke(attack);
      }
      if (attack.hasAnyConditionalBonus) {
         OnBuffedAttackStart.Invoke(attack);
      }
      if (attack.flankingBonus) {
         OnFlankingAttackStart.Invoke(attack);
      }
      if (attack.interruptBonus) {
         OnInterruptingAttackStart.Invoke(attack);
      }
      crashContext = "Started attack anim";
      // When no animation starts, the attack event is run directly so the attack still resolves.
      if (!SetAnimState(AnimState.ATTACK)) {
         crashContext = "Attack: could not start anim";
         AttackAnimEvent();
      }
      if (!unit.bullsEye) {
         unit.StopBullsEyeFeedbacks();
      }
   }

   /// <summary>
   /// A follow-up hit with no animation. Player hits are re-aimed at the previous target's tile.
   /// The hit roll is redrawn from 0 to 99, the hits are recomputed, and the attack goes straight
   /// to the projectile or impact step.
   /// </summary>
   public void StartFollowingAttack(bool forceMiss = false) {
      currentTurnAttackCount++;
      if (previousAttackTarget != null) {
         attack.intendedMainTarget = previousAttackTarget;
         if (player) {
            attack.destinations = ListUtils.ToSingletonList(previousAttackTarget.GetTile());
         }
      }
      attack.rng = RandomUtils.Random(this, 0, 99);
      attack.entityHits.Clear();
      attack.coverHits.Clear();
      attack.UpdateHits(false);
      cachedEntityHits = ListUtils.Clone(attack.entityHits);
      cachedCoverHits = ListUtils.Clone(attack.coverHits);
      nextAttackDamageBuff.Clear();
      currentNextAttackBuffSources.Clear();
      if (currentAttackID == 0) {
         OnAttackStart.Invoke(attack);
      } else {
         OnAlternativeAttackStart.Invoke(attack);
      }
      if (attack.hasAnyConditionalBonus) {
         OnBuffedAttackStart.Invoke(attack);
      }
      if (attack.flankingBonus) {
         OnFlankingAttackStart.Invoke(attack);
      }
      if (attack.interruptBonus) {
         OnInterruptingAttackStart.Invoke(attack);
      }
      AttackSendProjectileOrImpact();
   }

   /// <summary>
   /// Called by the attack animation's event, or by FinishAnim when no animation plays. It returns
   /// the animator to idle, then resolves the attack.
   /// </summary>
   public void AttackAnimEvent() {
      finishedCurrentAnimCallbacks = true;
      crashContext = "Received attack anim event";
      if (animState == AnimState.ATTACK) {
         SetAnimState(AnimState.IDLE);
      }
      AttackSendProjectileOrImpact();
   }

   /// <summary>
   /// A missing attack just finishes. Attacks that only spawn a hazard skip the no-hit and flanking
   /// branches. Attacks that hit nothing fire or miss, send a try event with null, and finish once
   /// the animation is idle or the unit is hidden. Flanking uses its own projectile. Everything
   /// else resolves in melee at once or through the unit's projectile.
   /// </summary>
   private void AttackSendProjectileOrImpact() {
      if (attack == null) {
         FinishAttack();
         return;
      }
      if (currentAttackID == 0) {
         if (currentTurnAttackCount > 1) {
            OnAttack2AnimEvent.Invoke();
         } else {
            OnAttackAnimEvent.Invoke();
         }
      } else {
         OnAlternativeAttackAnimEvent.Invoke();
      }

      if (!attack.attackOnlySpawnsHazard) {
         if (attack.noHits) {
            if (HasProjectile()) {
               ShootProjectile(false);
            } else {
               AttackMiss();
            }
            if (currentAttackID == 0) {
               OnAttackTry.Invoke(null);
            } else {
               OnAlternativeAttackTry.Invoke(null);
            }
            crashContext = "No target : Waiting for attack anim to finish";
            DelayUtils.When(Managers.L, () => animState == AnimState.IDLE || !isVisible, FinishAttack, 0.1f, 1000);
            return;
         }
         if (attack.flankingBonus && Managers.U.powerData.flankingProjectilePrefab != null) {
            if (player != null) {
               PowerUtilsPlayer.DeactivateSpearInstantly(player);
            }
            ShootProjectile(attack.isSuccessful, Managers.U.powerData.flankingProjectilePrefab);
            return;
         }
      }

      if (!HasProjectile()) {
         if (attack.isSuccessful) {
            AttackSuccess();
         } else {
            AttackMiss();
         }
         TryAttackImpact();
         return;
      }
      ShootProjectile(attack.isSuccessful);
   }

   /// <summary>
   /// Enemies only: runs their stat buff or invocation once the cast animation's event fires. Other
   /// units only invoke OnCastImpact.
   /// </summary>
   public void CastAnimEvent() {
      finishedCurrentAnimCallbacks = true;
      OnCastImpact.Invoke();
      if (!isEnemy) return;
      SetTurnState(TurnState.PLAYING);
      switch (ai.behavior.castType) {
         case AIBehavior.CastType.Buff:
            ai.StatBuffAction();
            break;
         case AIBehavior.CastType.Invoc:
            ai.CastInvoc();
            break;
      }
   }

   public void FinishCast() {
      if (animState == AnimState.CAST) {
         SetAnimState(AnimState.IDLE);
      }
      FinishTurn(false);
   }

   /// <summary>
   /// When weapons are disabled, players never use a projectile. An AI with fixed turn sequences
   /// can override the use per action. All other units use one when data has a projectile prefab.
   /// </summary>
   public bool HasProjectile() {
      if (player != null) {
         if (!Managers.L.data.enableWeapons) {
            return false;
         }
         return player.weaponVisuals?.shootProjectile == true;
      }
      if (unit.data.hasFixedTurnSequences) {
         UnitData.ActionDelay currentAction = ai.GetCurrentActionInSequence();
         if (currentAction.overrideDefaultParameters) {
            return currentAction.useProjectile;
         }
      }
      return data.projectilePrefab != null;
   }

   public Projectile GetProjectile() {
      if (player != null && Managers.L.data.enableWeapons) {
         return player.weaponVisuals.projectilePrefab;
      }
      if (ai != null && unit.data.hasFixedTurnSequences
         && ai.GetCurrentActionInSequence().overrideDefaultParameters
         && ai.GetCurrentActionInSequence().useProjectile) {
         return ai.GetCurrentActionInSequence().overriddenProjectile;
      }
      return data.projectilePrefab;
   }

   /// <summary>
   /// AI units use the second gun point only when a fixed-sequence action asks for it. Players fire
   /// from the weapon placeholder when weapons are enabled, else from the spear or the gun point.
   /// </summary>
   public Vector3 GetProjectileOrigin(Projectile projectilePrefab) {
      if (player == null) {
         if (!data.hasFixedTurnSequences) {
            return gunPos;
         }
         UnitData.ActionDelay currentAction = ai.GetCurrentActionInSequence();
         if (currentAction.overrideDefaultParameters && currentAction.useGunPosition2) {
            return gunPos2;
         }
         return gunPos;
      }
      if (Managers.L.data.enableWeapons) {
         return player.weaponVisuals.projectilePlaceholder.position;
      }
      return projectilePrefab.origin == Projectile.ProjectileOrigin.Spear ? player.spearPos : gunPos;
   }

   public void ShootProjectile(bool succeed) {
      ShootProjectile(succeed, GetProjectile());
   }

   /// <summary>
   /// A missed straight shot with cover in the way flies to the first cover tile. Otherwise it
   /// flies to the projectile destination, or to the intended target's tile as a fallback. On
   /// impact the success or miss hook runs first, then TryAttackImpact, in the order the listeners
   /// were added.
   /// </summary>
   public void ShootProjectile(bool succeed, Projectile projectile) {
      crashContext = "Sent projectile";
      Vector3 origin = GetProjectileOrigin(projectile);
      if (Vector3Utils.IsNan(origin)) {
         origin = _transform.position;
      }
      Projectile spawnedProjectile = Instantiate(projectile, origin, Quaternion.identity, _transform);
      Tile destination;
      if (!succeed && !projectile.curved && !ListUtils.IsEmpty(attack.coverHits)) {
         destination = attack?.coverHits?.FirstOrDefault()?.target;
      } else {
         destination = attack?.projectileDestination;
      }
      if (destination == null) {
         destination = attack?.intendedMainTarget?.GetTile();
      }
      spawnedProjectile.FireAt(destination, succeed);
      spawnedProjectile.OnImpactTry.AddListener(() => {
         if (succeed) {
            AttackSuccess();
            return;
         }
         AttackMiss();
      });
      spawnedProjectile.OnImpactTry.AddListener(TryAttackImpact);
   }

   /// <summary>
   /// Same choice as GetProjectileOrigin, but a player without weapons always gets the gun point.
   /// </summary>
   public Vector3 GetCurrentGunPos() {
      if (player == null) {
         if (!data.hasFixedTurnSequences) {
            return gunPos;
         }
         UnitData.ActionDelay currentAction = ai.GetCurrentActionInSequence();
         if (currentAction.overrideDefaultParameters && currentAction.useGunPosition2) {
            return gunPos2;
         }
         return gunPos;
      }
      if (Managers.L.data.enableWeapons) {
         return player.weaponVisuals.projectilePlaceholder.position;
      }
      return gunPos;
   }

   public void AttackSuccess() {
      if (player) {
         PowerUtilsPlayer.OnAttackSuccess();
      }
   }

   public void AttackMiss() {
      if (player) {
         PowerUtilsPlayer.OnAttackMiss();
      }
   }

   /// <summary>
   /// Runs once per melee resolution or projectile impact. DelayedAOE attacks spawn their hazard or
   /// destructible at the destination, setting it off at once when the target stands there. Other
   /// attacks resolve all cached hits on the first impact, wait until every shot has landed, then
   /// finish once no hits or projectiles remain.
   /// </summary>
   public void TryAttackImpact() {
      crashContext = "TryAttackImpact";
      currentTurnProjectileAttackFinished++;
      if (attack == null) {
         FinishAttack();
         return;
      }
      attack.darknessTouched?.ForEach(d => d.Dissipate());
      if (unit.currentAttackData?.attackMode == AIBehavior.AttackMode.AOE
         && cachedEntityHits.All(e => e.target != attack.intendedMainTarget)) {
         (attack.intendedMainTarget as Unit)?.OnTakeDamageMiss.Invoke(unit);
      }
      // Players have no attack data, so they always count as single-shot with all shots landed.
      // With shootCount 3, the first two impacts return early and the third goes on.
      bool singleShot = currentAttackData == null || currentAttackData.shootCount <= 1;
      bool allShotsLanded = currentAttackData == null || currentTurnProjectileAttackFinished >= currentAttackData.shootCount;

      if (unit.currentAttackData?.attackMode == AIBehavior.AttackMode.DelayedAOE) {
         GameObject impactPrefab = unit.currentAttackData.spawnHazardOnProjectileImpact;
         bool hitsTargetDirectly = unit.currentAttackData.ifHitsUnitExplodesDirectly && attack.intendedMainTarget.GetTile() == attack.projectileDestination;
         if (impactPrefab.GetComponent<Hazard>() != null) {
            Hazard hazard = Instantiate(impactPrefab, attack.projectileDestination.transform.position, Quaternion.identity, Managers.B.interactiblesHolder).GetComponent<Hazard>();
            hazard.Initialize();
            if (hitsTargetDirectly) {
               hazard.StartHazard();
            } else {
               hazard.ActivateHazard();
            }
            // Releases the tile reservation for the hazard. TriggerDeath releases it instead if
            // the attacker dies before impact.
            attack.projectileDestination.targetedByAHazard -= 1;
         } else if (impactPrefab.GetComponent<DestructibleObject>() != null) {
            DestructibleObject destructible = Instantiate(impactPrefab, attack.projectileDestination.transform.position, Quaternion.identity, Managers.B.interactiblesHolder).GetComponent<DestructibleObject>();
            if (hitsTargetDirectly) {
               destructible.initialized = true;
               destructible.tile = attack.projectileDestination;
               destructible.DeathImpact(null, 0f);
            } else {
               destructible.SetTile(attack.projectileDestination);
            }
            attack.projectileDestination.targetedByAHazard -= 1;
         }
         DelayUtils.Wait(this, 0.1f, FinishAttack);
         return;
      }

      if (attack.noHits && singleShot) {
         FinishAttack();
         return;
      }
      cachedEntityHits.ForEach(h => TryAttackElementImpact(h, attack));
      cachedCoverHits.ForEach(h => TryAttackElementImpact(h, attack));
      cachedEntityHits.Clear();
      cachedCoverHits.Clear();
      crashContext = "TryAttackImpact: waiting for all hits or projectiles to process";
      // Earlier impacts stop here; only the last shot schedules FinishAttack.
      if (!allShotsLanded) return;
      if (unit.currentAttackData?.dieWhenAttacking ?? false) {
         FinishAttack();
         return;
      }
      DelayUtils.When(this, () => (attack == null || attack.noHits) && !(sentProjectiles > 0), FinishAttack, 0.1f, 1000);
   }

   /// <summary>
   /// A successful cover hit applies its impact; any other result shows the miss text. The hit is
   /// then completed on the unit's current attack.
   /// </summary>
   public void TryAttackElementImpact(Attack.CoverHit hit, Attack inAttack = null) {
      if (hit.result == Attack.HitResult.Successful) {
         hit.Impact();
      } else {
         TextFeedback.NewTransient(0.75f).Init(hit.target, Managers.U.data.missFeedbackText.GetLocalizedString(), TextFeedback.Color.WHITE);
      }
      attack.CompleteHit(hit);
   }

   /// <summary>
   /// Try events fire only for real attacks. Undamageable targets, and targets not physically on
   /// their tile that this damage cannot reach, are completed at once. A successful hit with damage
   /// on a protected target uses up the protection and becomes a Protected result.
   /// </summary>
   public void TryAttackElementImpact(Attack.EntityHit hit, Attack inAttack = null) {
      if (inAttack != null) {
         if (currentAttackID == 0) {
            OnAttackTry.Invoke(hit);
         } else {
            OnAlternativeAttackTry.Invoke(hit);
         }
      }
      if (hit.target.GetUndamageable()) {
         inAttack?.CompleteHit(hit);
         return;
      }
      if (hit.target.GetPhysicallyNotOnTile() && !AttackUtils.DamageHitsIfNotPhysicallyOnTile(hit)) {
         inAttack?.CompleteHit(hit);
         return;
      }
      if (inAttack != null) {
         ElementTouch(hit, inAttack);
      }
      (hit.target as Unit)?.OnTakeDamageTry.Invoke();
      bool protectionWasIceShield = false;
      if (hit.target.GetProtected() && hit.totalDamage > 0 && hit.result == Attack.HitResult.Successful) {
         protectionWasIceShield = (hit.target as Unit)?.isIceShielded ?? false;
         hit.target.SetProtection(false);
         hit.result = Attack.HitResult.Protected;
      }
      if (hit.result == Attack.HitResult.Successful) {
         AttackElementImpact(hit, inAttack);
      } else if (hit.result == Attack.HitResult.Protected) {
         HitOnProtected(hit, inAttack, protectionWasIceShield);
      } else {
         HitMiss(hit, inAttack);
      }
      if (inAttack != null) {
         AfterElementTouch(hit, inAttack);
      }
      (hit.target as Unit)?.LookTowards((Tile)this);
   }

   /// <summary>
   /// Records this unit as the target's attacker so the target's hurt or death completion can
   /// complete the hit. It then fires the impact events and applies the damage.
   /// </summary>
   public void AttackElementImpact(Attack.EntityHit hit, Attack inAttack = null) {
      if (hit.target is Unit && inAttack != null) {
         (hit.target as Unit).currentAttacker = this;
      }
      if (hit.target is DestructibleObject && inAttack != null) {
         (hit.target as DestructibleObject).currentAttacker = this;
      }
      if (inAttack != null) {
         if (currentAttackID == 0) {
            if (currentTurnAttackCount > 1) {
               OnAttack2Impact.Invoke(hit);
            } else {
               OnAttackImpact.Invoke(hit);
            }
         } else {
            OnAlternativeAttackImpact.Invoke(hit);
         }
      }
      ElementDamage(hit, inAttack);
      if (hit.isCrit) {
         OnCritAttackImpact.Invoke(hit);
      }
      hit.target.TakeAttackDamage(hit, inAttack);
   }

   /// <summary>
   /// Completion waits delayAfterMiss, so the miss text can show before the attack moves on. The
   /// text is skipped while a cover warning is displayed.
   /// </summary>
   public void HitMiss(Attack.EntityHit hit, Attack inAttack = null) {
      OnAttackMiss.Invoke(hit);
      if (hit.result == Attack.HitResult.Dodged) {
         ((Unit)hit.target)?.OnDodge.Invoke(hit);
      }
      (hit.target as Unit)?.OnTakeDamageMiss.Invoke(unit);
      if (Managers.UI.coverWarning == null) {
         TextFeedback.NewTransient(0.75f).Init(hit.target, Managers.U.data.missFeedbackText.GetLocalizedString(), TextFeedback.Color.WHITE);
      }
      if (inAttack != null) {
         DelayUtils.Wait(this, Managers.U.data.delayAfterMiss, () => inAttack.CompleteHit(hit));
      }
   }

   /// <summary>
   /// A shield broken by ice shows a blue ice icon; other protection shows yellow. Completion is
   /// delayed like a miss.
   /// </summary>
   public void HitOnProtected(Attack.EntityHit hit, Attack inAttack = null, bool protectionWasIceShield = false) {
      OnAttackOnProtected.Invoke(hit);
      if (protectionWasIceShield) {
         TextFeedback.NewBouncy().Init(hit.target, Utils.iconIceShield + Managers.U.data.blockedFeedbackText.GetLocalizedString(), TextFeedback.Color.BLUE);
      } else {
         TextFeedback.NewBouncy().Init(hit.target, Utils.iconProtected + Managers.U.data.blockedFeedbackText.GetLocalizedString(), TextFeedback.Color.YELLOW);
      }
      if (inAttack != null) {
         DelayUtils.Wait(this, Managers.U.data.delayAfterMiss, () => inAttack.CompleteHit(hit));
      }
   }

   public void ElementTouch(Attack.EntityHit hit, Attack inAttack = null) {
      if (player != null) {
         PowerUtilsPlayer.OnElementTouch(hit);
      }
   }

   public void ElementDamage(Attack.EntityHit hit, Attack inAttack = null) {
      if (player != null) {
         PowerUtilsPlayer.OnElementDamage(hit);
      }
   }

   /// <summary>
   /// Players get their own element hook first. The generic hook runs for every attacker.
   /// </summary>
   public void AfterElementTouch(Attack.EntityHit hit, Attack inAttack = null) {
      if (player != null) {
         PowerUtilsPlayer.AfterPlayerElementTouch(hit);
      }
      PowerUtilsPlayer.AfterElementTouch(this, hit);
   }

   /// <summary>
   /// Ignored once the attack is finished. It clears per-attack buffs and runs the after-try and
   /// success hooks. Unfinished players schedule a follow-up after 0.2 seconds. When all hits are
   /// done, it waits for waitingTriggers to reach zero and ends the turn. With
   /// multipleAttackHitCount 2 the first call starts a follow-up and the second finishes.
   /// </summary>
   public void FinishAttack() {
      if (currentAttackFinished) return;
      if (unit.currentAttackData?.dieWhenAttacking ?? false) {
         TriggerDeath(0f, false);
      }
      attackCountThisCombat++;
      nextAttackStuns = false;
      DecrementBullsEye();
      if (attack != null) {
         AfterAttackTry();
         if (attack.isSuccessful) {
            AfterAttackSuccess();
         }
      }
      bool allAttacksDone;
      if (player != null) {
         // AI units without a projectile count swings; AI units with one count landed impacts.
         allAttacksDone = currentTurnAttackCount >= player.multipleAttackHitCount;
      } else if (data.projectilePrefab == null) {
         allAttacksDone = currentTurnAttackCount >= currentAttackData.shootCount;
      } else {
         allAttacksDone = currentTurnProjectileAttackFinished >= currentAttackData.shootCount;
      }
      if (!allAttacksDone) {
         if (player) {
            DelayUtils.Wait(this, 0.2f, () => StartFollowingAttack(false));
         }
         return;
      }
      crashContext = "Waiting for triggers";
      DelayUtils.When(this, () => waitingTriggers == 0, () => {
         currentAttackFinished = true;
         attack = null;
         FinishTurn(false);
      }, 0.1f, 1000);
   }

   /// <summary>
   /// The trigger holds the stun checks that TakeAttackDamage registered for each target, so stuns
   /// apply only after the whole attack has succeeded.
   /// </summary>
   public void AfterAttackSuccess() {
      attack.afterAttackSuccessCallbackTrigger.Invoke();
      if (player != null) {
         PowerUtilsPlayer.AfterAttackSuccess(attack.mainTarget?.GetTile() ?? attack.projectileDestination);
      }
   }

   public void AfterAttackTry() {
      if (player != null) {
         PowerUtilsPlayer.AfterAttackTry(attack.mainTarget?.GetTile() ?? attack.projectileDestination);
      }
   }

   /// <summary>
   /// Runs on the hit target. Only AI targets can be stunned. The stunned-on-impact feedback needs
   /// the target alive, and a player attacker is marked as having interrupted this turn.
   /// </summary>
   public void CheckStunAfterAttackSuccess(Attack.EntityHit hit) {
      if (!hit.willStunOnHit) return;
      bool stunned = ai != null && EnemyUtils.TryStun(ai);
      if (stunned) {
         if (ai.unit.currentHealth > 0) {
            AttackUtils.OnStunnedOnImpact(this, hit);
         }
         if (hit.attacker?.player != null) {
            hit.attacker.player.hasInterruptedThisTurn = true;
         }
      }
   }

   /// <summary>
   /// Queues a stun check on the attack, spawns crit and per-type impact VFX, and applies damage
   /// with staggered popups. It may then spawn bones or set off a queued self-AOE. Last come the
   /// source and direction events and the crit and resistance texts.
   /// </summary>
   public void TakeAttackDamage(Attack.EntityHit hit, Attack inAttack = null) {
      if (inAttack != null) {
         inAttack.afterAttackSuccessCallbackTrigger += () => CheckStunAfterAttackSuccess(hit);
      }
      if (hit.isCrit) {
         Instantiate(Managers.U.powerData.criticsFXHit, chest, Quaternion.identity, Managers.B.VFXHolder);
      }
      List<string> takenDamageTypes = new List<string>();
      hit.damages.ForEach(d => ListUtils.AddUnique(takenDamageTypes, d.damageType));
      DelayUtils.ForEach(takenDamageTypes, t => {
         DamageType damageType = Managers.U.data.damageData.GetDamageType(t);
         if (damageType.impactVFX != null) {
            Instantiate(damageType.impactVFX, chest + Vector3Utils.RandomInsideSphere(this, 0.2f), Quaternion.identity, Managers.B.VFXHolder);
         }
      }, Managers.U, 0.1f, null);

      // Takes at most 1 damage, from the first entry only: fire 3 plus poison 2 becomes 1 damage,
      // and a zero entry stays 0.
      if (data.takeOnlyOneDamageWhenHurt) {
         Attack.EntityHit.Damage firstDamage = hit.damages.FirstOrDefault();
         TakeDamage(System.Math.Min(firstDamage.ComputeDamage(hit.attacker), 1), firstDamage.source, hit.attacker);
         string damageText = System.Math.Min(firstDamage.ComputeDamage(hit.attacker), 1).ToString();
         if (firstDamage.damageType == "poison") {
            damageText = Utils.iconPoison + damageText;
         }
         if (firstDamage.ComputeDamage(hit.attacker) > 0) {
            TextFeedback.NewBouncy().Init(tile, damageText, Managers.U.data.damageData.GetDamageType(firstDamage.damageType).damageFeedbackColor);
         }
      } else {
         hit.damages.ForEach(d => TakeDamage(d.ComputeDamage(hit.attacker), d.source, hit.attacker));
         DelayUtils.ForEach(hit.damages, d => {
            string damageText = d.ComputeDamage(hit.attacker).ToString();
            if (d.damageType == "poison") {
               damageText = Utils.iconPoison + damageText;
            }
            if (d.ComputeDamage(hit.attacker) > 0) {
               TextFeedback.NewBouncy().Init(tile, damageText, Managers.U.data.damageData.GetDamageType(d.damageType).damageFeedbackColor);
            }
         }, this, 0.25f, null);
      }

      if (ai && data.spawnBonesOnHit && currentHealth > 0) {
         for (int i = 0; i < data.onHitBonesNumber; i++) {
            // Counted again on each loop: with a bomber limit of 2, one bomber member plus one
            // bomber bones reaches the limit, so bombers are left out. A negative limit never
            // leaves them out.
            int bomberCount = ai.squad == null ? 0
               : ai.squad.squadMembers.Count(u => u.data.behavior.pattern == AIPatternMaker.Pattern.Bomber)
                 + ListUtils.NotNull(ai.squad.bones).Count(b => b?.unit?.data.behavior.pattern == AIPatternMaker.Pattern.Bomber);
            bool ignoreBombers = ai.squad != null && ai.squad.bomberLimit >= 0 && !(bomberCount < ai.squad.bomberLimit);
            List<Unit> candidates = data.onHitBonesUnitsPrefab
               .Where(u => !ignoreBombers || u.data.behavior.pattern != AIPatternMaker.Pattern.Bomber)
               .ToList();
            // With no candidates left the remaining bones are skipped.
            if (ListUtils.IsEmpty(candidates)) {
               break;
            }
            SpawnBonesOnHit(ListUtils.Random(candidates));
         }
      }

      // An AI whose queued attack has this flag sets off its own AOE at its position when damaged.
      // The attack is cancelled and the next turn becomes a skip with no delay.
      if (ai && ai.nextTurnAction == UnitControllerAI.Action.Attack && ai.playNextTurn && currentAttackData.onDamagedActivateAOEOnThemselves) {
         GameObject impactPrefab = unit.currentAttackData.spawnHazardOnProjectileImpact;
         if (impactPrefab.GetComponent<Hazard>() != null) {
            Hazard hazard = Instantiate(impactPrefab, transform.position, Quaternion.identity, Managers.B.interactiblesHolder).GetComponent<Hazard>();
            hazard.Initialize();
            hazard.StartHazard();
            ai.CancelAttack();
            ai.nextTurnAction = UnitControllerAI.Action.Skip;
            ai.delayLeft = 0;
         } else if (impactPrefab.GetComponent<DestructibleObject>() != null) {
            DestructibleObject destructible = Instantiate(impactPrefab, transform.position, Quaternion.identity, Managers.B.interactiblesHolder).GetComponent<DestructibleObject>();
            destructible.initialized = true;
            destructible.tile = tile;
            destructible.DeathImpact(null, 0f);
            ai.CancelAttack();
            ai.nextTurnAction = UnitControllerAI.Action.Skip;
            ai.delayLeft = 0;
         }
      }

      OnTakeDamageFromSource.Invoke(hit.attacker);
      if (hit.attacker != null) {
         OnTakeDamageFromDirection.Invoke(GeometryUtils.VectorTo(hit.attacker, (Tile)this));
      }
      if (hit.isCrit) {
         TextFeedback.NewBouncy().InitRandomOffset(tile, "CRIT!", TextFeedback.Color.YELLOW);
      }
      if (hit.damages.Any(d => d.isResistant)) {
         TextFeedback.NewTransient(0.75f).Init(this, Managers.U.data.resistantFeedbackText.GetLocalizedString(), TextFeedback.Color.WHITE);
      }
   }

   /// <summary>
   /// Health drops through AddHealth and is clamped at 0: 2 health taking 5 ends at 0, while the
   /// impact event still gets 5. A surviving unit plays hurt or completes the hit; a unit at 0 goes
   /// to DeathImpact.
   /// </summary>
   public void TakeDamage(int amount, AttackUtils.DamageSource source, Unit damageDealer, TextFeedback.Color color = TextFeedback.Color.NONE) {
      AddHealth(-amount, false);
      OnTakeDamageImpact.Invoke(amount);
      if (isEnemy) {
         PowerUtilsPlayer.OnEnemyTakeDamage(this, amount, source);
      }
      if (currentHealth > 0) {
         OnTakeNonLethalDamageImpact.Invoke();
         // No hurt animation for hidden, digging or uninterruptible units, or for AI units stunned
         // last turn; the attacker's hit is completed straight away instead.
         bool playHurtAnim = isVisible
            && ai?.isDigging != true
            && !animCantBeInterrupted
            && (ai == null || !EnemyUtils.WasStunnedLastTurn(ai));
         if (playHurtAnim) {
            if (!SetAnimState(AnimState.HURT)) {
               FinishTakeDamageAnim();
            }
         } else {
            FinishOpponentAttack();
         }
      } else {
         DeathImpact(damageDealer, 0f);
      }
      // The damage popup appears only when a color is given and the unit is visible.
      if (isVisible && color != TextFeedback.Color.NONE) {
         TextFeedback.NewBouncy().Init(tile, amount, color);
      }
   }

   public void FinishTakeDamageAnim() {
      finishedCurrentAnimCallbacks = true;
      if (animState == AnimState.HURT) {
         SetAnimState(AnimState.IDLE);
      }
      FinishOpponentAttack();
   }

   /// <summary>
   /// Completes every hit of the attacker's current attack that targets this unit, then forgets the
   /// attacker.
   /// </summary>
   public void FinishOpponentAttack() {
      if (currentAttacker == null || currentAttacker.attack == null) return;
      currentAttacker.attack.CompleteHit(h => h.target as Unit == this);
      currentAttacker = null;
   }

   public void DeathImpact(Unit damageDealer, float delay = 0f) {
      DeathImpact(damageDealer, delay, false);
   }

   /// <summary>
   /// Runs once. It counts the kill for the killer and feeds achievements. Exploding units zero
   /// their health, free their tile and unregister, then hand off to the AI's explosion instead of
   /// TriggerDeath.
   /// </summary>
   public void DeathImpact(Unit damageDealer, float delay, bool ignoreRespawn) {
      if (triggeredDeathEffects) return;
      triggeredDeathEffects = true;
      deathSource = damageDealer;
      if (deathSource != null) {
         deathSource.currentUnitKilledThisTurn++;
         if (deathSource.ai != null) {
            AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.ENEMIES_KILLING_ALLIES_AT_ONCE, deathSource.currentUnitKilledThisTurn);
         }
      }
      if (ai != null && deathSource != null && deathSource != Managers.HERO) {
         // An exploder killing itself is not counted as an enemy killing its ally.
         if (deathSource != this || !data.onDeathExplodes) {
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.ENEMIES_KILLING_THEIR_ALLY);
         }
      }
      if (data.onDeathExplodes) {
         currentHealth = 0;
         if (tile != null && tile.unit == this) {
            tile.entity = null;
         }
         OnDestroy();
         ai?.Explodes();
         return;
      }
      TriggerDeath(delay, ignoreRespawn);
   }

   /// <summary>
   /// Cleans up FX, the link mark and tile occupancy. It spawns bones, kills invoked units when
   /// data asks, and unregisters the unit. It then plays the death, after a dialogue when one is
   /// picked, and ends the turn if the unit dies while playing.
   /// </summary>
   public void TriggerDeath(float delay, bool ignoreRespawn) {
      if (data.onDeathExplodes) {
         Managers.U.RemoveTurnSequenceStandby("exploding");
      }
      if (spawnedProtectionFX != null) {
         Destroy(spawnedProtectionFX);
      }
      if (ai?.isLinkMarked ?? false) {
         Managers.HERO?.player.linkMarkedEnemies.Remove(this);
      }
      if (tile != null && tile.unit == this) {
         tile.entity = null;
      }
      // Filled for the handlers that run during this death, then reset to default at the end of
      // the method.
      tile.previousUnitValues = default(Tile.PreviousUnitValues);
      tile.previousUnitValues.wasFullLife = wasFullLifeAtPlayerTurnStart;
      tile.previousUnitValues.wasAttacking = ai?.nextTurnAction == UnitControllerAI.Action.Attack && ai.playNextTurn;
      if (data.spawnBonesOnDeath && !ignoreRespawn) {
         for (int i = 0; i < data.respawnBonesNumber; i++) {
            SpawnBones();
         }
      }
      if (resistanceFX) {
         TweenXtensions.ThenDestroy(DG.Tweening.TweenSettingsExtensions.SetEase(
            DG.Tweening.ShortcutExtensions.DOScale(resistanceFX.transform, 0f, 0.5f), DG.Tweening.Ease.InQuad));
      }
      if (colider) {
         colider.SetActive(false);
      }
      if (invokedByUnit != null) {
         invokedByUnit.invokedUnits.Remove(this);
      }
      // Invoked units die without respawning. The lists are copied first because each death
      // removes itself from them.
      if (invokedUnits.Count > 0 && data.behavior.invocDieOnInvokerDeath) {
         ListUtils.Clone(invokedUnits).ForEach(u => u.DeathImpact(null, 0.3f, true));
         ListUtils.Clone(invokedUnitsAsBones).ForEach(b => b.DeathImpact(null, 0f));
      }
      mudFX.Stop();
      OnDestroy();

      // A unique dialogue plays once per save. Otherwise a generic one plays by percent chance, if
      // any exist. Either choice delays OnDeathImpact until the dialogue ends, while the turn
      // sequence waits under the key "boss dialogue".
      bool triggerUniqueDialogue = data.uniqueDialogueOnDeath != null && !Managers.S.save.playedDialogues.Contains(data.uniqueDialogueOnDeath.name);
      bool triggerGenericDialogue = !triggerUniqueDialogue && RandomUtils.PercentChance(data.genericDialogueOnDeathPercentChance) && data.genericDialoguesOnDeath.Count > 0;
      if (!triggerUniqueDialogue && !triggerGenericDialogue) {
         OnDeathImpact.Invoke();
      }
      if (isVisible) {
         OnDeathImpactWhileVisible.Invoke();
      }
      // After the delay, a visible unit plays its death animation, which completes the hit later.
      // A hidden unit completes the attacker's hit directly.
      DelayUtils.Wait(this, delay, () => {
         Managers.UI.SetDefaultCursor();
         if (triggerUniqueDialogue || triggerGenericDialogue) {
            Managers.U.AddTurnSequenceStandby("boss dialogue");
            DialogueData dialogue = triggerUniqueDialogue ? data.uniqueDialogueOnDeath : ListUtils.Random(data.genericDialoguesOnDeath);
            Managers.UI.dialogueHolder.StartDialogue(dialogue, false);
            MiscUtils.AddOneTimeListener(Managers.UI.dialogueHolder.OnDialogueEnd, () => {
               OnDeathImpact.Invoke();
               if (isVisible) {
                  animator.speed = 1f;
                  SetAnimState(AnimState.DEATH);
               } else {
                  FinishOpponentAttack();
               }
               Managers.U.RemoveTurnSequenceStandby("boss dialogue");
            });
            return;
         }
         if (isVisible) {
            animator.speed = 1f;
            SetAnimState(AnimState.DEATH);
            return;
         }
         FinishOpponentAttack();
      });
      if (attack != null && unit.currentAttackData?.attackMode == AIBehavior.AttackMode.DelayedAOE && attack.projectileDestination != null) {
         attack.projectileDestination.targetedByAHazard--;
      }
      if (Managers.U.playingUnit == this) {
         FinishTurn(true);
      }
      tile.previousUnitValues = default(Tile.PreviousUnitValues);
   }

   /// <summary>
   /// Holds the turn sequence under the key "spawningBones" and releases it on every exit. It picks
   /// a random free tile in the respawn circle, or the own tile or an adjacent one, then creates
   /// bones that later revive as unitPrefab or a random allowed other unit. The AI's loot moves to
   /// the bones and is then cleared on the AI.
   /// </summary>
   public void SpawnBones() {
      Managers.U.AddTurnSequenceStandby("spawningBones");
      Tile spawnTile;
      if (data.respawnBonesRange > 1) {
         spawnTile = ListUtils.Shuffle(GeometryUtils.EmptyCircle(tile, data.respawnBonesRange).Where(t =>
            TileUtils.CanSpawnSomethingOnIt(t) && t.targetedByAHazard == 0
            && (t == tile || !t.builder.currentPropHidesFloor && !t.builder.hideFloorVisual))).FirstOrDefault();
      } else {
         // TriggerDeath frees the tile before calling this, so the own tile is usually chosen.
         spawnTile = tile.entity == null
            ? tile
            : ListUtils.Shuffle(TileUtils.AdjacentTiles(tile).Where(t =>
               TileUtils.CanSpawnSomethingOnIt(t) && t.targetedByAHazard == 0
               && !t.builder.currentPropHidesFloor && !t.builder.hideFloorVisual)).FirstOrDefault();
      }
      if (spawnTile == null) {
         Debug.LogError("cannot spawn bone on tile " + tile);
         Managers.U.RemoveTurnSequenceStandby("spawningBones");
         return;
      }
      Unit boneUnit = unitPrefab;
      if (data.respawnAsOtherUnit) {
         int bomberCount = ai.squad == null ? 0
            : ai.squad.squadMembers.Count(u => u.data.behavior.pattern == AIPatternMaker.Pattern.Bomber)
              + ListUtils.NotNull(ai.squad.bones).Count(b => b?.unit?.data.behavior.pattern == AIPatternMaker.Pattern.Bomber);
         bool ignoreBombers = ai.squad != null && ai.squad.bomberLimit >= 0 && !(bomberCount < ai.squad.bomberLimit);
         List<Unit> candidates = data.boneOtherUnitPrefab
            .Where(u => !ignoreBombers || u.data.behavior.pattern != AIPatternMaker.Pattern.Bomber)
            .ToList();
         if (ListUtils.IsEmpty(candidates)) {
            Managers.U.RemoveTurnSequenceStandby("spawningBones");
            return;
         }
         boneUnit = ListUtils.Random(candidates);
      }
      SkeletonBones bones = Instantiate(data.bones, spawnTile.highPos, _transform.rotation, Managers.B.interactiblesHolder);
      if (invokedByUnit != null) {
         invokedByUnit.invokedUnitsAsBones.Add(bones);
         bones.invokedByUnit = invokedByUnit;
      }
      spawnTile.entity = bones;
      bones.tile = spawnTile;
      bones.Initialize(data.bonesRespawnDelay, data.bonesHP, data.respawnHPMultiplier, ai?.squad, boneUnit, ai.lootOnDeath, ai.powerUpLootOnDeath);
      ai.lootOnDeath = RewardSpawner.Reward.None;
      if (boneUnit == null) {
         Debug.LogError("Bones error: no unit prefab found");
      }
      Managers.U.RemoveTurnSequenceStandby("spawningBones");
   }

   /// <summary>
   /// Picks a random free tile within 2.5 of the unit whose floor is not hidden. The bones revive
   /// as the given unit and carry no loot.
   /// </summary>
   public void SpawnBonesOnHit(Unit boneUnit) {
      Tile spawnTile = ListUtils.Shuffle(GeometryUtils.Circle(tile, 2.5f).Where(t =>
         TileUtils.CanSpawnSomethingOnIt(t) && !t.builder.currentPropHidesFloor && !t.builder.hideFloorVisual)).FirstOrDefault();
      if (spawnTile == null || boneUnit?.data?.bones == null) return;
      SkeletonBones bones = Instantiate(boneUnit.data.bones, spawnTile.highPos, _transform.rotation, Managers.B.interactiblesHolder);
      bones.invokedByUnit = unit;
      spawnTile.entity = bones;
      bones.tile = spawnTile;
      bones.Initialize(boneUnit.data.bonesRespawnDelay, boneUnit.data.bonesHP, boneUnit.data.respawnHPMultiplier, ai?.squad, boneUnit, RewardSpawner.Reward.None, "");
   }

   public void FinishDeathAnim() {
      finishedCurrentAnimCallbacks = true;
      OnFinishDeathAnim.Invoke();
      FinishOpponentAttack();
   }

   /// <summary>
   /// Ignores zero or negative amounts. For players, analytics counts at most the health actually
   /// lost: 2 lost and 5 healed records 2, read before AddHealth lowers lostHp.
   /// </summary>
   public void Heal(int amount) {
      if (amount <= 0) return;
      if (player) {
         AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.HEAL, amount);
      }
      if (player) {
         Managers.ANALYTICS.level.hpRegained += MathUtils.AtMost(amount, Managers.S.currentRun.lostHp);
      }
      AddHealth(amount, false);
      Instantiate(Managers.U.data.healFXPrefab, chest, Quaternion.identity, _transform);
      TextFeedback.NewBouncy().Init(this, string.Format("+{0}{1}", amount, Utils.iconHeart), TextFeedback.Color.GREEN);
   }

   public void AddHealth(int amount, bool instant = false) {
      SetHealth(currentHealth + amount, instant);
   }

   /// <summary>
   /// Clamps to 0 through maxHealth and reports the change. For players it also resets
   /// dodgesWithOneHPRemaining, redraws the hearts, and stores lostHp, which InitHP reads back.
   /// </summary>
   public void SetHealth(int amount, bool instant = false) {
      amount = MathUtils.Clamp(amount, 0, (int)maxHealth);
      if (instant) {
         OnHealthChangedInstant.Invoke(amount - currentHealth);
      } else {
         OnHealthChanged.Invoke(amount - currentHealth);
      }
      currentHealth = amount;
      if (player != null) {
         player.dodgesWithOneHPRemaining = 0;
         Managers.UI.hUD.UpdateHearts();
         Managers.S.currentRun.lostHp = (int)maxHealth - currentHealth;
      }
   }

   public AIInfoBox TryGetInfoBox() {
      if (ai == null) return null;
      return EnemyUtils.GetInfoBox(ai);
   }

   /// <summary>
   /// Non-players take the run's collision damage on each tick, players 1. Ticks follow one another
   /// through DelayUtils.For. A protected unit's tick only breaks the protection: with 2 blocked
   /// tiles and collision damage 1, a protected unit loses the shield and takes 1.
   /// </summary>
   public void DealPushDamage(int tileCount, Vector2Int movementVector) {
      int pushDamage = player == null ? Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.CollisionDamage) : 1;
      DelayUtils.For(this, tileCount, () => {
         if (GetProtected()) {
            SetProtection(false);
            Attack.EntityHit protectedHit = new Attack.EntityHit(Managers.HERO, this, Attack.HitResult.Protected, false);
            Managers.HERO.HitOnProtected(protectedHit, null, false);
            return;
         }
         TakeDamage(pushDamage, AttackUtils.DamageSource.Push, Managers.HERO, TextFeedback.Color.WHITE);
      }, 0.2f, null);
      Vector3 fxPosition = chest + new Vector3(movementVector.x, movementVector.y, 0f).normalized * 0.5f;
      Instantiate(Managers.U.data.collisionDamageFX, fxPosition, Quaternion.identity, Managers.B.VFXHolder);
      Vector3 shakeDirection = new Vector3(-movementVector.x, 0f, -movementVector.y);
      if (tileCount > 1) {
         Managers.CAM.InstanceShakeBigDirectional(shakeDirection);
         return;
      }
      Managers.CAM.InstanceShakeMediumDirectional(shakeDirection);
   }

   /// <summary>
   /// Steps along the push direction until a tile is not free. failedToPushCount is the steps left,
   /// counting the blocked one: a push of 3 blocked at step 2 gives 3 + 1 - 2 = 2 and ends on step
   /// 1. With no movement possible the collision damage applies at once; otherwise it applies after
   /// the slide.
   /// </summary>
   public void PushBy(Vector2Int movementVector, bool damageIfCantMove) {
      if (data.unpushable || isDead || GetCurrentHealth() <= 0) return;
      if (beingPushed) return;
      if (movementVector == Vector2Int.zero) return;
      Vector2Int normalizedMovement = TileUtils.GetNormalizedIntVectorDirection(movementVector);
      // The distance is taken along the non-zero axis, and along x when both are set.
      int distance = movementVector.x == 0 ? MathUtils.Abs(movementVector.y) : MathUtils.Abs(movementVector.x);
      Tile computedDestination = null;
      Tile blockingTile = null;
      int failedToPushCount = 0;
      for (int step = 1; step <= distance; step++) {
         Tile nextTile = Managers.B.grid.Get((Vector2Int)tile + step * normalizedMovement);
         if (!PathfindingUtils.IsFree(nextTile) || nextTile == null) {
            blockingTile = nextTile;
            failedToPushCount = distance + 1 - step;
            break;
         }
         computedDestination = nextTile;
      }
      if ((computedDestination == null || !PathfindingUtils.IsFree(computedDestination)) && damageIfCantMove && failedToPushCount > 0) {
         DealPushDamage(failedToPushCount, movementVector);
         if (blockingTile != null && blockingTile.entity != null) {
            blockingTile.damageableEntity.DealPushDamage(failedToPushCount, movementVector);
         }
         if (blockingTile != null && blockingTile.cover != null) {
            blockingTile.cover.TakeHit(1, Managers.HERO);
         }
         return;
      }
      if (computedDestination == null) return;
      // Blocks a second push until this slide ends.
      beingPushed = true;
      // The destination is marked occupied before the tween, while tile already points to it.
      computedDestination.entity = this;
      previousTile = computedDestination;
      if (tile != null && tile.unit == this) {
         tile.entity = null;
      }
      tile = computedDestination;
      Managers.U.AddTurnSequenceStandby("pushing enemy");
      Vector3 movement = Vector3Utils.VectorTo(_transform.position, computedDestination.coverPos);
      float duration = movement.magnitude / (data.visualsSpeed * 1f);
      pushedFX.transform.LookAt(computedDestination.coverPos);
      pushedFX.transform.Rotate(Vector3.up, 180f);
      pushedFX.Play();
      TweenXtensions.Then(TweenXtensions.MoveBy(_transform, movement, duration, Style.EaseOut), () => {
         Managers.U.RemoveTurnSequenceStandby("pushing enemy");
         beingPushed = false;
         // A unit killed during the slide is not placed on the tile again.
         if (GetCurrentHealth() > 0) {
            SetTile(computedDestination);
         }
         if (damageIfCantMove && failedToPushCount > 0) {
            Tile obstacleTile = Managers.B.grid.Get((Vector2Int)computedDestination + normalizedMovement);
            DealPushDamage(failedToPushCount, movementVector);
            if (obstacleTile?.cover != null) {
               obstacleTile.cover.TakeHit(1, Managers.HERO);
            }
            if (obstacleTile?.damageableEntity != null) {
               obstacleTile.damageableEntity.DealPushDamage(failedToPushCount, movementVector);
            }
         }
         pushedFX.Stop();
      });
   }

   public void PostIncreaseMaxHealth(int amount) {
      if (amount > 0) {
         Heal(amount);
      }
   }

   public int GetCurrentHealth() {
      return currentHealth;
   }

   public int GetMaxHealth() {
      return (int)maxHealth;
   }

   public int GetHealthbarWidth() {
      return data.healthBarWidth;
   }

   public bool GetUndamageable() {
      return unDamageable;
   }

   public bool GetPhysicallyNotOnTile() {
      return physicallyNotOnTile;
   }

   public bool GetProtected() {
      return isProtected;
   }

   public void SetPreviewedDamage(int amount) {
      previewedDamage = amount;
   }

   public int GetPreviewedDamage() {
      return previewedDamage;
   }

   public bool GetVisible() {
      return isVisible;
   }

   public Tile GetTile() {
      return tile;
   }

   public void HoverEnterTarget() {
      if (unTargetable) {
         OnHoverEnter.Invoke();
         Managers.B.HideTileSelector();
         return;
      }
      Managers.B.ShowTileSelector(tile);
      Managers.HERO.player.StartAimFeedbacks(this);
   }

   public void HoverExitTarget() {
      if (isVisible) {
         OnHoverExit.Invoke();
      }
      Managers.UI.precisionCursor.SetActive(false);
      Managers.B.HideTileSelector();
      Managers.HERO.player.StopAimFeedbacks(this);
   }

   /// <summary>
   /// Hover needs the unit to be both visible and targetable.
   /// </summary>
   public bool GetHoverable() {
      return GetVisible() && !unTargetable;
   }

   public bool GetTargetable() {
      return !unTargetable;
   }

   public void OnClicked() {
      Managers.HERO.player.StartAttackOnUnit(this);
   }

   /// <summary>
   /// Payload of OnFootstep: the floor and biome of the step.
   /// </summary>
   [System.Serializable]
   public class FootStep {
      public TileBuilder.Floor floor;
      public TileBuilder.Biome biome;

      public FootStep(TileBuilder.Floor floor, TileBuilder.Biome biome) {
         this.floor = floor;
         this.biome = biome;
      }
   }

   /// <summary>
   /// The names double as animator trigger strings. Values are explicit and not in order, and a
   /// serialized field stores the number, so existing values must not change.
   /// </summary>
   public enum AnimState {
      IDLE = 0,
      RUN = 1,
      ATTACK = 2,
      HURT = 3,
      DEATH = 4,
      AIM = 5,
      IDLE_BREAKER = 6,
      CAST = 7,
      CAST_IDLE = 11,
      DIG = 9,
      SLEEP = 10,
      SPECIAL1 = 12,
      SPECIAL2 = 13,
      POWERUP = 8,
      PET = 14,
   }

   public enum BodyPart {
      FEET = 0,
      CHEST = 1,
      HEAD = 2,
      OVERHEAD = 3,
   }

   /// <summary>
   /// Order within one turn: WAITING_FOR_TURN, AWAITING_INPUTS, PLAYING, then HAS_PLAYED.
   /// </summary>
   public enum TurnState {
      WAITING_FOR_TURN = 0,
      AWAITING_INPUTS = 1,
      PLAYING = 2,
      HAS_PLAYED = 3,
   }
}
