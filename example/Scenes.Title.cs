// The scenes of the game's start, as far as the game's code reads them, with blank placeholders for
// art: the splash, the language picker, the title screen with its confirm popup and settings panel,
// and the credits. The handles of the scenes last built are kept for the player and the next areas
// (TitleScenes.menu, TitleScenes.newGame ...).
using System.Collections.Generic;
using Renrovio.CoolTween;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using static Kit;

public static partial class Game
{
    static partial void RegisterTitle() => TitleScenes.Register();
}

public static class TitleScenes
{
    /// <summary>
    /// Null until BuildLanguageSelection runs; each build of that scene replaces it.
    /// </summary>
    public static LanguageSelection picker;
    /// <summary>
    /// Set by BuildMenuTitle. NewGameEntry reads menu.continueButton, so reading it before the
    /// title scene has been built throws a NullReferenceException.
    /// </summary>
    public static MenuTitle menu;
    // The title's entries: Continue, New game over a save and Replay tutorial (shown with a save), New game (without one).
    public static ButtonMenuTitle continueGame, newGameOverSave, replayTutorial, newGame, settingsEntry, credits, discord, wishlist, quit;
    /// <summary>
    /// Popup hands both confirm buttons back through its out parameter: titleConfirm comes from the
    /// title's popup and settingsConfirm from the settings panel's.
    /// </summary>
    public static Button titleConfirm, settingsConfirm, changeLanguage; // changeLanguage: the Controls tab's Language row
    /// <summary>
    /// Assigned inside BuildSettings, so it holds the controls of the panel built last. The title
    /// scene builds that panel through BuildMenuTitle.
    /// </summary>
    public static SettingsControls settings;
    /// <summary>
    /// The keys are "Visuals", "Audio", "Controls", "Reset all settings" and "Delete all data".
    /// BuildSettings empties the dictionary before refilling it.
    /// </summary>
    public static Dictionary<string, Button> settingsButtons = new Dictionary<string, Button>(); // the main tab's: tabs, Reset all, Delete all data
    /// <summary>
    /// Set by BuildCredits to the scrolling root of the credits scene.
    /// </summary>
    public static CreditScroll creditScroll;

    // The entry that starts a new game in the title's current state.
    public static ButtonMenuTitle NewGameEntry => menu.continueButton.activeSelf ? newGameOverSave : newGame;

    /// <summary>
    /// Register clears this list and hooks SceneManager.sceneLoaded to append each loaded scene's
    /// name in load order, so a scene loaded twice appears twice.
    /// </summary>
    public static readonly List<string> loaded = new List<string>(); // the scenes loaded since the game started

