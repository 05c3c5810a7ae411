/*
 * Singleton that drives a room's exit portals. Init shows either one central portal or a
 * left/right pair. The choice depends on the double-portal setting and on whether the next room
 * has a second reward. Init may then add the evil portal and fill reward previews. UnlockPortals
 * and OpenPortals act on every active portal and raise their events. Teleport starts the exit
 * sequence through chained waits of 0.1, 1 and 0.75. That sequence ends in the demo end screen or
 * LeaveRoom.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Renrovio.CoolUtils;
using static Renrovio.CoolUtils.RandomUtils;
using System.Linq;
using Renrovio.CoolerTween;

public class PortalManager : MonoBehaviour
{
    /// <summary>
    /// Rebuilt on every read. It drops unassigned or destroyed portals and those not active and
    /// enabled. As a result, UnlockPortals and OpenPortals reach only the portals that Init turned
    /// on.
    /// </summary>
    public List<Portal> allPortals =>
            new List<Portal>() { singlePortal, leftPortal, rightPortal, evilPortal }
            .NotNull()
            .Where(p => p != null && p.isActiveAndEnabled)
            .ToList();
    
    public UnityEvent2 OnUnlockPortals;
    public UnityEvent2 OnOpenPortals;
    public UnityEvent2 OnEnterPortal;

    public bool editState;

    /// <summary>
    /// Moves the parent to the single portal's world position and rotation, then zeroes the
    /// portal's local pose. The portal stays where it was, but its parent now carries the
    /// placement.
    /// </summary>
    public void FixPortal()
    {
        var root = singlePortal.transform.parent;
        root.position = singlePortal.transform.position;
        root.rotation = singlePortal.transform.rotation;
        
        singlePortal.transform.localPosition = Vector3.zero;
        singlePortal.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Only the local position is checked, so a rotation-only offset does not trigger FixPortal.
    /// </summary>
    public bool NeedFixPortal() =>
        singlePortal.transform.localPosition != Vector3.zero;

    public bool portalsUnlocked;

    public Portal enteredPortal;

    public RewardSpawner rewardSpawner;
    public Portal singlePortal;
    public Portal leftPortal;
    public Portal rightPortal;
    public Portal evilPortal; // Portal that appears in some rooms and needs multiple hits to go into

    public GameObject openFx;
    public GameObject teleportFx;
    public GameObject teleportFxEvil;

    private static PortalManager _instance;
    /// <summary>
    /// Uses the cached instance, or searches the scene for one when nothing is cached.
    /// </summary>
    public static PortalManager instance => _instance != null ? _instance : (_instance = FindObjectOfType<PortalManager>() ?? _instance);

    /// <summary>
    /// The first PortalManager to wake claims the singleton. Any later one destroys its own
    /// GameObject.
    /// </summary>
    public void Awake()
    {
        if (_instance == null)
            _instance = this;
        if (_instance != this)
            Destroy(gameObject);
    }

    /// <summary>
    /// Order matters here. ActivateRewardPreviews checks evilPortal.isActiveAndEnabled, so it has
    /// to run after the evil portal may have been activated.
    /// </summary>
    public void Init()
    {
        ActivateNormalPortals();
        if (NeedActivateEvilPortal())
            ActivateEvilPortal();
        if (NeedFixPortal())
            FixPortal();
        bool showEnemyPowers = Managers.S.buildData.onlyUseDemoContent() ? Managers.L.data.doublePortalsDemo : Managers.L.data.doublePortals;
        if (showEnemyPowers)
        {
            ActivateRewardPreviews();
        }
    }

    public void ActivateNormalPortals()
    {
        bool showEnemyPowers = Managers.S.buildData.onlyUseDemoContent() ? Managers.L.data.doublePortalsDemo : Managers.L.data.doublePortals;
        // The pair is used when double portals are on and either no next room is known or the next
        // room's reward2 is not None. Example: double portals on and reward2 is None gives the
        // single portal. Double portals off always gives the single portal.
        bool nextRoomShowsMultiplePowers = showEnemyPowers && (Managers.L.nextRoom == null || Managers.L.nextRoom?.reward2 != RewardSpawner.Reward.None);
        singlePortal.gameObject.SetActive(!nextRoomShowsMultiplePowers);
        leftPortal.gameObject.SetActive(nextRoomShowsMultiplePowers);
        rightPortal.gameObject.SetActive(nextRoomShowsMultiplePowers);
        if (nextRoomShowsMultiplePowers) {
            leftPortal.ActivatePortal();
            rightPortal.ActivatePortal();    
        } else {
            singlePortal.ActivatePortal();
        }
    }

    /// <summary>
    /// Each guard below must pass in turn. Only then is evilPortalSpawnRate rolled, so a room can
    /// qualify and still show no evil portal.
    /// </summary>
    public bool NeedActivateEvilPortal()
    {
        if (Managers.L.IsTutorialRun())
            return false;
        if (Managers.B.isHub)
            return false;
        if (Managers.S.currentRun.currentlyInChallengeArea)
            return false;
        if (Managers.S.save.challengePortalUnlocked == 0)
            return false;
        if (Managers.L.currentRoom == null)
            return false;
        // there are rooms where the evil portal only has a percentage spawn chance in certain runs
        if (!(Managers.L.currentRoom.ShowEvilPortal() && Managers.L.currentRoom.evilPortal && Managers.L.currentRoom.evilPortalCondition.IsFulfilled()))
            return false;
        return Managers.L.currentRoom.evilPortalSpawnRate.PercentChance();
    }

    public void ActivateEvilPortal()
    {
        evilPortal.gameObject.SetActive(true);
        evilPortal.ActivatePortal();
        this.WaitOneFrame(() => Managers.PORTALS.evilPortal.SetTideToIgnoreAround());
    }

    /// <summary>
    /// With no next room, no preview is set. The evil portal always previews reward1, the same
    /// reward as the single or left portal.
    /// </summary>
    public void ActivateRewardPreviews()
    {
        if (Managers.L.nextRoom == null)
            return;

        if (Managers.L.nextRoom?.reward2 == RewardSpawner.Reward.None)
        {
            singlePortal.SetRewardPreview(Managers.L.nextRoom.reward1);
        }
        else
        {
            leftPortal.SetRewardPreview(Managers.L.nextRoom.reward1);
            rightPortal.SetRewardPreview(Managers.L.nextRoom.reward2);
        }
        if (evilPortal.isActiveAndEnabled)
        {
            evilPortal.SetRewardPreview(Managers.L.nextRoom.reward1);
        }
    }

    public void SpawnRewards()
    {
        rewardSpawner.StartRewardsSequence();
    }

    /// <summary>
    /// Runs once per manager until portalsUnlocked is reset. When the quest progresses after a room
    /// clear and gives no reward, the portals are unlocked and opened in one step.
    /// </summary>
    public void UnlockPortals()
    {
        if (portalsUnlocked)
            return;

        portalsUnlocked = true;
        bool alsoOpen =
            Managers.B.quest.progressCondition == Quest.ProgressCondition.AfterRoomClear
            && !Managers.B.quest.giveReward;

        allPortals.ForEach(p => p.Unlock(alsoOpen));

        OnUnlockPortals.Invoke();
    }

    public void OpenPortals()
    {
        allPortals.ForEach(p => p.Open());

        OnOpenPortals.Invoke();
    }

    public void Teleport(Portal from)
    {
        // Stored before OnEnterPortal fires, so listeners and the later visual steps can read
        // which portal was taken.
        enteredPortal = from;
        OnEnterPortal.Invoke();
        Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, true);
        Managers.L.RequestPause();
        Managers.U.currentPhase++;

        // Counts toward the one-heart achievement only when the hero has exactly 1 health at the
        // moment of entering.
        if (Managers.HERO.GetCurrentHealth() == 1)
        {
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.FINISHED_MAP_WITH_ONE_HEART);
        }
        
        Tide.NextStep();
        Managers.CAM.FinalZoom();
        // The reward of the chosen portal is written into the save's current run.
        Managers.S.save.currentRun.nextLevelReward = enteredPortal.nextLevelReward;
        
        // Turn analytics are recorded here only in rooms where fighting is disabled.
        if (!Managers.B.enableFight)
            Managers.ANALYTICS.level.turns = Managers.U.currentPhase;

        this.Wait(0.1f, StartTeleportVisuals);
    }

    public void StartTeleportVisuals()
    {
        Managers.HERO.SetAnimState(Unit.AnimState.POWERUP);
        Managers.HERO.TweenMaterialColorTo("_Flicker", Color.white, 1f, Style.CubicIn);
        PowerUtilsPlayer.TriggerConditionalTriggers(ConditionalTriggerPower.TriggerCondition.OnFinishLevel);

        this.Wait(1, EndTeleportVisuals);
    }

    public void EndTeleportVisuals()
    {
        Managers.HERO.visuals.SetActive(false);

        Managers.CAM.Shake(Managers.CAM.data.bigShake);
        // The effect is parented to the entered portal, and the evil variant is used when that
        // portal is evil.
        Instantiate(enteredPortal.isEvil ? teleportFxEvil : teleportFx, enteredPortal.transform.position, Quaternion.identity, enteredPortal.transform);

        this.Wait(0.75f, () =>
        {
            // start new round
            if (Managers.L.RunIsOver() && Managers.S.buildData.onlyUseDemoContent())
            {
                // Null-conditional access makes this a no-op when UIManager or its demo end screen
                // is missing.
                UIManager.instance?.demoEndScreen?.Open();
            }
            else
            {
                LeaveRoom();
            }
        });
    }

    /// <summary>
    /// Leaving the hub starts a new run, while any other room completes its level. In both cases
    /// analytics then learn whether the run is over.
    /// </summary>
    public void LeaveRoom()
    {
        if (Managers.B.isHub)
        {
            Managers.L.TransitionNewRun(Managers.UI.transition, false);
        }
        else
        {
            Managers.L.CompleteLevel();
        }
        
        Managers.ANALYTICS.FinishLevel(Managers.L.RunIsOver());
    }
}
