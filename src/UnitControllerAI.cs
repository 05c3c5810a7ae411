/*
 * Runs the turn-based AI for one enemy unit. Each active turn it counts down a per-unit delay,
 * picks an action (skip, move, attack or cast) from the behavior's pattern or a fixed sequence,
 * shows readiness feedback one turn ahead, and runs the action when the delay reaches zero.
 * Control goes OnTurnStart → WaitForExitingIdle → DecrementDelay → StartPlay → Play →
 * Move/Attack/Cast or Skip. OnTurnEnd then calls FinishPlay, which reschedules the delay and picks
 * the next action. A chosen action waits in cachedNextAction and is copied to nextTurnAction only
 * while playNextTurn holds. The class also handles sleeping, digging, stat and aura buffs,
 * summoning and death bookkeeping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using static Managers;
using UnityEngine;

/// <summary>
/// Per-unit AI state and turn flow, layered on UnitController's hooks; most decisions read settings
/// from unit.data and unit.data.behavior.
/// </summary>
public class UnitControllerAI : UnitController
{
    /// <summary>
    /// GetAction maps each value to the method of the same name; Skip ends the turn through
    /// unit.FinishTurn(true).
    /// </summary>
    public enum Action
    {
        Skip,
        Move,
        Attack,
        Cast
    }
    
    public bool editState;
    /// <summary>
    /// delayLeft counts active turns until the unit acts and is clamped at 0. When it reaches 0 the
    /// unit plays and a new delay is added. Example: delayLeft 3 becomes 2, then 1 (playNextTurn is
    /// true and readiness is shown), then 0 (the action runs).
    /// </summary>
    public int delayLeft, currentDelay;
    public AIInfoBox infoBox;
    public GameObject markFeedback, stunFeedback, canInterruptFeedback;
    public int stunnedTurn;
    /// <summary>
    /// Decremented when TryUnstun succeeds at turn start; the can-be-interrupted feedback in
    /// PrelockAttack is only shown while this is 0.
    /// </summary>
    public int stunProtection;

    public bool currentlyStunned;

    public int bleedDamage;
    public GameObject bleedFeedback;
    
    /// <summary>
    /// cachedNextAction is the candidate written by SelectNextAction. nextTurnAction is the
    /// committed action that Play runs. lastPlayedAction records what Play ran and feeds the miss
    /// tracking in OnTurnEnd and the SPECIAL1 check in CheckNextActionSetup.
    /// </summary>
    public Action nextTurnAction, cachedNextAction, lastPlayedAction;

    /// <summary>
    /// Attack zones are filled through EnemyUtils.GetAttackZones in PrelockAttack. All three are
    /// cleared in FinishPlay, and in FinishTurnTriggers while the unit is stunned.
    /// </summary>
    public List<Tile> flankedAttackZone;
    public List<Tile> coveredAttackZone, lowCoveredAttackZone;
    
    public LineRenderer shootHighlight, shootHighlight2 ;
    public LineRenderer shootHighlightBlocked, shootHighlightBlocked2;
    public TextFeedback blockedWarning;
    
    public GameObject aoePreview;

    /// <summary>
    /// While true, playNextTurn is false and WaitForExitingIdle skips every turn.
    /// </summary>
    public bool idle;
    public UnitSquad squad;
    
    /// <summary>
    /// Incremented once per StatBuffAction and checked against maxBuffCount in canStatBuff.
    /// </summary>
    public int statBuffCount;
    
    public bool auraBuffActivated;

    /// <summary>
    /// Gate for every aura add or remove; it becomes false once DeactivateAuraBuff runs, even when
    /// the data still has an aura.
    /// </summary>
    public bool appliesAuraBuff =>
        auraBuffActivated && unit.data.hasAuraStatBuff;
    
    public bool isLinkMarked;
    public int hasLinkMarkPrecisionDebuff;
    public GameObject linkMarkFX;
    /// <summary>
    /// digNextTurn is set by CheckNextActionSetup for dig-moving behaviors and is consumed by
    /// StartDig on the next DecrementDelay.
    /// </summary>
    public bool digNextTurn;
    /// <summary>
    /// Set in Start and consumed by SelectNextAction, so a forced out-of-idle action applies at
    /// most once.
    /// </summary>
    public bool firstActionOutOfIdle;
    public bool playedActionThisTurn;
    public bool isDigging;
    /// <summary>
    /// Raised by OnAttackMiss and reset by OnAttackImpact and Start, so a positive value means the
    /// latest resolved hit missed.
    /// </summary>
    public int consecutiveMisses;
    /// <summary>
    /// Held true for 0.3 seconds after waking; OnTurnStart waits until it is false before the turn
    /// goes on.
    /// </summary>
    public bool exitingIdle;
    public RewardSpawner.Reward lootOnDeath;
    public string powerUpLootOnDeath;
    
    /// <summary>
    /// True on the turn before acting: a delayLeft of 1 means the next decrement reaches 0 and
    /// triggers StartPlay.
    /// </summary>
    public bool playNextTurn => !idle && delayLeft == 1;

    public AIBehavior behavior => unit.data.behavior;

    /// <summary>
    /// Builds a new list on each access. It excludes lowCoveredAttackZone, and Union drops tiles
    /// that appear in both zones.
    /// </summary>
    public List<Tile> attackZone => flankedAttackZone.Union(coveredAttackZone).ToList();

    public override void Start()
    {
        base.Start();
        
        consecutiveMisses = 0;
        
        if (this.idle && !unit.isBossOrElite)
        {
            unit.SetAnimState(Unit.AnimState.SLEEP);
        }
        
        // This setup runs one frame after Start, so other components' Start calls in that frame
        // have already run.
        this.WaitForFrames(1, () =>
        {
            auraBuffActivated = unit.data.hasAuraStatBuff;
            Managers.U.CheckAddAuraBuffOnAll(this);
            stunnedTurn = -1;

            // A delay of at least 1 already set is kept; otherwise a random starting delay is
            // drawn from the behavior's base delay, and Math.Max keeps it non-negative.
            if (delayLeft < 1)
            {
                delayLeft = Math.Max(0, this.Random(2,unit.data.ComputeBaseDelay()+1));
            }

            firstActionOutOfIdle = true;
            
            // Behaviors that lock their decision ahead pick an action right away, even with a
            // longer delay, so the info box can show it; other behaviors only pick when they act
            // next turn.
            if (this.playNextTurn || (!idle && unit.data.behavior.lockActionDecisionBeforeDelay))
            {
                SelectNextAction();
                CheckNextActionSetup();
            }
        });
    }

    public override void OnTurnEnd()
    {
        if (unit == null)
        {
            return;
        }
        
        // The flag is only true when this turn's played action was an Attack whose latest hit
        // missed; every other turn clears it.
        if (playedActionThisTurn &&
            lastPlayedAction == Action.Attack && consecutiveMisses > 0)
        {
            unit.missedLastTurn = true;
        }
        else
        {
            unit.missedLastTurn = false;
        }

        // This only sets the player's flag to true and never clears it here.
        if (unit.missedLastTurn && Managers.HERO != null)
        {
            Managers.HERO.player.enemyMissedLastTurn = true;
        }
        
        // FinishPlay runs only after Play set playedActionThisTurn, so rescheduling happens once
        // per executed action, not on skipped turns.
        if (playedActionThisTurn)
        {
            FinishPlay();
        }
        
        FinishTurnTriggers();

        // Units standing in fog are hidden again when their turn ends.
        if (unit.tile?.isInFog == true 
            && unit.isVisible)
        {
            this.unit.SetVisible(false);
        }
    }

    public override void OnHoverEnter()
    {
        var infobox = EnemyUtils.GetInfoBox(this);
        if(infobox!=null)
            infobox.SetIsHovered(true);
    }

    /// <summary>
    /// Uses the infoBox field directly; unlike OnHoverEnter it does not fetch or create one through
    /// EnemyUtils.
    /// </summary>
    public override void OnHoverExit()
    {
        if(infoBox != null)
            infoBox.SetIsHovered(false);
    }

    public override void OnSetVisible()
    {
        if (unit == null)
        {
            return;
        }
        
        // Clears every readiness and status shader flag before the state is reapplied below, so
        // stale glows do not survive while hidden.
        unit.SetMaterialParam("_readyToAttack", 0);
        unit.SetMaterialParam("_readyToMove", 0);
        unit.SetMaterialParam("_readyToCast", 0);
        unit.SetMaterialColor("_fresnelColor", unit.baseFresnelColor);
        unit.SetMaterialParam("_isStunned", 0);
        unit.SetMaterialParam("_isCharging", 0);
        unit.SetMaterialParam("_isChargingExplosion", 0);
        unit.SetMaterialParam("_isChargingDeath", 0);
        
        // Starts fully invisible and tweens to visible over 0.1 seconds.
        unit.SetMaterialParam("_invisibility",1);
        unit.TweenMaterialParamTo("_invisibility",0f,0.1f);

        // During a pending boss intro only the pre-intro trigger is played, and the return skips
        // every other feedback below.
        if (unit.isBossOrElite 
            && (unit.data?.hasIntroAnim == true)
            && U.waitingForBossIntro
            && unit.animator != null)
        {
            unit.animator.SetTrigger("BOSS_BEFORE_INTRO");
            return;
        }
        
        if (this.idle)
        {
            // The SLEEP state is set one frame later, not immediately.
            this.WaitOneFrame(() =>
            {
                unit.SetAnimState(Unit.AnimState.SLEEP);
            });
        }

        if (this.playNextTurn)
        {
            EnemyUtils.GetInfoBox(this)?.SetNextAction();
        }

        if (unit.maxHealth > unit.currentHealth)
        {
            EnemyUtils.GetInfoBox(this).SetHasLostHP(true);
        }

        if (bleedFeedback != null)
        {
            bleedFeedback.SetActive(true);
        }

        // Redraws the aim line toward the hero only for an attack committed for next turn. If
        // currentAttackData is null, the comparison with false fails and nothing is drawn.
        if (nextTurnAction == Action.Attack
            && playNextTurn)
        {
            if (unit.currentAttackData?.noAttackHighlight == false)
            {
                EnemyUtils.UpdateShootHighlight(this, HERO.tile);
            }
        }
    }

    public override void OnSetInvisible()
    {
        infoBox?.Disable();
        
        if (bleedFeedback != null)
        {
            bleedFeedback.SetActive(false);
        }
    }

    public void Activate(bool withSurprise = false)
    {
        this.SetIdle(false, withSurprise);
    }

    public void Deactivate(bool withSurprise = false)
    {
        SetIdle(true, withSurprise);
    }

    public void SetIdle(bool newIdle, bool withSurprise = false)
    {
        // The red "!" and the turn toward the hero only play when a sleeping unit is woken with
        // the surprise flag.
        if (withSurprise 
            && idle 
            && !newIdle)
        {
            TextFeedback.NewTransient().Init(unit, "!", TextFeedback.Color.RED)
                .WithSize(50);
            unit.LookTowards(HERO);
        }
        
        // Waking sets exitingIdle for 0.3 seconds, which holds OnTurnStart's wait. Locked
        // behaviors choose their action at once so feedback can show it.
        if (idle 
            && !newIdle)
        {
            exitingIdle = true;
            this.Wait(0.3f, () => exitingIdle = false);
                
            if (unit.data.behavior.lockActionDecisionBeforeDelay)
            {
                SelectNextAction();
                CheckNextActionSetup();
            }

            // Bosses and elites keep their current anim state when they wake.
            if (unit.animState == Unit.AnimState.SLEEP
                && !unit.isBossOrElite)
            {
                unit.SetAnimState(Unit.AnimState.IDLE);
            }
        }

        if (!idle && newIdle)
        {
            unit.SetAnimState(Unit.AnimState.SLEEP);
        }
        
        // Assigned last because the checks above compare the old idle value with newIdle.
        idle = newIdle;
    }

    public override void OnTurnStart()
    {
        // A unit whose death effects have fired ends its turn at once with FinishTurn(false).
        if (unit.triggeredDeathEffects)
        {
            unit.FinishTurn(false);
            return;
        }

        unit.crashContext = "Starting turn. Waiting for exiting idle sleep anim";

        
        // Clears readiness flags and pulses _beginTurn up for 0.35 seconds, then back down.
        unit.SetMaterialParam("_readyToAttack",0);
        unit.SetMaterialParam("_readyToMove",0);
        unit.SetMaterialParam("_readyToCast",0);
        unit.TweenMaterialParamTo("_beginTurn",1,0.35f);
        this.Wait(0.35f, () => unit.TweenMaterialParamTo("_beginTurn",0,0.35f));

        Instantiate(Managers.U.data.startTurnFX, transform.position + Vector3.up * 0.15f,
            Quaternion.identity, Managers.B.VFXHolder);
        
        // Reset here so OnTurnEnd can tell whether Play ran during this turn.
        playedActionThisTurn = false;

        // Stun protection wears off by one only on turns where TryUnstun reports success.
        if (EnemyUtils.TryUnstun(this))
        {
            if (stunProtection > 0)
            {
                stunProtection --;
            }
        }
        
        // The rest of the turn waits until the wake-up window and any push are over, then
        // WaitForExitingIdle runs.
        this.When(
            () => !exitingIdle && !unit.beingPushed,
            WaitForExitingIdle,
            checkLimit: 1000);
    }

    private void WaitForExitingIdle()
    {
        // Only an awake, living unit decrements its delay, and only when the no-play cheat and a
        // pending boss intro are both absent; every other case skips the turn.
        if (!idle && unit.currentHealth > 0)
        {
            if (Managers.S?.cheats?.enemiesDontPlay != true
                && !U.waitingForBossIntro)
            {
                this.DecrementDelay();
                return;
            }
        }
        
        Skip();
    }

    public void DecrementDelay()
    {
        unit.crashContext = "Decrementing delay";
        // Clamped so a delay already at 0 never goes negative.
        delayLeft = Mathf.Max(0, delayLeft - 1);

        // A melee unit next to the hero, one turn from acting, has its candidate forced to Attack.
        // For locked behaviors OnPlayNextTurn copies this into nextTurnAction; otherwise
        // SelectNextAction there replaces it.
        if (behavior.pattern == AIPatternMaker.Pattern.Melee
            && TileUtils.AdjacentTiles(unit.tile).Contains(HERO.tile)
            && cachedNextAction != Action.Attack
            && delayLeft == 1)
        {
            cachedNextAction = Action.Attack;
        }

        // Any candidate other than Move ends an ongoing dig.
        if (cachedNextAction != Action.Move)
        {
            StopDig();
        }
        
        EnemyUtils.SetPlayNextTurnFeedbacks(this);
        
        if (playNextTurn)
        {
            unit.OnPlayNextTurn.Invoke();
        }

        
        // A pending dig starts here and replaces the other branches. A stunned unit skips at once;
        // otherwise the Skip calls in DigImpact and FinishDigOut end the turn when this unit is
        // playing.
        if (digNextTurn)
        {
            StartDig();

            if (currentlyStunned)
            {
                Skip();
            }
        }
        else if (delayLeft <= 0)
        {
            // Non-locked behaviors reload their delay just before playing. Locked behaviors add it
            // in FinishPlay from GetDelayForAction. Example: base delay 3 takes delayLeft from 0
            // to 3, so the unit acts again after three more decrements.
            if (!unit.data.behavior.lockActionDecisionBeforeDelay)
            {
                currentDelay = unit.data.ComputeBaseDelay();
                delayLeft += currentDelay;
            }

            StartPlay();
        }
        else if (CanIdleBreak())
        {
            IdleBreak();
        }
        else if (nextTurnAction != Action.Attack ||
                 !playNextTurn)
        {
            Skip();
        }
        else
        {
           this.Wait(0.2f,Skip);
        }

        if (unit.isVisible && infoBox)
        {
            EnemyUtils.GetInfoBox(this)?.SetDelay();
        }
    }

    public UnitData.ActionDelay GetNextActionInSequence()
    {
        // Cycles through the sequence by turns played. Example: 3 entries and turnsPlayed 4 give
        // index 1. The list must not be empty.
        int index = unit.turnsPlayed % unit.data.turnActionsSequences.Count;
        return unit.data.turnActionsSequences[index];
    }

    public UnitData.ActionDelay GetCurrentActionInSequence()
    {
        // Entry of the turn just played. It needs turnsPlayed of at least 1, because C# % keeps
        // the sign and 0 would give index -1.
        int index = (unit.turnsPlayed - 1) % unit.data.turnActionsSequences.Count;
        return unit.data.turnActionsSequences[index];
    }

    /// <summary>
    /// An idle break is only allowed for a visible unit that is permitted by its data, not stunned,
    /// and not committed to an Attack or Cast next turn.
    /// </summary>
    private bool CanIdleBreak()
    {
        if (!unit.isVisible)
        {
            return false;
        }
        
        if (!unit.data.canIdleBreak)
        {
            return false;
        }

        if (EnemyUtils.IsStunned(unit.ai))
        {
            return false;
        }
        
        if (playNextTurn
            && nextTurnAction == Action.Attack)
        {
            return false;
        }
        
        if (playNextTurn
            && nextTurnAction == Action.Cast)
        {
            return false;
        }

        return true;
    }

    public void IdleBreak()
    {
        unit.crashContext = "Idle break : waiting for anim event callback";
        
        // If the animation cannot start, the finish callback runs at once, so the turn still ends
        // instead of waiting for an anim event.
        if (!unit.SetAnimState(Unit.AnimState.IDLE_BREAKER))
        {
            unit.crashContext = "Idle breaker: could not start anim";
            FinishIdleBreakerAnim();
        }

        unit.OnIdleBreak.Invoke();
    }

    public void FinishIdleBreakerAnim()
    {
        unit.finishedCurrentAnimCallbacks = true;
        
        if (unit.animState == Unit.AnimState.IDLE_BREAKER)
        {
            unit.SetAnimState(Unit.AnimState.IDLE);
        }

        // Skips only when this unit holds the turn, so a callback arriving off-turn does not end
        // another unit's turn.
        if (Managers.U.playingUnit == unit)
        {
            Skip();
        }

    }

    public void DigImpact()
    {
        unit.OnDigImpact.Invoke();
        
        // Ends the turn on dig impact only while this unit is playing.
        if (Managers.U.playingUnit == unit)
        {
            Skip();
        }
    }

    public void FinishDig()
    {
        TextFeedback.NewTransient()
            .Init(unit, Managers.U.data.untargetableFeedbackText.GetLocalizedString(), TextFeedback.Color.WHITE);
    }

    public void FinishDigOut()
    {
        // Skip comes before OnDigOut fires, and only when this unit is playing.
        if (Managers.U.playingUnit == unit)
        {
            Skip();
        }
        
        unit.OnDigOut.Invoke();
    }

    public void Skip()
    {
        unit.FinishTurn(true);
    }

    public override void OnPlayNextTurn()
    {
        // Non-locked behaviors decide and commit now. Locked ones commit the cached choice made
        // earlier and prepare the attack if it is one.
        if (!unit.data.behavior.lockActionDecisionBeforeDelay)
        {
            SelectNextAction();
            CheckNextActionSetup();
        }
        else
        {
            nextTurnAction = cachedNextAction;
            if (nextTurnAction == Action.Attack)
            {
                PrelockAttack();
            }
            
            if (unit.isVisible)
            {
                EnemyUtils.GetInfoBox(this).SetNextAction();
            }
        }
        
        // Lights the shader flag and fires the unit event matching the committed action; Skip has
        // no feedback.
        switch (nextTurnAction)
        {
            case Action.Move:
                unit.SetMaterialParam("_readyToMove", 1);
                unit.OnMoveNextTurn.Invoke();
                break;
            case Action.Attack:
                unit.SetMaterialParam("_readyToAttack", 1);
                unit.OnAttackNextTurn.Invoke();
                break;
            case Action.Cast:
                unit.SetAnimState(Unit.AnimState.CAST_IDLE);
               
                unit.SetMaterialParam("_readyToCast", 1);
                
                unit.OnCastNextTurn.Invoke();
                break;
        }

        // Attacks flagged with cast feedback show the cast glow instead of the attack glow.
        if (nextTurnAction == Action.Attack
            && unit.currentAttackData.attackHasCastFeedback)
        {
            unit.SetMaterialParam("_readyToAttack", 0);
            unit.SetMaterialParam("_readyToCast", 1);
        }
    }

    public void SelectNextAction()
    {
        // Paths are refreshed and the static AIPatternMakerUtils.unit is pointed at this unit
        // before GetNextAction reads it, so this order must be kept.
        unit.UpdatePossiblePaths();
        AIPatternMakerUtils.unit = unit;

        // With the force option set, the first decision after leaving idle uses the configured
        // action instead of the pattern, once.
        if (firstActionOutOfIdle
            && unit.data.behavior.forceSelectedActionOutOfIdle)
        {
            cachedNextAction = unit.data.behavior.actionOutOfIdle;
            firstActionOutOfIdle = false;
            return;
        }
        
        cachedNextAction = AIPatternMaker.GetNextAction(behavior.pattern);
    }

    public void CheckNextActionSetup()
    {
        // Nothing is committed during a boss intro, a pause, or for a missing or dead unit.
        if (U.waitingForBossIntro || L.paused)
        {
            return;
        }

        if (unit == null || unit.isDead)
        {
            return;
        }
        
         // Commits the candidate only when the unit acts next turn; otherwise nextTurnAction keeps
         // its older value.
         if (playNextTurn)
         {
             nextTurnAction = cachedNextAction;
         }
         
         // Set from the candidate, not the committed action, so a dig can be queued while the
         // delay is still running.
         if (cachedNextAction == Action.Move && unit.data.behavior.digWhenMoving)
         {
             digNextTurn = true;
         }
         
         if (playNextTurn)
         {
             switch (nextTurnAction)
             {
                 case Action.Attack:
                     PrelockAttack();
                     break;
             }
         }

         if (unit.isVisible)
         {
            EnemyUtils.GetInfoBox(this).SetNextAction();
         }
         
         // On the first attack after a non-attack, SPECIAL1 plays, and the "boss reload"
         // turn-sequence standby is held for 2 seconds before it is removed.
         if (unit.data.hasAnimBeforeMultipleAttacks
             && cachedNextAction == Action.Attack
             && lastPlayedAction != Action.Attack)
         {
             if (!unit.SetAnimState(Unit.AnimState.SPECIAL1))
             {
                 unit.crashContext = "SPECIAL1 : could not start boss anim";
             }

             U.AddTurnSequenceStandby("boss reload");

             this.Wait(2, () =>
             {
                 U.RemoveTurnSequenceStandby("boss reload");
             });
         }
    }
    
    public void StartPlay()
    {
        // Bleed is applied before acting, and the can-be-interrupted feedback is removed unless
        // the unit is stunned.
        EnemyUtils.TryBleed(this);
        
        if (!EnemyUtils.IsStunned(this))
        {
            EnemyUtils.RemoveCanBeInterruptedFeedback(this);
        }
        
        unit.crashContext = "Starting play, waiting for hurt anim end";
        // Play waits until any HURT animation ends; a dead unit never satisfies the condition, so
        // Play is not reached.
        this.When(
            () => unit.animState != Unit.AnimState.HURT
            && !unit.isDead,
            Play);
    }

    public void Play()
    {
        // A unit no longer in the active enemy list skips instead of acting.
        if (!U.enemiesActive.Contains(unit))
        {
            Skip();
            return;
        }
        
        // turnsPlayed goes up before the action, so FinishPlay's GetNextActionInSequence already
        // points at the next entry. Example: after the first play turnsPlayed is 1, giving index 1
        // in a two-entry sequence.
        unit.turnsPlayed++;
        playedActionThisTurn = true;
        GetAction(nextTurnAction).Invoke();

        // Recorded after the action is invoked, so during the action it still holds the previous
        // play.
        lastPlayedAction = nextTurnAction;
    }

    public System.Action GetAction(Action action)
    {
        // Any value outside the four members throws ArgumentOutOfRangeException.
        return action switch
        {
            Action.Skip => Skip,
            Action.Move => Move,
            Action.Attack => Attack,
            Action.Cast => Cast,
            _ => throw new ArgumentOutOfRangeException(nameof(action), action, null)
        };
    }

    /// <summary>
    /// Called after the action is finished executing
    /// </summary>
    public void FinishPlay()
    {
        // Zones from the attack just played are dropped before a new action is prepared.
        coveredAttackZone.Clear();
        lowCoveredAttackZone.Clear();
        flankedAttackZone.Clear();

        // Fixed sequences set the attack ID and delay from the next entry. Example: an entry with
        // delay 2 takes delayLeft from 0 to 2.
        if (unit.data.hasFixedTurnSequences)
        {
            SelectNextAction();
            var currentAction = GetNextActionInSequence();
            unit.currentAttackID = currentAction.attackID;
            currentDelay = currentAction.delay;
            delayLeft += currentDelay;
            
            if (unit.isVisible && infoBox)
            {
                EnemyUtils.GetInfoBox(this)?.SetDelay();
            }
            
            // If the unit acts next turn the animator's ATTACK_ID changes now; otherwise the
            // change waits until the unit leaves the ATTACK anim state.
            if (delayLeft <= 1)
            {
                unit.animator.SetFloat("ATTACK_ID", unit.currentAttackID);
            }
            else
            {
                this.When(() => 
                        unit.animState != Unit.AnimState.ATTACK,
                    () => unit.animator.SetFloat("ATTACK_ID", unit.currentAttackID));
            }
            
            CheckNextActionSetup();
        }
        else if (unit.data.behavior.lockActionDecisionBeforeDelay
                && !idle)
        {
            SelectNextAction();
            currentDelay = unit.data.GetDelayForAction(cachedNextAction);
            delayLeft += currentDelay;
            
            if (unit.isVisible && infoBox)
            {
                EnemyUtils.GetInfoBox(this)?.SetDelay();
            }
            
            CheckNextActionSetup();
        }
        
        // A non-locked unit that acted and is due again next turn fires the play-next-turn event
        // here.
        if (!unit.data.behavior.lockActionDecisionBeforeDelay
             && playNextTurn
             && playedActionThisTurn)
        {
            unit.OnPlayNextTurn.Invoke();
        }
    }

    private void FinishTurnTriggers()
    {
        // Temporary stats count down and the link-mark precision debuff loses one turn at every
        // turn end.
        unit.DecrementTemporaryStats();

        if (hasLinkMarkPrecisionDebuff > 0)
        {
            hasLinkMarkPrecisionDebuff --;
        }

        // A stunned unit loses its prepared attack zones.
        if (EnemyUtils.IsStunned(this))
        {
            coveredAttackZone.Clear();
            lowCoveredAttackZone.Clear();
            flankedAttackZone.Clear();
        }

        unit.crashContext = "finished turn";
    }

    public void Move()
    {
        var paths = Pathfinding.WalkablePathsInRange(unit);
        // Stores in AIPatternMakerUtils the cheapest path to the free tile next to the hero that
        // is closest to the hero, for use by the movement logic.
        AIPatternMakerUtils.currBestPathToHero = Pathfinding
            .CheapestPathTo(unit, unit.tile, TileUtils.AdjacentTiles(HERO.tile).NotNull()
                .OrderBy(t => t.SqrDistanceTo(HERO.tile)).FirstOrDefault(t => t.IsFree()), true);
        
        // Candidate destinations are path endpoints other than the current tile that will stay
        // walkable next turn.
        List<Tile> possibleDestinations = paths
            .Select(p => p.LastOrDefault())
            .Where(t => t != unit.tile
                        && !t.couldBeNotWalkableNextTurn)
            .ToList();

        // With no candidates the unit's own tile is the only option.
        if (possibleDestinations.Count == 0)
            possibleDestinations = unit.tile.ToSingletonList();

        // Calculate destination
        Tile selectedDestination = behavior.movement.Choose(possibleDestinations, unit);
        
        // A chosen path that contains a null tile ends the turn with FinishTurn(false) instead of
        // moving.
        var choosenPath = paths.FirstOrDefault(p => p.LastOrDefault() == selectedDestination);
        if (choosenPath != null)
        {
            if (choosenPath.Any(t => t == null))
            {
                unit.FinishTurn(false);
                return;
            }
        }
        
        unit.crashContext = "Requested Move";
        unit.MoveAlongPath(choosenPath);
    }

    public override void OnFinishMovement()
    {
        // The unit faces the hero only within line-of-sight distance, measured as diagonal
        // distance.
        if (unit.DiagDistanceTo(HERO)<= B.data.lineOfSightDistance)
        {
            unit.LookTowards(HERO);
        }
        
        // Digging stops one frame after movement finishes.
        this.WaitOneFrame(StopDig);
    }

    public void PrelockAttack()
    {
        // Preparing an attack reveals the unit, then the attack is set up for its mode: AOE, Tile
        // or DelayedAOE.
        if (!unit.isVisible)
        {
            unit.SetVisible(true, false);
        }

        if (unit.currentAttackData.attackMode == AIBehavior.AttackMode.AOE)
        {
            EnemyUtils.GetAOEAttack(this);
        }
        
        if (unit.currentAttackData.attackMode == AIBehavior.AttackMode.Tile)
        {
            EnemyUtils.GetTileAttack(this);
        }
        
        if (unit.currentAttackData.attackMode == AIBehavior.AttackMode.DelayedAOE)
        {
            EnemyUtils.GetDelayedAOEAttack(this);
        }

        // Any attack ID other than 0 fires the alternative-attack event.
        if (unit.currentAttackID != 0)
        {
            unit.OnAlternativeAttackNextTurn.Invoke();
        }
        
        if (!unit.SetAnimState(Unit.AnimState.AIM))
        {
            unit.crashContext = "AIM : could not start anim";
        }

        unit.LookTowards(HERO);

        EnemyUtils.GetAttackZones(this);

        // Aim lines are skipped when either highlight flag disables them, and for self-targeted
        // AOE attacks; a second line is drawn when the attack fires more than one shot.
        if (!unit.currentAttackData.noAttackHighlight && !unit.currentAttackData.noShootHighlight)
        {
            if (unit.currentAttackData.attackMode != AIBehavior.AttackMode.AOE
                || !behavior.attacks[unit.currentAttackID].targetSelf)
            {
                
                shootHighlight = EnemyUtils.CreateShootHighlight(this);

                if (behavior.attacks[unit.currentAttackID].shootCount > 1)
                {
                    shootHighlight2 = EnemyUtils.CreateShootHighlight(this, true);
                }
            }
        }

        // Interrupt feedback needs the run's InterruptStun stat and no stun protection left.
        if (S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.InterruptStun) > 0
            && stunProtection == 0)
        {
            EnemyUtils.SetCanBeInterruptedFeedback(this);
        }
        
        MUSIC.OnDangerousEnemy();
    }

    public void Explodes()
    {
        // Adds an "exploding" standby, locks the animation so it can't be interrupted, and fires
        // an AOE attack at once.
        U.AddTurnSequenceStandby("exploding");
        
        unit.animCantBeInterrupted = true;
        EnemyUtils.GetAOEAttack(this);
        StartAttack();
    }

    public void CancelAttack()
    {
        EnemyUtils.DestroyShootHighlight(this);
        // Returns the unit to IDLE, then ends the turn.
        unit.SetAnimState(Unit.AnimState.IDLE);
        Skip();
    }

    public void Attack()
    {
        if (!unit.isVisible)
        {
            unit.SetVisible(true, false);
        }
        
        // Suicide attacks kill the unit through DeathImpact and skip the normal attack path.
        if (unit.currentAttackData.dieWhenAttacking)
        {
            unit.DeathImpact(unit, 0);
            return;
        }

        // Tile attacks are recomputed at execution time, not reused from PrelockAttack.
        if (unit.currentAttackData.attackMode == AIBehavior.AttackMode.Tile)
        {
            EnemyUtils.GetTileAttack(this);
        }
        
        // Range check with a 0.1 tolerance. Example: range 3 still attacks a target at 3.05, but
        // one at 3.2 cancels when cancelIfLoseRange is set. A null attack makes the lifted
        // comparison false. Depending on onCancelSkipTurn, a cancel ends the turn or plays a
        // forced miss.
        if (unit.currentAttackData.attackMode == AIBehavior.AttackMode.Tile)
        {
            if (unit.attack?.intendedMainTarget
                .DistanceTo(unit) > unit.currentAttackData.range + 0.1f
                && unit.currentAttackData.cancelIfLoseRange)
            {
                if (unit.currentAttackData.onCancelSkipTurn)
                {
                    CancelAttack();
                    return;
                }
                
                StartAttack(true);
                return;
            }
        }
        
        // A prepared attack that still exists is started; otherwise the attack is cancelled and
        // the turn ends.
        if (unit.attack?.exists == true)
        {
            StartAttack();
        }
        else
        {
            CancelAttack();

            return;
        }
    }

    public void Cast()
    {
        unit.crashContext = "Requesting cast";
        
        // Hidden units, and units whose CAST animation won't start, run the cast events
        // synchronously: start, cast event, then finish.
        if (!unit.isVisible)
        {
            unit.OnCastStart.Invoke();
            unit.CastAnimEvent();
            unit.FinishCast();
            
            return;
        }
        
        unit.crashContext = "Requesting cast: waiting for anim event callback";
        if (unit .SetAnimState(Unit.AnimState.CAST))
        {
            unit.OnCastStart.Invoke();
        }
        else
        {
            unit.crashContext = "Requesting cast: could not start anim, bypassed";
            
            unit.OnCastStart.Invoke();
            unit.CastAnimEvent();
            unit.FinishCast();
        }
    }

    public void StartAttack(bool forceMiss = false)
    {
        // Targeting rules are copied from the current attack data before the unit starts the
        // attack.
        unit.attack.targetType = unit.currentAttackData.targetType;
        unit.attack.losBehavior = unit.currentAttackData.losBehavior;

        unit.LookTowards(unit.attack.intendedMainTarget.GetTile());
        unit.StartAttack(forceMiss);
    }

    public override void OnAttackAnimEvent()
    {
        EnemyUtils.DestroyShootHighlight(this);
    }

    public override void OnAttackTry(Attack.EntityHit h)
    {
        unit.SetVisible(true, false);
    }
    
    public override void OnAttackMiss(Attack.EntityHit h)
    {
        consecutiveMisses ++;
    }
    
    public override void OnAttackImpact(Attack.EntityHit h)
    {
        consecutiveMisses = 0;
    }

    public override void OnTakeDamageTry()
    {
        // Damage wakes the whole squad if there is one, otherwise just this unit, with the
        // surprise feedback.
        if (squad)
        {
            squad?.ActivateAllSquad();
            return;
        }
        
        Activate(true);
    }

    public override void OnTakeDamageImpact(int i)
    {
        if (unit.isVisible)
        {
            EnemyUtils.GetInfoBox(this);
        }

        // Damage taken adds to the hero's per-turn damage total, and elites and bosses raise their
        // own events.
        Managers.HERO.player.damageDealtThisTurn += i;
        
        if (unit.data.type == UnitData.Type.Elite)
        {
            U.OnEliteTakeDamage.Invoke();
        }
        
        if (unit.data.type == UnitData.Type.Boss)
        {
            U.OnBossTakeDamage.Invoke();
        }
    }

    public override void OnTakeNonLethalDamageImpact()
    {
        EnemyUtils.TryApplyStunChance(this);
    }

    public override void OnUpdateHealthBar()
    {
        // On lost health the info box shows it; for a hidden unit the box is turned off again
        // after 1 second.
        bool hasLostHP = unit.maxHealth > unit.currentHealth;
        
        if (hasLostHP)
        {
            EnemyUtils.GetInfoBox(this)?.SetHasLostHP(hasLostHP);

            if (!unit.isVisible)
            {
                this.Wait(1, () =>
                {
                    infoBox?.Disable();
                });
            }
        }
    }

    public bool canStatBuff
    {
        get
        {
            // A maxBuffCount of 0 or less means unlimited. Example: with a max of 2, buffs are
            // allowed at counts 0 and 1 and refused at 2.
            return unit.data.behavior.maxBuffCount<=0
                    || statBuffCount < unit.data.behavior.maxBuffCount;
        }
    }

    public bool CanBuffAnyTarget()
    {
        // True only if buffs remain and at least one candidate target passes CanTargetWithBuff.
        return canStatBuff
               && this.GetBuffTargets().Any(CanTargetWithBuff);
    }

    public bool CanTargetWithBuff(ITargetableEntity target)
    {
        if (target == null)
        {
            return false;
        }
        
        // A unit may only target itself when buffItsOwner is set or the buff type is SELF.
        if (target as Unit == unit
            && unit.data.behavior.buffItsOwner == false
            && unit.data.behavior.buffType != StatBonusData.BuffType.SELF)
        {
            return false;
        }

        // Darkness-invoking buffs skip tiles that already have a darkness area.
        if (!target.GetTile().darknessArea.IsEmpty()
            && unit.data.behavior.statBonusOnBuffingAction
                .Any(s => s.type == StatBonusData.StatType.INVOKE_DARKNESS))
        {
            return false;
        }

        // Units sharing this unit's data are skipped unless buffSameArchetypes is set or the buff
        // type is SELF.
        if (target is Unit otherUnit && otherUnit.data == unit.data
            && unit.data.behavior.buffSameArchetypes == false
            && unit.data.behavior.buffType != StatBonusData.BuffType.SELF)
        {
            return false;
        }

        // Without stacking, a target is refused if the first bonus's stat already has a modifier
        // from a unit with the same data (checked when any BASE bonus exists), or if it already
        // has a STATUS bonus's status. Because && binds tighter than ||, these are two separate
        // conditions.
        if (!unit.data.behavior.buffCanStack)
        {
            if (unit.data.behavior.statBonusOnBuffingAction
                .Any(s => target is Unit && s.type == StatBonusData.StatType.BASE)
                && ((Unit)target).stats.GetStat(unit.data
                        .behavior.statBonusOnBuffingAction.First()
                        .statName)
                    .modifiers.Any(m => m.source == StatModifier.SourceType.UNIT
                                        && m.unitSource.unit?.data == unit?.data)
                || unit.data.behavior.statBonusOnBuffingAction
                    .Any(s => s.type == StatBonusData.StatType.STATUS
                              && target is Unit
                              && EnemyUtils.AlreadyHasStatus((Unit)target, s.status))
                )
            {
                return false;
            }
        }

        return true;
    }

    private List<ITargetableEntity> GetEveryEnemyAndSkeletonBones()
    {
        var targets = new List<ITargetableEntity>();
        // Living enemies and skeleton bones, each filtered through CanTargetWithBuff.
        targets.AddRange(U.enemies.Where(CanTargetWithBuff));
        targets.AddRange(U.otherDamageableEntities.Where(e => e is SkeletonBones && CanTargetWithBuff(e as ITargetableEntity)).Select(e => e as ITargetableEntity));

        return targets;
    }

    private List<ITargetableEntity> GetBuffTargets()
    {
        switch (unit.data.behavior.buffType)
        {
            case StatBonusData.BuffType.SELF:
                return unit.ToSingletonList<ITargetableEntity>().ToList();
            case StatBonusData.BuffType.SQUAD:
                return (squad == null ? unit.ToSingletonList().ToList() : squad.squadMembers).ToList<ITargetableEntity>();
            case StatBonusData.BuffType.EVERY_ENEMY:
                return GetEveryEnemyAndSkeletonBones();
            case StatBonusData.BuffType.AOE:
                return GeometryUtils.Circle(unit.tile, unit.data.behavior.AOEBuffRadius)
                    .Select(t => t.entity)
                    .NotNull()
                    .Where(u => ((u is Unit unit && unit.isEnemy) || u is SkeletonBones) && CanTargetWithBuff(u))
                    .Distinct()
                    .ToList<ITargetableEntity>();
            // The nearest valid enemy is chosen, with lower health breaking ties, inside the buff
            // radius when hasMaxBuffRange is set. With no match the list holds one null entry,
            // which NotNull and CanTargetWithBuff later drop.
            case StatBonusData.BuffType.NEAREST:
                return unit.data.behavior.hasMaxBuffRange
                    ? GeometryUtils.Circle(unit.tile, unit.data.behavior.AOEBuffRadius)
                        .Select(t => t.unit)
                        .NotNull()
                        .Where(u => u.isEnemy && CanTargetWithBuff(u))
                        .Distinct()
                        .OrderBy(u => u.DistanceTo(unit))
                        .ThenBy(u => u.currentHealth)
                        .FirstOrDefault()
                        .ToSingletonList<ITargetableEntity>()
                        .ToList()
                    : U.enemies
                        .NotNull()
                        .Where(CanTargetWithBuff)
                        .OrderBy(u => u.DistanceTo(unit))
                        .ThenBy(u => u.currentHealth)
                        .FirstOrDefault()
                        .ToSingletonList<ITargetableEntity>()
                        .ToList();
            case StatBonusData.BuffType.HERO:
                return ((ITargetableEntity)Managers.HERO).ToSingletonList().ToList();
            default:
                // An unknown buff type returns null, which StatBuffAction treats as having no
                // targets.
                return null;
        }
    }

    public void StatBuffAction()
    {
        var targets = this.GetBuffTargets();

        if (targets == null)
        {
            
        }
        else
        {
            // Targets are filtered again, because NotNull and CanTargetWithBuff drop entries that
            // became invalid since they were collected.
            targets
                .NotNull()
                .Where(CanTargetWithBuff)
                .ForEach(entity =>
                {
                    // One darkness object is spawned on the target's tile for each INVOKE_DARKNESS
                    // bonus.
                    unit.data.behavior.statBonusOnBuffingAction.Where(s => s.type == StatBonusData.StatType.INVOKE_DARKNESS)
                        .ForEach(s =>
                        {
                            InvokeDarkness(entity.GetTile());
                        });
                    
                    (entity as Unit)?.Buff(unit.data.behavior.statBonusOnBuffingAction, source: StatModifier.SourceType.UNIT,
                        unitSource: unit);

                    // A unit buffing itself gets no link line.
                    if (entity is Unit && (Unit)entity == unit)
                    {
                        return;
                    }

                    // A three-point line from this unit's chest to the target's chest, or to the
                    // tile's high position for bones, fades its intensity over 2 seconds and is
                    // then destroyed.
                    var lr = Instantiate(Managers.U.data.protectedPowerLineFX, Vector3.zero,
                        Quaternion.identity, Managers.B.VFXHolder).GetComponent<LineRenderer>();

                    if (lr != null)
                    {
                        lr.positionCount = 3;
                        lr.SetPosition(0, unit.chest);
                        lr.SetPosition(1, Vector3.Lerp(unit.chest, (entity as Unit)?.chest ?? entity.GetTile().highPos, 0.5f));
                        lr.SetPosition(2, (entity as Unit)?.chest ?? entity.GetTile().highPos);
                        lr.SetMaterialParam("_intensity", 1);
                        lr.TweenMaterialParamTo("_intensity",0, 2, Style.EASE).ThenDestroy(lr);
                    }
                });
        }

        if (unit.data.behavior.buffActionFX)
        {
            Instantiate(unit.data.behavior.buffActionFX, transform.position,
                Quaternion.identity, Managers.B.VFXHolder);
        }
        
        // The count rises even when no target was buffed, so it limits buff actions, not
        // successful buffs.
        statBuffCount ++;
        
    }

    public void InvokeDarkness(Tile tile)
    {
        Instantiate(Managers.B.data.darknessPrefab, tile.highPos,
            Quaternion.identity, tile.visualsHolder);
    }

    public void CastInvoc()
    {
        for (int i = 0; i < unit.data.behavior.invocCountOnCast; i++)
        {
            // The cap counts live invoked units plus invoked bones; a negative maxInvocCount means
            // no cap.
            int totalInvocCount = unit.invokedUnits.Count + unit.invokedUnitsAsBones.Count;
            
            if (unit.data.behavior.maxInvocCount < 0 
                || totalInvocCount < unit.data.behavior.maxInvocCount)
            {
                int bomberCount = squad == null
                    ? 0
                    : squad.squadMembers.Count(u => u.data.behavior.pattern == AIPatternMaker.Pattern.Bomber)
                      + squad.bones.NotNull().Count(b => b?.unit?.data.behavior.pattern == AIPatternMaker.Pattern.Bomber);

                // Bombers are excluded once the squad has a non-negative limit and has reached it.
                // Example: limit 2 and 2 bombers means no more bombers are summoned.
                bool ignoreBombers = squad != null && squad.bomberLimit >= 0 && !(bomberCount < squad.bomberLimit);
                
                var invocs = behavior.invocPrefab.Where(u => ignoreBombers == false || u.data.behavior.pattern != AIPatternMaker.Pattern.Bomber).ToList();
                
                // If every prefab is excluded, the loop stops early.
                if (invocs.IsEmpty())
                    break;

                Unit invocation = invocs.Random();
                
                InvokeUnit(invocation);
            }
        }
    }

    public void InvokeUnit(Unit invocation)
    {
        Tile spawnTile;
        

        // Invokers spawn on the adjacent free tile closest to the hero; other patterns pick a
        // random tile within radius 2.5.
        if (unit.data.behavior.pattern == AIPatternMaker.Pattern.Invoker)
        {
            spawnTile = TileUtils.AdjacentTiles(unit.tile)
                .Where(t => t.CanSpawnSomethingOnIt() 
                            && t.builder.currentPropHidesFloor == false
                            && t.builder.hideFloorVisual == false)
                .OrderBy(t => t.SqrDistanceTo(HERO.tile))
                .FirstOrDefault();
        }
        else
        {
            spawnTile = GeometryUtils.Circle(unit.tile, 2.5f)
                .Where(t => t.CanSpawnSomethingOnIt()
                            && t.builder.currentPropHidesFloor == false
                            && t.builder.hideFloorVisual == false)
                .Shuffle()
                .FirstOrDefault();
        }

        // Fallback: the nearest valid tile within radius 4. If there is none, nothing is summoned
        // and no FX plays.
        if (spawnTile == null)
        {
            spawnTile = GeometryUtils.Circle(unit.tile, 4)
                .Where(t => t.CanSpawnSomethingOnIt()
                            && t.builder.currentPropHidesFloor == false
                            && t.builder.hideFloorVisual == false)
                .OrderBy(t => t.SqrDistanceTo(unit.tile))
                .FirstOrDefault();

            if (spawnTile == null)
            {
                return;
            }
        }

        Instantiate(behavior.invocFX, spawnTile.highPos, Quaternion.identity, B.VFXHolder);
        
        // Bones-only invokers spawn bones tied to this unit and squad for prefabs that leave
        // bones; otherwise a live unit is spawned, registered with the manager and added to the
        // squad.
        if (unit.data.behavior.invokeBonesOnly && invocation.data.spawnBonesOnDeath)
        {
            var bones = Instantiate(invocation.data.bones, spawnTile.highPos,
                transform.rotation, transform.parent);
            bones.Initialize(invocation.data.bonesRespawnDelay,invocation.data.bonesHP,invocation.data.respawnHPMultiplier, squad, invocation, RewardSpawner.Reward.None, "");
            bones.invokedByUnit = unit;
            unit.invokedUnitsAsBones.Add(bones);
        }
        else
        {
            var inv = Instantiate(invocation, spawnTile.highPos, transform.rotation, transform.parent);
            inv.invokedByUnit = unit;
            unit.invokedUnits.Add(inv);
            inv.unitPrefab = invocation;
            U.AddUnit(inv);
            U.OnEnemySpawned.Invoke();
            squad?.AddUnitToSquad(inv);
        }
    }

    /// <summary>
    /// Skipped for owner, same-archetype and already-applied cases, and for non-stacking duplicates
    /// from units with the same data. Each aura stat gets its own modifier copy tagged with this
    /// unit as source, so removal can match it.
    /// </summary>
    public void AuraBuffUnit(Unit other)
    {
        if (!appliesAuraBuff)
        {
            return;
        }
        
        if (!unit.data.auraBuffItsOwner && unit == other)
        {
            return;
        }

        if (!unit.data.auraBuffSameArchetypes && unit.data == other.data)
        {
            return;
        }

        if (other.buffedByUnits.Contains(unit))
        {
            return;
        }

        if (!unit.data.buffCanStack 
            && other.buffedByUnits.Any(u => u.data == unit.data))
        {
            return;
        }
        
        other.buffedByUnits.Add(unit);
        
        unit.data.auraStatBuff.ForEach(s =>
        {
            var mod = new StatModifier(s.modifier);
            mod.source = StatModifier.SourceType.UNIT;
            mod.unitSource = unit;
            other.AddModifierStat(s.statName,mod);
        });
    }

    /// <summary>
    /// Removes only modifiers this unit added, matched by source metadata, then drops the unit from
    /// the target's buffedByUnits.
    /// </summary>
    public void AuraBuffRemoveUnit(Unit other)
    {
        if (!appliesAuraBuff)
        {
            return;
        }
        
        if (!other.buffedByUnits.Contains(unit))
        {
            return;
        }

        unit.data.auraStatBuff.ForEach(s =>
        {
            other.RemoveModifierStat(s.statName,s.ComputeModifierMetadata(StatModifier.SourceType.UNIT, unit));
        });

        other.buffedByUnits.Remove(unit);
    }

    public void DeactivateAuraBuff()
    {
        if (!appliesAuraBuff)
        {
            return;
        }

        // Strips this aura from every unit first, while appliesAuraBuff is still true, since the
        // remove path checks that flag.
        U.RemoveAuraBuffOnAll(this);
        
        auraBuffActivated = false;
    }
    
    public void StartDig()
    {
        unit.crashContext = "Starting digging";
        
        // Only dig-moving behaviors that are not already digging and not stunned start a dig.
        // While digging the unit is untargetable and counts as off its tile.
        if (!unit.data.behavior.digWhenMoving || isDigging)
        {
            return;
        }

        if (currentlyStunned)
        {
            return;
        }
        
        if (!unit.isVisible)
        {
            unit.SetVisible(true, false);
        }
        
        digNextTurn = false;
        isDigging = true;
        unit.SetDigging(true);
        unit.SetAnimState(Unit.AnimState.DIG);
        unit.unTargetable = true;
        unit.physicallyNotOnTile = true;
        
        unit.crashContext = "Starting digging: waiting for anim event callback";
    }

    public void StopDig()
    {
        // Reverses StartDig's flags; it does nothing if no dig is running.
        if (!unit.data.behavior.digWhenMoving || !isDigging)
        {
            return;
        }

        isDigging = false;
        unit.SetDigging(false);
        unit.unTargetable = false;
        unit.physicallyNotOnTile = false;
    }

    public override void OnDeathImpactWhileVisible()
    {
        TileUtils.UpdateSeebehind();

        
        if (infoBox)
        {
            infoBox.Disable();
        }

    }

    /// <summary>
    /// Death cleanup clears marks, stun, orb anchor, aim lines and auras, and removes the unit from
    /// its squad before raising death events. The GameObject is destroyed 5 seconds later.
    /// </summary>
    public override void OnDeathImpact()
    {
        EnemyUtils.Unmark(this);
        
        EnemyUtils.Unstun(this);

        EnemyUtils.TryUnAnchorOrb(this);

        EnemyUtils.DestroyShootHighlight(this);

        if (linkMarkFX != null)
        {
            linkMarkFX.ScaleTo(Vector3.zero, 0.2f).ThenDestroy();
        }

        U.RemoveAuraBuffOnAll(this);
        
        squad?.RemoveUnitFromSquad(unit);
        
        U.OnEnemyDeath.Invoke();
        
        AchievementUtils.IncrementAchievement(S, Achievements.Type.KILL_ENEMIES);
        
        if(unit.data.type == UnitData.Type.Elite)
        {
            OnDeathElite();
        }
        else if(unit.data.type == UnitData.Type.Boss)
        {
            OnDeathBoss();
        }

        // Loot and on-kill effects apply only when health has actually reached 0.
        if (unit.currentHealth <= 0)
        {
            OnDeathByCombat();
        }

        if (unit.deathSource == HERO)
        {
            HERO.player.enemyKilledThisTurn ++;
        }

        this.Wait(5f, () => Destroy(gameObject));
    }

    public void OnDeathElite()
    {
        U.OnEliteDeath.Invoke();
        
        AchievementUtils.IncrementAchievement(S, Achievements.Type.KILL_ELITES);
        
        // The main-quest event fires only if the quest's progress condition is killing elites.
        if (L.mainQuest.progressCondition == Quest.ProgressCondition.KillElites)
        {
            unit.OnDeathImpactIfMainQuest.Invoke();
        }
    }

    public void OnDeathBoss()
    {
        U.OnBossDeath.Invoke();
        
        // The main-quest event fires only if the quest's progress condition is killing a boss.
        if (L.mainQuest.progressCondition == Quest.ProgressCondition.KillBoss)
        {
            unit.OnDeathImpactIfMainQuest.Invoke();
        }
    }

    public void OnDeathByCombat()
    {
        // Loot is dropped only when a reward is set and the unit does not leave bones.
        if (lootOnDeath != RewardSpawner.Reward.None
            && !unit.data.spawnBonesOnDeath)
        {
            B.CreateReward(lootOnDeath, unit.tile, powerUpLootOnDeath, false);
        }

        if (unit.deathSource == HERO)
        {
            PowerUtilsPlayer.OnKillEnemy(unit);
        }
    }

    public override void OnFinishDeathAnim()
    {
        EnemyUtils.Dissolve(this);
    }

    /// <summary>
    /// Removes the unit from its squad again when the object is destroyed.
    /// </summary>
    public void OnDestroy()
    {
        squad?.RemoveUnitFromSquad(unit);
    }
}
