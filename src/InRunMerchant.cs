/*
 * Runs the merchant shop met during a run. CreateItems fills the shop's slots from shuffled pools
 * of eligible powers. StartDialogue plays a one-time intro dialogue and then calls Open, which
 * pauses the game, switches the camera and slides the panel in. Buy pays for an item and records
 * it in purchasedItems. Close reverses the transition, steps the hero one tile down and resumes
 * the game after one second. The `open` flag guards both Open and Close, and
 * activatePowersWhenClosing decides whether rewards are granted at purchase time or after the shop
 * closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using TMPro;
using System.Linq;
using MoreMountains.Tools;

public class InRunMerchant : MonoBehaviour
{
    public bool editState;
    public bool open;
    public float originalPositionY;
    public List<InRunItem> items;
    public List<InRunItem> purchasedItems;
    public GameObject holder;
    public CanvasGroup canvasGroup;
    public Transform itemsHolder;
    [Separator("Close Up")]
    public PowerCard closeupCard;
    public TMP_Text flavorText;
    public Image closeupImage;
    public TMP_Text closeupDescription;
    public GameObject interactibleCloseup;
    public GameObject closeupPanel;
    public Camera merchantCamera;
    [Space]
    [Separator("Prefab")]
    public InRunItem inRunItemPrefab;
    [Separator("Other Items")]
    public Sprite mangoIcon;
    [Space]
    [Separator("Item Frames")]
    public Sprite defaultFrame;
    public Sprite disabledFrame;
    public Sprite hoveredFrame;
    public Sprite selectedFrame;

    [Separator("DialogueOnOpen")]
    public DialogueData dialogueOnOpen;
    /// <summary>
    /// When false, which is its default, Buy grants each reward at once. When true, Close grants
    /// every purchased item's reward starting 0.5 s after closing, through the list helper with a
    /// 0.25 s step.
    /// </summary>
    bool activatePowersWhenClosing;

    public void Open()
    {
        // Makes a repeated Open a no-op, so each RequestPause here is matched by a single
        // RequestResume from Close, which has the mirror guard.
        if (open) { return; }
        open = true;

        Managers.L.RequestPause();
        // Only purchases from the current visit are kept, so the reward pass in Close covers only
        // items bought since this Open.
        purchasedItems.Clear();
        Managers.UI.OnMerchantEnter.Invoke();
        Managers.CAM.TransitionToMerchant(merchantCamera);
        holder.SetActive(true);
        Managers.UI.NPCUIHolder.SetActive(false);
        holder.MoveLocalYTo(originalPositionY, 0.5f);
        holder.TweenAlphaTo(1f, .5f, Renrovio.CoolerTween.Style.Linear);
        ClearItemCloseup();
        // OnOpenMerchant runs on every item before any UpdateVisuals call, so the visuals reflect
        // the state it leaves behind.
        items.ForEach(i => i.OnOpenMerchant());
        items.ForEach(i => i.UpdateVisuals());

        Managers.INPUT.SetLayerActive(InputManager.Layer.Merchant, true);
    }
    public void Close()
    {
        if (!open) { return; }
        open = false;

        Managers.UI.OnMerchantExit.Invoke();
        Managers.CAM.TransitionBack();
        // The panel slides 1100 units up and is then disabled. Open brings it back down to
        // originalPositionY.
        holder.MoveLocalYBy(1100, 0.5f, Renrovio.CoolerTween.Style.EaseOut).ThenDisable(holder);
        Managers.UI.NPCUIHolder.SetActive(true);
        canvasGroup.TweenAlphaTo(0f, .5f, Renrovio.CoolerTween.Style.Linear);

        if (activatePowersWhenClosing)
        {
            this.Wait(0.5f, () =>
            {
                purchasedItems.ForEach(i => i.GiveReward(), this, 0.25f);
            });
        }
        this.Wait(1, () =>
        {
            // The destination is the grid tile directly below the hero; for example, a hero at
            // (3,5) gets (3,4). The two-tile path is the hero's own tile followed by that
            // destination, and the move starts one frame after the 1 s wait.
            Tile destination = Managers.B.grid.Get(Managers.HERO.tile.pos + Vector2Int.down);
            List<Tile> oneTileBack = new List<Tile>() { Managers.HERO.tile, destination };
            this.WaitOneFrame(() => Managers.HERO.MoveAlongPath(oneTileBack, true));
        });
        // The Merchant input layer and the pause are both released one second after closing, which
        // is after the 0.5 s slide-out. The game stays paused until then.
        this.Wait(1, () =>
        {
            Managers.INPUT.SetLayerActive(InputManager.Layer.Merchant, false);
            Managers.L.RequestResume();
        });
    }
    public void StartDialogue()
    {
        // The milestone tag marks that the intro has played, so from then on the shop opens
        // directly. The tag is added before the dialogue starts, so it is recorded whether or not
        // the dialogue reaches its end.
        if(Managers.S.save.lifetimeAchievements.milestoneTags.Contains("InRunMerchantDialogue")) { Open(); return; }
        ListUtils.AddUnique(Managers.S.save.lifetimeAchievements.milestoneTags, "InRunMerchantDialogue");
        Managers.UI.dialogueHolder.OnDialogueEnd.AddListener(OnDialogueEnd);
        Managers.UI.dialogueHolder.StartDialogue(dialogueOnOpen, false);
    }

    /// <summary>
    /// Removes its own listener before opening, so later dialogues do not reopen the shop.
    /// </summary>
    public void OnDialogueEnd()
    {
        Managers.UI.dialogueHolder.OnDialogueEnd.RemoveListener(OnDialogueEnd);
        Open();
    }

    public void CreateItems()
    {
        itemsHolder.Children().Destroy();
        items.Clear();

        // The pool holds non-null minor powers that CanActivate. Those marked hideInDemo are
        // dropped in demo-only builds, and each power must have an empty requestTag or a tag
        // unlocked this run. The list is shuffled once, so successive pulls give distinct powers.
        List<Power> possibleMinorPowers = Managers.L.data.allMinorPowers.NotNull().Where(e => e.CanActivate() && (!e.hideInDemo || !Managers.S.buildData.onlyUseDemoContent())).Where(p => p.requestTag == "" || Managers.S.currentRun.powerUnlockedTags.Contains(p.requestTag)).ToList().Shuffle();
        int minorPowerIndex = 0;

        // Hands out the pool in order and returns null once it is used up. For example, a pool of
        // two yields A, then B, then null.
        Power PullMinorPower() // Deals with empty case
        {
            if (possibleMinorPowers.IsEmpty()) { return null; }
            if (possibleMinorPowers.Count <= minorPowerIndex) { return null; }
            return possibleMinorPowers[minorPowerIndex++];
        }

        // The scroll pool applies the same filters to parchments and adds GetUpgradablePowers.
        // Union drops any power that appears in both lists before the shuffle.
        List<Power> possibleScroll = Managers.L.data.allParchments.NotNull().Where(e => e.CanActivate() && (!e.hideInDemo || !Managers.S.buildData.onlyUseDemoContent())).Where(p => p.requestTag == "" || Managers.S.currentRun.powerUnlockedTags.Contains(p.requestTag)).ToList().Union(Managers.L.GetUpgradablePowers()).ToList().Shuffle();
        int scrollIndex = 0;

        // Falls back to the minor-power pool when scrolls run out, so a scroll slot can hold a
        // minor power, or null if both pools are empty.
        Power PullScroll() // Deals with empty case
        {
            if (possibleScroll.IsEmpty()) { return PullMinorPower(); }
            if (possibleScroll.Count <= scrollIndex) { return PullMinorPower(); }
            return possibleScroll[scrollIndex++];
        }
        // The number of slots is the base count plus the saved extra slots; for example, 3 base
        // and 1 extra build four items. Each slot reads its type by index from inRunMerchantItems,
        // so that list needs at least that many entries.
        this.Numbers(Managers.L.data.baseMerchantSlots + Managers.S.save.extraMerchantSlots).ToList().ForEach(i => // Setup In Run Items
        {
            InRunItem newItem = Instantiate(inRunItemPrefab, itemsHolder);
            // Each type is tested on its own. A slot whose type matches none of the three is still
            // instantiated and initialized, with no setup call.
            if (Managers.L.data.inRunMerchantItems[i] == InRunItem.Type.Scroll) { newItem.SetupPower(PullScroll()); }
            if (Managers.L.data.inRunMerchantItems[i] == InRunItem.Type.MinorPower) { newItem.SetupPower(PullMinorPower()); }
            if (Managers.L.data.inRunMerchantItems[i] == InRunItem.Type.Mango) { newItem.SetupMango(); }
            newItem.Initialize();
        });
    }
    public void ReloadPrices()
    {
        items.ForEach(i => i.ReloadPrice());
    }

    public void SetUpItemCloseup(InRunItem item)
    {
        // A null item clears the closeup. Every check below uses ?., so null then matches nothing
        // and the method does no more.
        if (item == null) { ClearItemCloseup(); }

        // Power items get the card closeup. Relic, MinorPower and Scroll items share the
        // icon-and-description closeup.
        if (item?.type == InRunItem.Type.Power)
        {
            SetUpArcanaCloseup(item.power);
            return;
        }
        if (item?.type == InRunItem.Type.Relic)
        {
            SetUpPowerCloseup(item.power, item.powerQuality);
            return;
        }
        if (item?.type == InRunItem.Type.MinorPower)
        {
            SetUpPowerCloseup(item.power, item.powerQuality);
            return;
        }
        if (item?.type == InRunItem.Type.Scroll)
        {
            SetUpPowerCloseup(item.power, item.powerQuality);
            return;
        }
        if (item?.type == InRunItem.Type.Mango)
        {
            SetUpMangoCloseup();
            return;
        }
    }

    public void SetUpArcanaCloseup(Power power)
    {
        closeupPanel.SetActive(true);
        closeupCard.gameObject.SetActive(true);
    }

    public void SetUpPowerCloseup(Power power, Power.PowerQuality quality)
    {
        closeupPanel.SetActive(true);
        interactibleCloseup.SetActive(true);
        closeupImage.sprite = power.bigIcon;
        // If the run already has the power, the upgrade description for this quality is shown;
        // otherwise the base description is.
        if (Managers.S.currentRun.HasPower(power.name)) { closeupDescription.text = power.ComputeUpgradableDescription(quality); }
        else { closeupDescription.text = power.ComputeDescription(quality); }
    }

    public void SetUpMangoCloseup()
    {
        closeupPanel.SetActive(true);
        interactibleCloseup.SetActive(true);
        closeupImage.sprite = mangoIcon;
        closeupDescription.text = Utils.Format(Managers.B.data.mangoDescription.GetLocalizedString());
        // Only the mango closeup writes flavorText, and ClearItemCloseup is the only method that
        // empties it.
        flavorText.text = Utils.Format(Managers.B.data.mangoFlavorText.GetLocalizedString());
    }

    public void ClearItemCloseup()
    {
        closeupPanel.SetActive(false);
        interactibleCloseup.SetActive(false);
        closeupCard.gameObject.SetActive(false);
        flavorText.text = "";
    }

    public void Buy(InRunItem item)
    {
        Managers.UI.OnMerchantItemPurchase.Invoke();
        item.bought = true;
        // A mango is paid by adding minus its price in coins. Any other item pays through its
        // power's PayCost.
        if (item.type == InRunItem.Type.Mango) { Managers.L.AddCoins(-item.price); }
        else { item.power.PayCost(); }

        purchasedItems.Add(item);
        // The item is added to purchasedItems either way. Only the reward's timing depends on the
        // flag.
        if (!activatePowersWhenClosing) { item.GiveReward(); }

        // Every slot refreshes its visuals, not only the bought one, so all of them reflect the
        // purchase.
        items.ForEach(i => i.UpdateVisuals());
    }
}
