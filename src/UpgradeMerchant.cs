/*
 * Drives a hub merchant panel that lists purchasable upgrades as rune entries and shows a closeup
 * of one power with its price and a buy button. StartDialogue plays an intro dialogue once per
 * save, tracked by a milestone tag, then opens the panel. Open and Close, guarded by the open
 * flag, slide the holder in and out, pause and resume, switch the camera and HUD, and toggle the
 * Merchant input layer. Buy pays for, activates and counts a purchase, then rebuilds the runes,
 * because the purchase count decides which upgrades are listed.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Renrovio;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button2;
using Image = UnityEngine.UI.Image;
using Scrollbar = UnityEngine.UI.Scrollbar;
using ScrollRect = UnityEngine.UI.ScrollRect;

#endregion

public class UpgradeMerchant : MonoBehaviour
{
    #region VARIABLES

    public Color priceIfCanAfford;
    public Color priceIfCannotAfford;

    public Color upgradeIfCanAfford;
    public Color upgradeIfCannotAfford;

    public DialogueData dialogueOnOpen;
    public bool editState;
    public bool open;
    /// <summary>
    /// Resting height captured in Start; Open tweens back to it and Close tweens to 1100 above it.
    /// </summary>
    public float originalPositionY;
    public UpgradeRune lockedUpgradeRune;

    /// <summary>
    /// When set, SetUpRuneCloseup only refreshes for this power, and Upgrade buys it.
    /// </summary>
    public Power lockedUpgradeCloseup;

    //HOLDERS
    public GameObject holder;
    public CanvasGroup canvasGroup;
    public Transform upgradeRunesHolder;

    public TMP_Text upgradePrice;
    public TMP_Text titleText;

    public Image upgradeCoin;

    public Button upgradeButton;
    public Transform upgradeButtonHolder;
    public TMP_Text upgradeButtonText;
    public GameObject upgradeButtonMaxLevel;
    public Scrollbar scrollbar;
    public ScrollRect scrollRect;

    public Image closeupIcon;
    public TMP_Text closeupTitle;
    public TMP_Text closeupDescription;

    public Camera merchantCamera;

    public UpgradeRune upgradeRunePrefab;
    #endregion

    #region API

    public void Start()
    {
        // Records the resting height first, then parks the holder 1100 units higher, the same
        // offset Close returns it to.
        originalPositionY = holder.transform.localPosition.y;
        holder.transform.localPosition += Vector3.up * 1100;
    }

    public void Open()
    {
        // The guard keeps repeated calls from requesting the pause or re-running the transition
        // twice.
        if (open) return;
        open = true;

        Managers.L.RequestPause();
        
        Managers.UI.OnMerchantEnter.Invoke();
        Managers.CAM.TransitionToMerchant(merchantCamera);
        // The HUD hides after 0.5 s, matching the length of the slide-in and fade tweens.
        DelayUtils.Wait(this, .5f, () =>
                               {
                                   Managers.UI.hUD.Hide(false);
                               });
        holder.SetActive(true);
        Managers.UI.NPCUIHolder.SetActive(false);
        holder.MoveLocalYTo(originalPositionY, .5f, Style.BackOut);
        holder.TweenAlphaTo(1, .5f);

        UpdateRunes();

        scrollbar.value = 1;
        titleText.text = titleText.text.Format();

        // Clears any lock left from a previous visit. SetUpRuneCloseup(null) then hides the icon,
        // price, coin and max-level marker.
        UnlockUpgradeCloseup();

        Managers.INPUT.SetLayerActive(InputManager.Layer.Merchant, true);
    }


    public void Close()
    {
        if (!open) return;
        open = false;

        Managers.UI.OnMerchantExit.Invoke();
        Managers.CAM.TransitionBack();
        holder.MoveLocalYTo(originalPositionY + 1100, .5f, Style.BackIn)
              .ThenDisable(holder);
        Managers.UI.NPCUIHolder.SetActive(true);
        canvasGroup.TweenAlphaTo(0, .5f);
        DelayUtils.Wait(this, .5f, () =>
                               {
                                   Managers.UI.hUD.Show(false);
                               });
        // After 1 s, and one more frame, the hero walks from its tile to the tile directly below
        // it.
        DelayUtils.Wait(this, 1f, () =>
                                  {
                                      List<Tile> oneTileBack = new List<Tile> { Managers.HERO.tile, Managers.B.grid.Get(Managers.HERO.tile.pos + Vector2Int.down) };
                                      DelayUtils.WaitOneFrame(this, () => Managers.HERO.MoveAlongPath(oneTileBack, true));
                                  });

        // Saves immediately, before the delayed exit steps run.
        Managers.S.Save();
        // Input stays on the Merchant layer and the game stays paused until the 1 s exit sequence
        // has finished.
        DelayUtils.Wait(this, 1f, () =>
                                  {
                                      Managers.INPUT.SetLayerActive(InputManager.Layer.Merchant, false);
                                      Managers.L.RequestResume(false);
                                  });
    }

    public void StartDialogue()
    {
        // The tag is added before the dialogue starts, so later calls open the panel directly.
        if (Managers.S.save.lifetimeAchievements.milestoneTags.Contains("HubMerchantDialogue"))
        {
            Open();
        }
        else
        {
            Managers.S.save.lifetimeAchievements.milestoneTags.AddUnique("HubMerchantDialogue");
            Managers.UI.dialogueHolder.OnDialogueEnd.AddListener(OnDialogueEnd);
            Managers.UI.dialogueHolder.StartDialogue(dialogueOnOpen);
        }
    }
    
    public void OnDialogueEnd()
    {
        // Removing the listener keeps it one-shot, so later dialogues do not reopen the merchant.
        Managers.UI.dialogueHolder.OnDialogueEnd.RemoveListener(OnDialogueEnd);
        Open();
    }

    public void Upgrade()
    {
        // The button's interactable state is set from CanAfford in SetUpRuneCloseup; Buy checks
        // again.
        if (!upgradeButton.interactable) return;
        Buy(lockedUpgradeCloseup);
    }

    public void Buy(Power power)
    {
        if (power == null) return;
        if (!power.CanAfford()) return;
        Managers.UI.OnMerchantItemPurchase.Invoke();

        power.PayCost();
        power.Activate();
        // UpdateRunes compares this count with each upgrade's upgradesToUnlock. An upgrade needing
        // 3 appears after the third purchase.
        Managers.S.save.purchasedUpgrades += 1;
        EventSystem.current.SetSelectedGameObject(null);

        // Refreshes the price, affordability and max-level state for the bought power; this does
        // nothing if the closeup is locked to a different power.
        SetUpRuneCloseup(power);
        upgradeButtonHolder.SetScale(1);
        upgradeButtonHolder.ScaleBy(.05f, .2f, Style.PulseRepeat);
        upgradeRunesHolder.Children().Select(t => t.GetComponent<UpgradeRune>()).ForEach(r => r.UpdateVisuals());
        UpdateRunes();
    }

    public void UpdateRunes()
    {
        // Rebuilds the list from scratch. Listed upgrades are unlocked by purchase count, are not
        // hidden in demo-only builds, and have no requirement or a requirement above level 0;
        // Distinct drops repeated entries.
        upgradeRunesHolder.Children().Destroy();
        Managers.L.data.allUpgrades.Where(u => u.upgradesToUnlock <= Managers.S.save.purchasedUpgrades)
                .Where(u => !u.hideInDemo || !Managers.S.buildData.onlyUseDemoContent())
                .Where(p => p.requirement == null || p.requirement.GetCurrentLevel() > 0)
                .Distinct()
                .ForEach(upgrade =>
                         {
                             Instantiate(upgradeRunePrefab, upgradeRunesHolder).SetUpgrade(upgrade);
                         });
    }


    public void UnlockUpgradeCloseup()
    {
        LockUpgradeCloseup(null);
    }

    /// <summary>
    /// The lock is set before SetUpRuneCloseup runs, so that call's guard passes for this power.
    /// </summary>
    public void LockUpgradeCloseup(Power power, UpgradeRune upgradeRune = null)
    {
        lockedUpgradeCloseup = power;
        LockRune(upgradeRune);
        SetUpRuneCloseup(power);
    }

    public void LockRune(UpgradeRune cardIcon)
    {
        lockedUpgradeRune = cardIcon;
    }

    public void SetUpRuneCloseup(Power power)
    {
        // With no lock, any power, including null, is shown; with a lock, only the locked power
        // refreshes.
        if (lockedUpgradeCloseup != null && lockedUpgradeCloseup != power) return;

        // At max level the price, button text and coin are hidden and the max-level marker is
        // shown instead.
        bool visiblePrice = power != null && !power.IsAtMaxLevel();
        bool canAfford = power != null && power.CanAfford();

        upgradePrice.text = power?.shopPrice.amount.ToString();
        closeupTitle.text = power?.displayName;
        closeupIcon.sprite = power?.bigIcon;
        closeupIcon.gameObject.SetActive(power != null);
        upgradePrice.gameObject.SetActive(visiblePrice);
        upgradeButtonText.gameObject.SetActive(visiblePrice);
        upgradeCoin.gameObject.SetActive(visiblePrice);
        upgradeButtonMaxLevel.SetActive(power != null && power.IsAtMaxLevel());
        closeupDescription.text = power?.ComputeDescription(Power.PowerQuality.Common);

        upgradeButton.interactable = canAfford;
        upgradeButtonText.color = canAfford ? upgradeIfCanAfford : upgradeIfCannotAfford;
        upgradePrice.color = canAfford ? priceIfCanAfford : priceIfCannotAfford;
    }

    #endregion
}
