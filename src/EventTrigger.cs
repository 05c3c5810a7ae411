/*
 * Fires the OnTrigger UnityEvent when a chosen condition is met: OnStep is called for a Step
 * trigger, a qualifying phase starts, the enemy count is zero after an enemy death, or once just
 * after enabling. OnEnable arms the trigger after short delays. It subscribes to Managers.U
 * events, bakes the tile area for Step triggers, and registers this component on each covered tile
 * through AddTrigger a frame or two later. Trigger counts firings in triggers and may call
 * Deactivate, which unregisters from the tiles and then shrinks and destroys the object. While
 * needUpdateAltitude is set, the height follows the average altitude of the tiles, snapped to tide
 * steps.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

public class EventTrigger : MonoBehaviour
{
    /// <summary>
    /// Selects how OnEnable arms the trigger: Step fires through OnStep, Turn through OnPhaseStart,
    /// AllEnemiesDead through OnEnemyDeath, and Start fires once, one frame after enabling.
    /// </summary>
    public enum TriggerType {
        Step,
        Turn,
        AllEnemiesDead,
        Start
    }

    public TileArea tileArea = new TileArea(Color.red);
    public UnityEvent OnTrigger;
    public TriggerType triggerType;
    public int startDelay;
    public int repeatDelay = 1;
    public bool triggerOnce = true;
    /// <summary>
    /// Any value of zero or below means no firing limit in NeedDeactivateAfterTrigger, and the
    /// limit only acts through deactivation when destroyWhenDone is set. Exactly 0 makes OnEnable
    /// deactivate at once.
    /// </summary>
    public int maxTriggers = -1;
    public bool active = true;
    public bool destroyWhenDone;
    /// <summary>
    /// When true, Trigger still fires while this component or its object is disabled.
    /// </summary>
    public bool triggerDisabled;
    public bool unique;
    public bool preventSeeBehind;
    public bool disableWhenCondition;
    public LifetimeQuest disableCondition;
    public bool editState;

    /// <summary>
    /// Count of firings so far, read by the triggerOnce guard and the maxTriggers limit.
    /// </summary>
    public int triggers;
    /// <summary>
    /// One-shot flag: UpdateAltitude clears it after repositioning, so it must be set again to
    /// re-snap the height.
    /// </summary>
    public bool needUpdateAltitude;

    
    /// <summary>
    /// With triggerOnce off, startDelay only marks the first firing turn, hence the "First" prefix.
    /// </summary>
    public string StartDelayLabel() => (triggerOnce ? "" : "First ") + "Trigger On Turn";

    public bool Repeat() {
        return triggerType == TriggerType.Turn && !triggerOnce;
    }

    public List<Tile> tiles => tileArea.tiles;
    
    public void BakeTileArea() {
        tileArea.Update(gameObject);
    }

    public void Reset() {
        BakeTileArea();
    }

    public void OnEnable() {
        // Deactivate does not return from OnEnable, but it clears active, so any later Trigger
        // call returns early while the object scales out.
        if (disableWhenCondition && disableCondition.IsFulfilled()) { Deactivate(); }
        if (maxTriggers == 0) { Deactivate(); }
        if (triggerType == TriggerType.AllEnemiesDead) {
            // AllEnemiesDead waits 0.1 s before subscribing and registers on tiles one frame after
            // that; the return below skips the frame-based path.
            DelayUtils.Wait(this, 0.1f, () => {
                if (triggerType == TriggerType.AllEnemiesDead) {
                    Managers.U.OnEnemyDeath.AddListener(OnEnemyDeath);
                }
                DelayUtils.WaitOneFrame(this, () => { tiles?.ForEach(AddTrigger); });
                UpdateAltitude();
            });
            return;
        }
        // A Turn trigger also checks the current phase right after subscribing, so it can fire for
        // the phase that is already running when it is enabled.
        DelayUtils.WaitOneFrame(this, () => {
            if (triggerType == TriggerType.Start) { Trigger(); }
            if (triggerType == TriggerType.Step) { BakeTileArea(); }
            if (triggerType == TriggerType.Turn) {
                Managers.U.OnPhaseStart.AddListener(OnPhaseStart);
                OnPhaseStart();
            }
            UpdateAltitude();
        });
        // Registration runs two frames after enabling, one frame after the Step bake above, so
        // AddTrigger iterates the baked tiles.
        DelayUtils.WaitForFrames(this, 2, () => { tiles?.ForEach(AddTrigger); });
    }

    public void Update() {
        UpdateAltitude();
        tileArea.Update();
    }

    public void UpdateAltitude() {
        if (!needUpdateAltitude) { return; }
        // With no tiles the flag stays set, so Update retries every frame.
        if (tiles.Count == 0) { return; }
        // Null tiles count as deep-water altitude. Example: altitudes 0.2 and 0.5 average 0.35;
        // with tideSteps 4, 0.35 × 4 = 1.4 rounds to 1, giving Y = 0.25.
        float altitude = tiles.Select(t => t == null ? Managers.B.data.deepWaterAltitude : t.altitude).Average();
        this.SetY((altitude * Managers.B.data.tideSteps).Round() / (float) Managers.B.data.tideSteps);
        needUpdateAltitude = false;
    }

    public void OnStep() {
        if (triggerType == TriggerType.Step) { Trigger(); }
    }

    public void OnPhaseStart() {
        if (NeedTriggerOnTurn(Managers.U.currentPhase)) { Trigger(); }
    }

    public void OnEnemyDeath() {
        if (triggerType == TriggerType.AllEnemiesDead && Managers.U.enemies.Count == 0) { Trigger(); }
    }

    /// <summary>
    /// Example with startDelay 2, repeatDelay 3 and triggerOnce off: turns 2, 5 and 8 pass, while
    /// turn 4 fails because (4 - 2) % 3 = 2. A repeatDelay below 1 is treated as 1. With
    /// triggerOnce on, any turn at or after startDelay passes until the first firing.
    /// </summary>
    public bool NeedTriggerOnTurn(int turn) {
        if (triggerType != TriggerType.Turn) { return false; }
        if (turn < startDelay) { return false; }
        if (triggerOnce && triggers > 0) { return false; }
        if (!triggerOnce && (turn - startDelay) % repeatDelay.AtLeast(1) != 0) { return false; }
        return true;
    }

    /// <summary>
    /// The counter rises before listeners run, so they see the new count.
    /// </summary>
    public void Trigger() {
        if (triggerOnce && triggers > 0) { return; }
        if (!active) { return; }
        if (!isActiveAndEnabled && !triggerDisabled) { return; }
        triggers++;
        OnTrigger.Invoke();
        if (NeedDeactivateAfterTrigger()) {
            Deactivate();
        }
    }

    public void DebugTest() {
        Debug.Log($"trigger {name}");
    }

    /// <summary>
    /// Self-destruction needs destroyWhenDone; then once mode always deactivates, and repeating
    /// mode deactivates only after a positive maxTriggers is reached.
    /// </summary>
    public bool NeedDeactivateAfterTrigger() {
        if (!destroyWhenDone) { return false; }
        if (triggerOnce) { return true; }
        if (maxTriggers > 0 && triggers >= maxTriggers) { return true; }
        return false;
    }

    /// <summary>
    /// Unregistering and clearing active happen before the 0.5 s shrink, so the trigger is inert
    /// while it animates; Unity also calls OnDestroy when the object is finally destroyed.
    /// </summary>
    public void Deactivate() {
        OnDestroy();
        this.ScaleTo(0, 0.5f, Style.Io)
            .ThenDestroy(gameObject);
    }

    public void DeactivateNextFrame() {
        if (!isActiveAndEnabled) { return; }
        DelayUtils.WaitOneFrame(this, Deactivate);
    }

    public void OnDestroy() {
        active = false;
        tiles?.ForEach(RemoveTrigger);
    }

    public void RemoveTrigger(Tile t) {
        if (t == null) { return; }
        t.triggers.Remove(this);
        // Both tile references are cleared only when this trigger holds uniqueTrigger.
        if (t.uniqueTrigger == this) {
            t.uniqueTrigger = null;
            t.skinRewardUniqueTrigger = null;
        }
    }

    public void AddTrigger(Tile t) {
        if (t == null) { return; }
        t.triggers.Add(this);
        // uniqueTrigger is claimed only when unique is set, but skinRewardUniqueTrigger is set
        // whenever a SkinReward sits on this object.
        if (unique) {
            t.uniqueTrigger = this;
        }
        if (GetComponent<SkinReward>() != null) {
            t.skinRewardUniqueTrigger = GetComponent<SkinReward>();
        }
    }
}
