/*
 * Central scene UI controller, reached through a singleton that is found in the scene on first
 * use. Every frame it samples the framerate and prints the lowest recent value about every half
 * second. It runs a power choice of up to three cards: OpenPowersMenu filters and caches the
 * offer, then the select, reroll and skip paths all end in ClosePowersMenu, which passes the
 * chosen power or null to Managers.L. It also builds tooltips from the cursor's current trigger,
 * hands out pooled AI info boxes, fills the precision cursor text, and drives the calamity menu,
 * whose slider writes the chosen level into the save.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Renrovio.CoolUtils;
using System;
using DG.Tweening;
using Renrovio.CoolerTween;
using UnityEngine.Events;
using ChocDino.UIFX;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;


public class UIManager : MonoBehaviour {

    private static UIManager _instance;

    /// <summary>
    /// Returns the cached instance, or else searches the scene for a UIManager and caches what it
    /// finds.
    /// </summary>
    public static UIManager instance => _instance != null ? _instance : (_instance = FindObjectOfType<UIManager>() ?? _instance); 

    /// <summary>
    /// The first UIManager to wake claims the static slot, and any later one destroys its own
    /// GameObject, so one UIManager stays in the scene.
    /// </summary>
    public void Awake() {
        if (_instance == null) { _instance = this; }
        if (_instance != this) { Destroy(gameObject); }
    }

    #region Events

    public UnityEvent2 OnOpenPowersMenu;
    public UnityEvent2 OnPowerCardFadeIn;
    public UnityEvent2 OnPowerCardFadeOut;
    public UnityEvent2 OnHoverPowerCard;
    public UnityEvent2 OnUnhoverPowerCard;
    public UnityEvent2 OnClickPowerCard;
    public UnityEvent2 OnClosePowersMenu;

    public UnityEvent2 OnMerchantEnter;
    public UnityEvent2 OnMerchantExit;
    public UnityEvent2 OnMerchantItemHoverEnter;
    public UnityEvent2 OnMerchantItemHoverExit;
    public UnityEvent2 OnMerchantItemSelect;
    public UnityEvent2 OnMerchantItemPurchase;

    public UnityEvent2 OnDialogueEnter;
    public UnityEvent2 OnDialogueExit;
    public UnityEvent2 OnDialoguePassed;

    public UnityEvent2 OnOpenCalamity;
    public UnityEvent2 OnChangeCalamityLevel;
    public UnityEvent2 OnCancelCalamity;
    public UnityEvent2 OnValidateCalamity;

    #endregion

    public bool editState = false;
    public List<AIInfoBox> availableAIInfoBox;

    /// <summary>
    /// These three fields form a sampling window: the window's start time, the frames counted since
    /// that start, and the lowest running average seen in it.
    /// </summary>
    public float lastCheckedFramerate;
    public int framesSinceLastCheck;
    public int lowestRecentFramerate;

    public TextFeedback coverWarning;
    public TextFeedback darknessWarning;

    public bool hoveringButton = false;

    public Power.Type powerSelectionType = Power.Type.None;
    public int availableFreeRerolls = 0;

    public HUD hUD;
    public PowerMerchant powerMerchant;
    public UpgradeMerchant upgradesMerchant;
    public InRunMerchant inRunMerchant;
    public UniversalMerchant universalMerchant;
    public TutorialBox tutorialBox;
    public CheatMenu cheatMenu;
    public CheatControls cheatControls;
    public GameObject dev;
    public PauseMenu pauseMenu;
    public DemoEndScreen demoEndScreen;
    public Transform NPCUIHolder;
    public DialogueHolder dialogueHolder;
    public BugReporter bugReporter;
    public SettingsVisuals settings;
    public UnlockPopup unlockPopup;
    public Transform textFeedbackHolder;
    public GameObject precisionCursor;
    public OutlineFilter precisionCursorBackgroundOutline;
    public PrecisionCursor precisionCursorAnchor;
    public TMP_Text precisionCursorText;
    public CursorManager cursorHolder;
    public CanvasGroup powersCanvasGroup;
    public GameObject powers;
    public PowerMenuButton rerollButton;
    public PowerMenuButton skipButton;
    public GameObject powerBottomButtons;
    public TMP_Text powersSelectTitle;
    public List<PowerCard> powerCards;
    public Transition transition;
    public TMP_Text savingText;
    public PostRunRecap postRunRecap;

    public CanvasGroup enemyInfoCanvasGroup;
    public Transform enemyUIHolder;

    public Transform tooltipsHolder;

    public TMP_Text framerateText;
    public TMP_Text currentLevelText;

    public GameObject ascensionMenu;
    public CanvasGroup ascensionCanvasGroup;
    public Slider ascensionSlider;
    public TMP_Text ascensionTitle;
    public TMP_Text ascensionNumber;
    public TMP_Text ascensionDescription;
    public Image ascensionFX;
    public Button ascensionPlayButton;

    [Space(20)]
    public TextFeedback textFeedbackPrefab;
    public AIInfoBox aiInfoBoxPrefab;
    public NPCStatusBox npcStatusBoxPrefab;
    public Tooltip tooltipPrefab;
    public Image upgradeFullDiamondPrefab;
    public Image upgradeEmptyDiamondPrefab;

    public FeedbackData data;

    #region Boots

    public void Start() {
        availableAIInfoBox = new List<AIInfoBox>();
        if (currentLevelText != null) { currentLevelText.text = SceneManager.GetActiveScene().name; }
    }

    #endregion

    #region Loops

    public void Update() {
        UpdateFramerate();
    }

    /// <summary>
    /// The framerate is an average over the whole window, not a per-frame value. For example, 15
    /// frames over 0.25 s gives 60, and the lowest of these running averages is kept. Once more
    /// than 0.5 s has passed since the window opened, the result is shown.
    /// </summary>
    public void UpdateFramerate() {
        framesSinceLastCheck++;
        var framerate = MathUtils.Round(framesSinceLastCheck / (Time.realtimeSinceStartup - lastCheckedFramerate));
        if(framerate < lowestRecentFramerate) {
            lowestRecentFramerate = framerate;
        }

        if (Time.realtimeSinceStartup > lastCheckedFramerate + .5f) {
            DisplayFramerate();
        }
    }

    /// <summary>
    /// The early returns leave the counters untouched, so the window keeps growing until a display
    /// succeeds.
    /// </summary>
    public void DisplayFramerate() {
        if (Managers.U == null) { return; }
        if (Managers.L.isCutscene) { return; }
        // This is the lowest rate as a percentage of the configured cap. For example, 45 with a
        // cap of 60 gives 75, and that number picks the text color.
        var framerateRatio = (100f * lowestRecentFramerate) / Managers.S.settingSave.visuals.maxFramerate;
        var color = Unity.VisualScripting.XColor.ToHexString(Managers.U.data.framerateColors.GetColor(framerateRatio));
        framerateText.text = $"framerate:<color=#{color}>{lowestRecentFramerate}</color>";
        // Resetting to a large value lets the first sample of the next window become the new
        // minimum.
        lowestRecentFramerate = 99999;
        framesSinceLastCheck = 0;
        lastCheckedFramerate = Time.realtimeSinceStartup;
    }

    #endregion

    #region Power Selection

    /// <summary>
    /// The powers and qualities lists are paired by index, and each card receives the power and
    /// quality at the same position.
    /// </summary>
    public void OpenPowersMenu(List<Power> randomPowers, Power.Type type, bool allowRerolls, List<Power.PowerQuality> qualities = null, bool rerolled = false, bool loadedCachedPowers = false) {
        // A missing or short qualities list is replaced with three Common entries, one for each
        // card slot.
        if(qualities == null || qualities.Count < 3) { qualities = ListUtils.GenerateList(3, () => { return Power.PowerQuality.Common; }); }
        if (Managers.S?.currentRun == null || Managers.S.save == null || Managers.L == null) { return; }

        if (!rerolled) {
            // Free rerolls are read fresh only on a first open. A reroll reopens with rerolled
            // set, so the remaining free count carries over.
            availableFreeRerolls = Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.FreeReroll);
        }

        // Walking backwards keeps earlier indices valid while removing. Each quality is dropped at
        // the same index as a null power, before the powers themselves are removed, so the pairing
        // holds.
        for (int i = randomPowers.Count - 1; i >= 0; i--) {
            if (randomPowers[i] == null) {
                qualities.RemoveAt(i);
            }
        }
        randomPowers.RemoveAll(p => p == null);
        Managers.L.offeredPowers = randomPowers;

        #region Caching

        // The cache is cleared on a fresh open or a reroll. Weapon offers live on the save; other
        // offers live on the current run, whose dictionary is created if missing.
        if (!loadedCachedPowers | rerolled) {
            if(type == Power.Type.Weapon) {
                Managers.S.save.cachedWeaponSelection.Clear();
            } else {
                var currentRun = Managers.S.currentRun;
                currentRun.cachedPowerSelection ??= new Dictionary<string, Power.PowerQuality>();
                Managers.S.currentRun.cachedPowerSelection.Clear();
            }
        }

        // After nulls are removed, an empty offer is logged and the menu is closed with no
        // selection.
        if (randomPowers == null || randomPowers.Count == 0 || randomPowers.Any(p => p == null)) {
            Debug.LogError("Trying to open menu with incorrect power list : " + (randomPowers == null ? "[null]" : randomPowers.Stringify()));
            ClosePowersMenu();
            return;
        }

        // The offer is cached only in power reward rooms or the hub, and only when it was not
        // itself loaded from the cache. Dictionary.Add throws on a repeated key, so power names
        // must be unique within one offer. The save is written right after.
        if (Managers.L.GetCurrentRoomType() == ProcDifRoom.Type.PowerReward || (Managers.B?.isHub ?? false)) {
            if (!loadedCachedPowers) {
                for (int i = 0; i < randomPowers.Count; i++) {
                    if (type == Power.Type.Weapon) {
                        Managers.S.save.cachedWeaponSelection.Add(randomPowers[i].name, qualities[i]);
                    }
                    else {
                        Managers.S.currentRun.cachedPowerSelection.Add(randomPowers[i].name, qualities[i]);
                    }
                }
                Managers.S.Save();
            }
        }

        #endregion

        powerSelectionType = type;
        // The title comes from the choice data for this power type.
        powersSelectTitle.text = Managers.B.data.GetPowerChoiceData(type).powerSelectMenuTitle.GetLocalizedString().Format();
        Managers.UI.OnOpenPowersMenu.Invoke();
        hUD.PowerSelectionHide();

        NPCUIHolder.SetActive(false);
        powers.SetActive(true);
        powerCards.ForEach(pc => pc.SetRaycastActive(true));

        if(randomPowers.Count == 0) {
            return;
        }

        // The button setup uses the first power's type, so a weapon offer hides the bottom
        // buttons.
        SetupPowerButtons(randomPowers[0].type, allowRerolls);

        // All three card slots are visited, and slots past the number of offered powers are
        // hidden.
        this.For(3, i => {
            powerCards[i].transform.parent.SetActive(i<randomPowers.Count);
        });
        this.For(randomPowers.Count, i => {
            powerCards[i].InitPowerSelect(randomPowers[i], qualities[i]);
        }, 0.1f);

        // Turning on the PowerSelect input layer and turning off Standby routes input to the cards
        // while the menu is open.
        Managers.INPUT.SetLayerActive(InputManager.Layer.PowerSelect, true);
        Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, false);
    }

    /// <summary>
    /// The available rerolls are permanent rerolls plus free rerolls minus rerolls already used
    /// this run. For example, 2 + 1 − 1 = 2. The count is 0 when rerolls are not allowed.
    /// </summary>
    public void SetupPowerButtons(Power.Type type, bool allowRerolls) {
        rerollButton.Init(allowRerolls ? Managers.S.save.powerRerolls + availableFreeRerolls - Managers.S.currentRun.usedRerolls : 0);
        skipButton.Init(Managers.S.save.powerSkipGold);
        // The active state is read after Init, so the shared button row appears only if at least
        // one button stayed active, and never for weapons.
        bool showButtons = rerollButton.gameObject.activeSelf || skipButton.gameObject.activeSelf;
        powerBottomButtons.SetActive(showButtons && !(type == Power.Type.Weapon));
    }

    /// <summary>
    /// Buttons and all cards are locked first, so a second click cannot start another close. The
    /// other cards fade at once; the chosen card starts fading after 0.5 s. The menu closes only
    /// once that fade has had time to finish, at 0.5 s plus its fade duration.
    /// </summary>
    public void SelectPowerCard(PowerCard selected) {
        OnClickPowerCard.Invoke();
        skipButton.button.interactable = false;
        rerollButton.button.interactable = false;
        powerCards.ForEach(pc => pc.interactible = false);
        powerCards.ForEach(pc => pc.SetRaycastActive(false));
        powerCards.Except(selected).ForEach(c => c.FadeOut());
        this.Wait(0.5f, selected.FadeOut);
        this.Wait(0.5f + selected.fadeOutDuration,() => {
            ClosePowersMenu(selected.power);
        });
    }

    public void RerollPowers(List<Power> randomPowers, List<Power.PowerQuality> qualities) {
        // Clearing the EventSystem selection stops a focused button from staying selected across
        // the reopen.
        EventSystem.current.SetSelectedGameObject(null);
        powerCards.ForEach(pc => pc.interactible = false);
        powerCards.ForEach(pc => pc.SetRaycastActive(false));
        powerCards.ForEach(c => c.FadeOut(), this, 0.1f);
        this.Wait(0.3f, () => {
            // The menu reopens 0.3 s later with rerolled set to true, which keeps the free-reroll
            // count and clears the cache so the new offer replaces the old one.
            OpenPowersMenu(randomPowers, powerSelectionType, Managers.B.data.allowMultipleRerolls, qualities, true);
        });
    }

    public void SkipPower() {
        powerCards.ForEach(c => c.FadeOut());
        skipButton.button.interactable = false;
        rerollButton.button.interactable = false;
        // The close waits for the first card's fade duration, so powerCards must hold at least one
        // card.
        this.Wait(powerCards.FirstOrDefault().fadeOutDuration, () => {
            ClosePowersMenu();
        });
    }

    /// <summary>
    /// Closing restores the NPC UI and HUD and hands the selection to the level manager. Skip and
    /// error paths pass null. The selection type is reset to None.
    /// </summary>
    public void ClosePowersMenu(Power selectedPower = null) {
        powers.SetActive(false);
        NPCUIHolder.SetActive(true);
        hUD.PowerSelectionShow();
        Managers.L.ClosePowersMenu(selectedPower);
        powerSelectionType = Power.Type.None;
    }

    #endregion

    #region Precision Cursor

    public void EnablePrecisionCursor(ITargetableEntity hoveredEntity) {
        // The anchor unit is set right away, while the text is filled one frame after the cursor
        // is activated.
        precisionCursorAnchor.unit = Managers.HERO.attack?.intendedMainTarget as Unit;
        precisionCursor.SetActive(true);
        this.WaitOneFrame(() => {
            var precision = Managers.HERO.attack?.displayedPrecision ?? 0;
            // Damage is taken from the hovered entity when it can take damage; otherwise it is the
            // previewed total of the attack's first entity hit.
            var intendedDamage = (hoveredEntity as IDamageableEntity)?.GetPreviewedDamage() ?? Managers.HERO.attack.entityHits.FirstOrDefault().totalPreviewedDamage;
            Color color = Managers.U.data.precisionColors.GetColor(precision);
            precisionCursorText.text = $"{$"{intendedDamage}<sprite index=0>".SetSizePercent(110)}   " + $"{$"{precision}%".SetColor(color)}";
            precisionCursorBackgroundOutline.Color = color;
        });
    }

    #endregion

    #region Post Run Recap

    public void ShowPostRunRecap(bool victory) {
        postRunRecap.Init(victory);
    }

    #endregion

    #region Save Icon

    public void ShowSaveIcon() {
        savingText.TweenAlphaTo(1f, 0.1f);
    }

    public void HideSaveIcon() {
        savingText.TweenAlphaTo(0f, 0.1f);
    }

    #endregion

    #region AIInfoBox
    /// <summary>
    /// A pooled box is reused when one is available; otherwise a new one is created under
    /// enemyUIHolder. Either way it is initialised for the given entity.
    /// </summary>
    public AIInfoBox GetNewAIInfoBox(IDamageableEntity e) {
        var ib = GetUnusedAIInfoBox() ?? Instantiate(aiInfoBoxPrefab, transform.position, Quaternion.identity, enemyUIHolder);
        ib.Init(e);
        return ib;
    }

    /// <summary>
    /// Takes the first pooled box and removes it from the pool, or returns null when the pool is
    /// empty.
    /// </summary>
    public AIInfoBox GetUnusedAIInfoBox() {
        if (availableAIInfoBox.IsEmpty()) { return null; }
        AIInfoBox returnedValue = availableAIInfoBox.FirstOrDefault();
        availableAIInfoBox.RemoveAt(0);
        return returnedValue;
    }

    #endregion

    #region NPCInfoBox
    /// <summary>
    /// NPC status boxes are not pooled: each call creates a new one under NPCUIHolder, initialised
    /// with the NPC's id, lock state and world position.
    /// </summary>
    public NPCStatusBox InstantiateNPCInfoUI(NPC npc) {
        var ib = Instantiate(npcStatusBoxPrefab, transform.position, Quaternion.identity, NPCUIHolder);
        ib.Init(npc.id, npc.isLocked, npc.transform.position);
        return ib;
    }

    #endregion

    #region Tooltips

    /// <summary>
    /// Swapping the trigger rebuilds tooltips when the new trigger has content and removes them
    /// otherwise.
    /// </summary>
    public void SetCurrentToolTipTrigger(TooltipTrigger newTrigger) {
        cursorHolder.currentTooltipTrigger = newTrigger;
        if (HoveringTooltip()) CreateTooltip(); else DestroyTooltip();
    }

    /// <summary>
    /// No tooltips are created while the powers menu is active. Old tooltips are destroyed first so
    /// sets never stack. One tooltip is created for each content entry, and the holder then moves
    /// to the trigger's position.
    /// </summary>
    public void CreateTooltip() {
        if(powers.activeInHierarchy) { return; }
        DestroyTooltip();
        cursorHolder.tooltipIndicator.SetActive(false);
        cursorHolder.currentTooltipTrigger.content.ForEach(c => Instantiate(tooltipPrefab, tooltipsHolder).Init(c));
        tooltipsHolder.transform.position = cursorHolder.currentTooltipTrigger.TooltipPosition();
    }

    public void DestroyTooltip() {
        // Destroying all children of the holder removes every tooltip, after which the indicator
        // is re-evaluated.
        tooltipsHolder.transform.Children().Destroy();
        UpdateTooltipIndicators();
    }

    public bool HoveringTooltip() {
        return cursorHolder.currentTooltipTrigger != null && cursorHolder.currentTooltipTrigger.content.Any() && !powers.activeInHierarchy;
    }

    public bool HoveringNeverOpenedTooltip() {
        return false;
    }

    public void UpdateTooltipIndicators() {
        // The indicator shows only when a tooltip is available and the cursor is not the
        // never-opened tooltip cursor.
        cursorHolder.tooltipIndicator.SetActive(HoveringTooltip() && cursorHolder.currentCursor != cursorHolder.neverOpenedTooltipCursor);
    }

    #endregion

    #region Cursors

    public void SetDefaultCursor() {
        cursorHolder.SetCursor(cursorHolder.defaultCursor);
    }

    #endregion

    #region Steam Wishlist

    public void AddToWishlist() {
        Application.OpenURL(Managers.S.buildData.storeData.steam.wishlistPath);
    }

    #endregion

    #region Discord Invite

    public void OpenDiscordInvite() {
        Application.OpenURL(Managers.S.buildData.gameConfig.metaData.discordServerUrl);
    }

    #endregion

    #region Ascension

    /// <summary>
    /// Opening the menu pauses the game, applies the final camera zoom, fades the menu in over 0.25
    /// s and enables the UIPrompt input layer.
    /// </summary>
    public void OpenCalamityMenu() {
        Managers.L.RequestPause();
        Managers.CAM.FinalZoom();

        ascensionMenu.SetActive(true);
        ascensionCanvasGroup.alpha = 0f;
        ascensionCanvasGroup.TweenAlphaTo(1f, 0.25f, Style.EaseOut);
        InitCalamitySlider();
        ascensionTitle.text = Managers.B.data.calamityTitle.GetLocalizedString().Format();
        Managers.INPUT.SetLayerActive(InputManager.Layer.UIPrompt, true);
        OnOpenCalamity.Invoke();
    }

    /// <summary>
    /// The slider allows one level above the highest calamity beaten. After a victory at that
    /// highest level, the next level is preselected. For example, with 2 beaten, a previous level
    /// of 2 and a win, the preselected level is 3; otherwise the previous level is restored.
    /// </summary>
    public void InitCalamitySlider() {
        var maxCalamityAchievement = AchievementUtils.Get(Managers.S.save.lifetimeAchievements, Achievements.Type.BEAT_ASCENSION);
        var targetedCalamity = Managers.S.save.previousCalamity == maxCalamityAchievement && Managers.S.save.lastRunWasVictory ? maxCalamityAchievement + 1 : Managers.S.save.previousCalamity;
        ascensionSlider.maxValue = maxCalamityAchievement + 1;
        // SetValueWithoutNotify keeps the slider's listeners silent, so SetCalamity is called
        // directly instead.
        ascensionSlider.SetValueWithoutNotify(targetedCalamity);
        SetCalamity(targetedCalamity);  
    }

    public void CloseCalamityMenu() {

        Managers.CAM.UndoFinalZoom();

        ascensionCanvasGroup.alpha = 1f;
        // Hiding the menu, resuming, stepping the hero one tile left and disabling UIPrompt all
        // wait for the fade to end. OnCancelCalamity fires immediately.
        ascensionCanvasGroup.TweenAlphaTo(0f, 0.25f, Style.EaseIn).Then(() => { 
            ascensionMenu.SetActive(false);
            Managers.L.RequestResume(false);
            // The path is the hero's own tile followed by its left neighbour; the move starts one
            // frame later.
            var oneTileLeft = new List<Tile> { Managers.HERO.tile, Managers.B.grid.Get(Managers.HERO.tile.pos + Vector2Int.left) };
            this.WaitOneFrame(() => { Managers.HERO.MoveAlongPath(oneTileLeft, true); });
            Managers.INPUT.SetLayerActive(InputManager.Layer.UIPrompt, false);
        });
        OnCancelCalamity.Invoke();
    }

    public void ChangeAscensionSliderValue(float newValue) {
        // The slider value is rounded to a whole calamity level before it is applied.
        SetCalamity(MathUtils.Round(newValue));
        OnChangeCalamityLevel.Invoke();
    }

    /// <summary>
    /// The level is written to the current run and to previousCalamity, so the next opening of the
    /// menu starts from it.
    /// </summary>
    public void SetCalamity(int calamity) {
        Managers.S.save.currentRun.ascensionLevel = calamity;
        Managers.S.save.previousCalamity = calamity;
        // The effect's opacity rises with the level: level 2 tweens to 0.4, and level 5 reaches
        // full opacity.
        ascensionFX.TweenAlphaTo(calamity/5f, 0.25f, Style.EaseOut);
        ascensionNumber.text = Managers.B.data.calamityNumber.GetLocalizedString().Format(calamity);
        // Level 0 uses the normal description; higher levels fill in the enemy health and fragment
        // bonuses.
        ascensionDescription.text = calamity == 0 ?
            Managers.B.data.calamityDescriptionNormal.GetLocalizedString().Format()
            : Managers.B.data.calamityDescription.GetLocalizedString().Format(Managers.U.data.AscensionEnemyHealthBonus(), Managers.U.data.AscensionFragmentBonus());
    }

    /// <summary>
    /// Validation fades the menu out and enters the single portal, without calling
    /// CloseCalamityMenu.
    /// </summary>
    public void ValidateAscension() {
        ascensionCanvasGroup.TweenAlphaTo(0f, 0.25f, Style.EaseIn);
        Managers.PORTALS.singlePortal.Enter();
        OnValidateCalamity.Invoke();
    }

    #endregion
}
