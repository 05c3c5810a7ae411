/*
 * Runs one level-exit portal through two stages. Unlock marks it unlocked and can open it at once;
 * Open enables the trigger collider and tweens the active shader parameter, then shows the open
 * visuals with a camera shake. Entering, through CheckAscensionOrEnter or from Open when the hero
 * already stands on the portal tile, calls Managers.PORTALS.Teleport. Each step is guarded by the
 * enabled, unlocked and open checks, so calls made out of order return without effect. The portal
 * also shows a preview of the next level's reward, and HidePreview hides its own preview while
 * re-showing the previews on the other portals.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;

public class Portal : SerializedMonoBehaviour
{
    public bool isEvil => Managers.PORTALS.evilPortal == this;

    public UnityEvent OnUnlock;
    public UnityEvent OnOpen;
    public UnityEvent OnEnter;
    public bool editState;

    public bool unlocked;
    public bool open;
    public RewardSpawner.Reward nextLevelReward;

    public GameObject unlockedVisuals;
    public Renderer meshRenderer;
    public EventTrigger trigger;
    public GameObject triggerCollider;
    public Material challengeMapChangeMaterial;
    public GameObject previewVisuals;
    public Dictionary<RewardSpawner.Reward, GameObject> rewardPreviews;
    public GameObject previewDisappearFxPrefab;

    /// <summary>
    /// The first trigger tile, or null when the trigger covers none.
    /// </summary>
    public Tile tile => trigger.tiles.FirstOrDefault();

    /// <summary>
    /// Adds the tiles from GeometryUtils.Circle around the portal tile, radius 4, to the tide's
    /// excluded tiles.
    /// </summary>
    public void SetTideToIgnoreAround() {
        Tide.excludedTiles.Add(GeometryUtils.Circle(tile, 4));
    }

    public void Start() {
        // Without a tile, Start does nothing; otherwise the floor tile's base visuals are hidden
        // and its visual children destroyed immediately.
        if (tile == null) { return; }
        tile.baseVisuals.SetActive(false);
        tile.visualsHolder.Children().DestroyImmediate();
    }

    public void ActivatePortal() => GetComponentInChildren<InteractibleSounds>().StartLoop();

    public void SetRewardPreview(RewardSpawner.Reward reward) {
        // A None reward shows no preview and leaves nextLevelReward unchanged.
        if (reward == RewardSpawner.Reward.None) { return; }
        previewVisuals.SetActive(true);
        // The dictionary indexer throws on a reward with no entry; the ?. only skips a null value.
        rewardPreviews[reward]?.SetActive(true);
        nextLevelReward = reward;
    }

    public void HidePreview() {
        // Returns unless double portals are enabled for this build: doublePortalsDemo decides in
        // demo builds, and doublePortals decides otherwise.
        if ((!Managers.S.buildData.onlyUseDemoContent() || !Managers.L.data.doublePortalsDemo) &&
            (Managers.S.buildData.onlyUseDemoContent() || !Managers.L.data.doublePortals)) {
            return;
        }
        Managers.PORTALS.allPortals.ForEach(p => {
            p?.previewVisuals?.SetActive(p != this);
        });
        Instantiate(previewDisappearFxPrefab, transform.position + Vector3.up, Quaternion.identity, transform);
    }

    public void OnHoverEnter() {
        this.TweenMaterialParamTo("_isHover", 1, 0.5f, Style.Linear);
    }
    
    public void OnHoverExit() {
        this.TweenMaterialParamTo("_isHover", 0, 0.5f, Style.Linear);
    }

    public void Unlock(bool withOpen) {
        if (!isActiveAndEnabled) { return;  }
        if (unlocked) { return; }
        unlocked = true;
        OnUnlock.Invoke();
        meshRenderer.material.SetFloat("_moveHighlightOffset", -1);
        if (Managers.S.currentRun.currentlyInChallengeArea) {
            meshRenderer.material = challengeMapChangeMaterial;
        }
        if (withOpen) { Open(); }
    }
    
    public void Open() {
        if (!isActiveAndEnabled) { return;  }
        triggerCollider.SetActive(true);
        open = true;
        OnOpen.Invoke();
        // Open visuals appear only when the 0.25 s tween ends, while Enter below may already run
        // if the hero stands on the portal tile.
        meshRenderer.material.TweenMaterialParamTo("_isActive", 1, 0.25f, Style.Linear).Then(EnableOpenVisuals);
        if (Managers.HERO.tile == trigger.tiles.FirstOrDefault()) {
            Enter();
        }
    }

    public void EnableOpenVisuals() {
        Managers.CAM.Shake(Managers.CAM.data.bigShake);
        Instantiate(Managers.PORTALS.openFx, transform.position, Quaternion.identity, transform);
        unlockedVisuals.SetActive(true);
    }

    public void CheckAscensionOrEnter() {
        if (!isActiveAndEnabled) { return;  }
        if (!unlocked) { return; }
        if (!open) { return; }
        if (NeedOpenCalamityMenu()) {
            Managers.UI.OpenCalamityMenu();
        } else {
            Enter();
        }
    }
    
    /// <summary>
    /// The calamity menu replaces entering only after at least one won run and when ascension is
    /// enabled for this build type: the demo flag in demo builds, the full flag otherwise.
    /// </summary>
    public static bool NeedOpenCalamityMenu() {
        if (AchievementUtils.Get(Managers.S.save.lifetimeAchievements, Achievements.Type.WIN_RUNS) <= 0) { return false; }
        if (Managers.S.buildData.onlyUseDemoContent()) {
            return Managers.L.data.enableAscensionDemo;
        }
        return Managers.L.data.enableAscension;
    }

    public void Enter() {
        if (!isActiveAndEnabled) { return;  }
        if (!unlocked) { return; }
        if (!open) { return; }
        OnEnter.Invoke();
        Managers.PORTALS.Teleport(this);
    }
}