    /// <summary>
    /// Pairs each of the four scene names with the builder that fills that scene.
    /// </summary>
    public static void Register()
    {
        loaded.Clear();
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, _) => loaded.Add(scene.name);
        // The splash discards the UIManager that BuildUI returns and adds SplashScreen on a root
        // of its own.
        Kit.Scene("SplashScreen", () => { BuildUI(); Root("SplashScreen").AddComponent<SplashScreen>(); });
        Kit.Scene("LanguageSelection", BuildLanguageSelection);
        Kit.Scene("MenuTitle", BuildMenuTitle);
        Kit.Scene("Credit_Scene", BuildCredits);
    }

    // What every menu scene holds: an EventSystem, and the UI with its transition, save icon and an OS cursor.
    static UIManager BuildUI()
    {
        // uGUI buttons, toggles and sliders get pointer and navigation input only through an
        // EventSystem, so every builder here calls BuildUI before adding any controls.
        Root("EventSystem").AddComponent<EventSystem>();
        var ui = Root("UIManager").AddComponent<UIManager>();
        ui.data = GameData.feedbackData;
        // The Transition and the Image it draws with share one object.
        ui.transition = Hidden("Transition", ui.transform).AddComponent<Transition>();
        ui.transition.image = ui.transition.gameObject.AddComponent<Image>();
        ui.savingText = Text("SavingText", ui.transform);
        ui.cursorHolder = Child("Cursor", ui.transform).gameObject.AddComponent<CursorManager>();
        // The cursor manager's holder is its own transform rather than a separate child.
        ui.cursorHolder.cursorHolder = ui.cursorHolder.transform;
        ui.cursorHolder.changeOSCursor = true;
        // Only BuildMenuTitle uses the returned manager: it reuses the manager's transition for
        // the menu and parents the settings panel under it.
        return ui;
    }

    // A menu entry: its label on the button, its click wired to the handler.
    static ButtonMenuTitle Entry(string name, Transform parent, UnityAction onClick, MenuTitle m) => Entry(Child(name, parent).gameObject, onClick, m);

    /// <summary>
    /// Adds the Button before ButtonMenuTitle on the same object and labels the entry with the
    /// object's name. With a null onClick, no listener is attached.
    /// </summary>
    static ButtonMenuTitle Entry(GameObject go, UnityAction onClick = null, MenuTitle m = null)
    {
        go.AddComponent<Button>();
        var entry = go.AddComponent<ButtonMenuTitle>();
        entry.text = go.AddComponent<TextMeshProUGUI>();
        entry.text.text = go.name;
        entry.menu = m;
        entry.active = true;
        if (onClick != null) entry.OnClick.AddListener(onClick);
        return entry;
    }

    static void BuildLanguageSelection()
    {
        BuildUI();
        picker = Root("LanguageSelection").AddComponent<LanguageSelection>();
        picker.lines = Hidden("Lines", picker.transform).AddComponent<RectTransform>();
        // localeNames refers to the table entry named by GameData.LocaleNameKey.
        picker.localeNames = new LocalizedString { TableEntryReference = GameData.LocaleNameKey };
        // The base button is a plain entry on the LanguageButton prefab, with no click handler and
        // no menu.
        picker.baseButton = Entry(Prefab("LanguageButton")).gameObject;
    }

    /// <summary>
    /// Order matters here. BuildUI comes first because the menu reuses ui.transition and the
    /// settings are parented under ui.transform. The settings panel must also be built before the
    /// Settings entry reads m.settings.uiPanel.
    /// </summary>
    static void BuildMenuTitle()
    {
        var ui = BuildUI();
        // The title scene gets a LevelManager of its own, fed with GameData.levelData.
        Root("LevelManager").AddComponent<LevelManager>().data = GameData.levelData;
        var build = Root("BuildNumber").AddComponent<BuildNumber>();
        build.text = Text("Text", build.transform);
        var m = menu = Root("MenuTitle").AddComponent<MenuTitle>();
        var t = m.transform;
        m.transition = ui.transition;
        m.canvasGroup = m.gameObject.AddComponent<CanvasGroup>();
        m.lines = Hidden("Lines", t).AddComponent<RectTransform>();
        m.subtitle = Text("Subtitle", t);
        m.demoDisclaimer = Hidden("DemoDisclaimer", t);
        m.languageDropdown = Child("Language", t).gameObject.AddComponent<TMP_Dropdown>();
        // The dropdown's selected index goes straight to m.SelectLanguage.
        m.languageDropdown.onValueChanged.AddListener(m.SelectLanguage);
        // The popup blocks the whole menu through the menu's CanvasGroup.
        m.confirmPopup = Popup(t, m.canvasGroup, out titleConfirm);
        // One SettingsVisuals is shared by the menu and the UI manager.
        m.settings = ui.settings = BuildSettings(ui.transform);

        // NewGameEntry chooses between the two New game entries by whether the WithSave object is
        // active; both entries call m.NewGame.
        var holder = (m.buttonsHolder = Child("Buttons", t).gameObject).transform;
        m.continueButton = Child("WithSave", holder).gameObject;
        continueGame = Entry("Continue", m.continueButton.transform, m.Continue, m);
        newGameOverSave = Entry("New game", m.continueButton.transform, m.NewGame, m);
        replayTutorial = Entry("Replay tutorial", m.continueButton.transform, m.ReplayTutorial, m);
        m.newGameButton = Child("WithoutSave", holder).gameObject;
        newGame = Entry("New game", m.newGameButton.transform, m.NewGame, m);
        settingsEntry = Entry("Settings", holder, m.settings.uiPanel.Open, m);
        credits = Entry("Credits", holder, m.Credits, m);
        discord = Entry("Discord", holder, m.OpenDiscordInvite, m);
        wishlist = Entry("Wishlist", holder, m.AddToWishlist, m);
        quit = Entry("Quit", holder, m.Quit, m);
    }

    // A confirm popup over the panel that it blocks: Confirm runs the action it was given, Cancel closes it.
    static ConfirmPopup Popup(Transform parent, CanvasGroup behind, out Button confirm)
    {
        // behind is stored as settingsCanvasGroup even for the title popup, where it is the menu's
        // CanvasGroup rather than a settings panel's.
        var p = Hidden("ConfirmPopup", parent).AddComponent<ConfirmPopup>();
        p.canvasGroup = p.gameObject.AddComponent<CanvasGroup>();
        p.settingsCanvasGroup = behind;
        p.title = Child("Title", p.transform).gameObject;
        p.titlePlusSubtitle = Hidden("TitlePlusSubtitle", p.transform);
        p.cancelButton = Button("Cancel", p.transform, p.Cancel);
        // Confirm is wired to p.Interact and handed back through the out parameter so the caller
        // can reach it.
        confirm = Button("Confirm", p.transform, p.Interact);
        return p;
    }

    // The settings panel: a main tab leading to the Visuals, Audio and Controls tabs, each row wired to
    // its SettingsControls.Save*; it opens on the main tab with the saved values and is written on close.
    public static SettingsVisuals BuildSettings(Transform parent)
    {
        // Each call overwrites the static settings field and refills settingsButtons, so both
        // refer to the panel built last.
        var go = Hidden("Settings", parent);
        var panel = go.AddComponent<UIPanel>();
        panel.inputLayer = InputManager.Layer.Settings;
        panel.canvasGroup = go.AddComponent<CanvasGroup>();
        var v = go.AddComponent<SettingsVisuals>();
        var c = settings = go.AddComponent<SettingsControls>();
        c.visuals = v;
        c.mainScreenDropdownLabel = new LocalizedString { TableEntryReference = GameData.MainScreenKey };
        v.uiPanel = panel;
        v.title = Text("Title", go.transform);
        v.backButton = Button("Back", go.transform, v.DisableTab).gameObject;
        v.confirmPopup = Popup(go.transform, panel.canvasGroup, out settingsConfirm);
        v.scrollView = Child("ScrollView", go.transform).gameObject.AddComponent<ScrollRect>();
        v.scrollView.viewport = Child("Viewport", v.scrollView.transform).gameObject.AddComponent<RectTransform>();
        // The viewport is a fixed 1200 by 800, and every tab is created under it.
        v.scrollView.viewport.sizeDelta = new Vector2(1200, 800);
        // UnityEvent runs these listeners in the order they were added, so on every open
        // DisableTabInstant runs first and InitAllSettings always precedes LoadAllSettings.
        panel.OnOpen.AddListener(v.DisableTabInstant);
        panel.OnOpen.AddListener(c.InitAllSettings);
        panel.OnOpen.AddListener(c.LoadAllSettings);
        panel.OnClose.AddListener(c.PersistSettingsSave);

        // Emptied first so keys from a panel built earlier don't keep pointing at its old buttons.
        settingsButtons.Clear();
        var main = v.mainMenu = Tab("Settings", v.scrollView.viewport);
        // Each sub-tab is a sibling of the main tab under the viewport, while its opening button
        // goes on the main tab under the tab's name. Each lambda captures its own tab, so each
        // button opens only that tab.
        SettingsTab Sub(string name)
        {
            var tab = Tab(name, v.scrollView.viewport);
            settingsButtons[name] = Button(name, main.transform, () => v.EnableTab(tab));
            return tab;
        }
        // A row that acts when clicked; with ask, the panel's confirm popup asks first.
        Button Act(string name, Transform tab, UnityAction act, bool ask)
        {
            // Act always passes Param.None, so Row has already given the row a Button wired to
            // Interact, and GetComponent<Button> returns that Button.
            var row = Row(name, tab, UIPanelItem.Param.None);
            (row.askForConfirmation, row.confirmPopup) = (ask, v.confirmPopup);
            row.OnInteract.AddListener(act);
            return row.GetComponent<Button>();
        }
        settingsButtons["Reset all settings"] = Act("Reset all settings", main.transform, c.ResetAllSettings, true);
        settingsButtons["Delete all data"] = Act("Delete all data", main.transform, c.DeleteAllData, true);

        var vt = Sub("Visuals").transform;
        c.fullscreen = Toggle("Fullscreen", vt, c.SaveFullscreen);
        // Keep the labels and dropdownValues in the same order and of the same length: index 2 is
        // "120" in one and 120 in the other.
        c.maxFramerate = Dropdown("Max framerate", vt, c.SaveMaxFramerate, "30", "60", "120", "144", "240");
        c.maxFramerate.convertValueToInt = true;
        c.maxFramerate.dropdownValues = new List<int> { 30, 60, 120, 144, 240 };
        c.screenshake = Slider("Screenshake", vt, c.SaveScreenshake);
        // No options are passed for Resolution, so SetValues receives an empty list. The same
        // holds for Main screen.
        c.resolution = Dropdown("Resolution", vt, c.SaveResolution);
        c.quality = Dropdown("Quality", vt, c.SaveQuality, "Low", "Medium", "High");
        c.mainScreen = Dropdown("Main screen", vt, c.SaveMainScreen);
        c.vSync = Toggle("VSync", vt, c.SaveVSync);
        // Each tab's firstSelected is the row's own Toggle or Slider, not the row itself.
        vt.GetComponent<SettingsTab>().firstSelected = c.fullscreen.toggle;

        var at = Sub("Audio").transform;
        c.generalVolume = Slider("General volume", at, c.SaveGeneralVolume);
        c.musicVolume = Slider("Music volume", at, c.SaveMusicVolume);
        c.sfxVolume = Slider("SFX volume", at, c.SaveSFXVolume);
        c.dialogueVolume = Slider("Dialogue volume", at, c.SaveDialogueVolume);
        c.ambientVolume = Slider("Ambient volume", at, c.SaveAmbientVolume);
        c.interfaceVolume = Slider("Interface volume", at, c.SaveInterfaceVolume);
        c.mono = Toggle("Mono", at, c.SaveMono);
        at.GetComponent<SettingsTab>().firstSelected = c.generalVolume.slider;

        var ct = Sub("Controls").transform;
        c.easyMode = Toggle("Easy mode", ct, c.SaveEasyMode);
        c.assistedAim = Toggle("Assisted aim", ct, c.SaveAssistedAim);
        c.camOrientReset = Dropdown("Camera orientation reset", ct, c.SaveCamOrientReset, "Never", "On move", "Each turn");
        c.lockCursor = Toggle("Lock cursor", ct, c.SaveLockCursor);
        c.keepMovingOnHoldDirection = Toggle("Keep moving on hold", ct, c.SaveKeepMovingOnHoldDirection);
        c.rumble = Slider("Rumble", ct, c.SaveRumble);
        changeLanguage = Act("Language", ct, c.GoToLanguageSelectScene, false);
        ct.GetComponent<SettingsTab>().firstSelected = c.easyMode.toggle;
        // This looks up the key that Sub("Visuals") added, so that tab must be built first;
        // otherwise a KeyNotFoundException is thrown.
        main.firstSelected = settingsButtons["Visuals"];
        return v;
    }

    static SettingsTab Tab(string name, Transform parent)
    {
        var go = Hidden(name, parent);
        var tab = go.AddComponent<SettingsTab>();
        // The tab's name doubles as its localization entry key.
        tab.title = new LocalizedString { TableEntryReference = name };
        tab.canvasGroup = go.AddComponent<CanvasGroup>();
        tab.rectTransform = go.AddComponent<RectTransform>();
        return tab;
    }

    // A settings row: its control's value goes through the row (UIPanelItem.Interact*) to the handler.
    static UIPanelItem Row(string name, Transform tab, UIPanelItem.Param param)
    {
        var go = Child(name, tab).gameObject;
        var item = go.AddComponent<UIPanelItem>();
        item.param = param;
        item.title = Text("Title", go.transform);
        // The row's title text is its name, with an empty second argument to SetTitle.
        item.SetTitle(name, "");
        // Only Param.None rows get a Button here. Bool, Float and Int rows receive their Toggle,
        // Slider or TMP_Dropdown from the helpers below.
        if (param == UIPanelItem.Param.None) go.AddComponent<Button>().onClick.AddListener(item.Interact);
        return item;
    }

    static UIPanelItem Toggle(string name, Transform tab, UnityAction<bool> save)
    {
        var item = Row(name, tab, UIPanelItem.Param.Bool);
        item.toggle = item.gameObject.AddComponent<Toggle>();
        // A value change flows from the Toggle to item.InteractBool, then to OnInteractBool, then
        // to save; the Param.Bool given to Row matches this path.
        item.toggle.onValueChanged.AddListener(item.InteractBool);
        item.OnInteractBool.AddListener(save);
        return item;
    }

    static UIPanelItem Slider(string name, Transform tab, UnityAction<float> save)
    {
        var item = Row(name, tab, UIPanelItem.Param.Float);
        item.slider = item.gameObject.AddComponent<Slider>();
        // Same chain as the toggle, with Param.Float and InteractFloat.
        item.slider.onValueChanged.AddListener(item.InteractFloat);
        item.OnInteractFloat.AddListener(save);
        return item;
    }

    static UIPanelItem Dropdown(string name, Transform tab, UnityAction<int> save, params string[] options)
    {
        var item = Row(name, tab, UIPanelItem.Param.Int);
        item.dropdown = item.gameObject.AddComponent<TMP_Dropdown>();
        item.SetValues(new List<string>(options));
        // Same chain with Param.Int. The options are set before the listener is attached.
        item.dropdown.onValueChanged.AddListener(item.InteractInt);
        item.OnInteractInt.AddListener(save);
        return item;
    }

    // The credits: a column of entries taller than the 6000 units that CreditScroll waits for,
    // scrolled up by its tween, on and on.
    static void BuildCredits()
    {
        BuildUI();
        var scroll = creditScroll = Root("Credits").AddComponent<CreditScroll>();
        scroll.canvasGroup = scroll.gameObject.AddComponent<CanvasGroup>();
        var content = scroll.credits = Child("Content", scroll.transform).gameObject.AddComponent<RectTransform>();
        content.sizeDelta = new Vector2(1920, 6400);
        var lines = new[] { "Credits", "Game design", "Programming", "Art", "Music and sound", "Localization", "Playtesters", "Thank you for playing" };
        // The eight lines sit 800 units apart, from y 0 down to -800 × 7 = -5600, inside content
        // 6400 high.
        for (int i = 0; i < lines.Length; i++) Text(lines[i], content).transform.localPosition = new Vector3(0, -800 * i, 0);
        scroll.tween = content.gameObject.AddComponent<TweenPositionYBy>();
        scroll.tween.incremental = true;
        scroll.tween.by = 200;
        // The tween is set to move up by 200 at a time but is left disabled; nothing in this
        // builder starts it.
        scroll.tween.enabled = false;
    }
}
