// The title's chapters: the first boot through the splash and the language pick, the title screen,
// what the save keeps over a restart, the settings and the language changed there, the credits, the
// tutorial replayed over the save, the data deleted in the settings. They end on the title screen
// with a fresh save (New game only) and the settings kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.Localization.Settings;
using static TitleScenes;

public static partial class Chapters
{
    /// <summary>
    /// Adds the title chapters in the order they are played, and later chapters rest on what
    /// earlier ones leave. TitleScreen needs no save yet and writes one, SaveKept and
    /// ReplayTutorial need that save, ChangeLanguage picks the locale other than the one
    /// SettingsLast left, and DeleteAllData wipes the save last.
    /// </summary>
    static partial void AddTitle(List<(string, Func<bool>)> c)
    {
        c.Add(("The first boot: splash and language", FirstBoot));
        c.Add(("The title screen", TitleScreen));
        c.Add(("The game again: what the save kept", SaveKept));
        c.Add(("Settings, and what lasts", SettingsLast));
        c.Add(("Settings: change language", ChangeLanguage));
        c.Add(("Credits", Credits));
        c.Add(("Replay tutorial over the save", ReplayTutorial));
        c.Add(("Settings: delete all data", DeleteAllData));
    }

    /// <summary>
    /// Null when no locale is selected, through the null-conditional; otherwise a code such as "fr"
    /// or "en", which the checks compare against.
    /// </summary>
    static string Locale => LocalizationSettings.SelectedLocale?.Identifier.Code;

    // The title screen once it has started (one of Continue and New game shown) and faded in.
    static bool OnTitle() => Player.WaitFor(() => Scene == "MenuTitle" && menu.continueButton.activeSelf != menu.newGameButton.activeSelf
        && !menu.transition.gameObject.activeSelf);

    // The language picker with its buttons (first boot), then the title in the locale picked.
    public static bool FirstBoot()
    {
        // Waiting for at least one button as well as the scene means the lookup below finds the
        // buttons; with none, First would throw, and Run reports the exception as a failure.
        bool ok = Check(Player.WaitFor(() => Scene == "LanguageSelection" && picker.GetComponentsInChildren<ButtonMenuTitle>().Length > 0),
            "the splash goes on to the language picker");
        var buttons = picker.GetComponentsInChildren<ButtonMenuTitle>();
        // On a first boot the settings file should not exist yet; it is shown here and checked as
        // written after the pick.
        Show($"Splash, then {Scene}; no locale saved (settings file: {Managers.S.HasSettingSave()}), so one button per locale: {string.Join(", ", buttons.Select(b => b.text.text))}");
        // First throws when no button reads "Français", which fails the chapter through Run's
        // catch.
        var french = buttons.First(b => b.text.text == "Français");
        Do($"Click \"{french.text.text}\"");
        Player.ClickMenu(french);
        // A failed Check also lands in Run's failure list, so the chapter fails even if ok were
        // ignored; ok keeps the return value consistent.
        ok &= Check(OnTitle(), "the pick leads to the title screen");
        Show($"{Scene}: locale {Locale}, kept in the settings: {Managers.S.settingSave.gameplay.locale} (settings file written: {Managers.S.HasSettingSave()})");
        // The non-short-circuit & makes the last Check run and print even when ok is already
        // false.
        return ok & Check(Locale == "fr" && Managers.S.settingSave.gameplay.locale == "fr" && Managers.S.HasSettingSave(),
            "the title applies the locale picked and writes it to the settings");
    }

    /// <summary>
    /// GetComponentsInChildren skips inactive objects by default, so only the buttons on screen are
    /// listed; a hidden Continue button does not appear.
    /// </summary>
    static string Shown() => string.Join(", ", menu.buttonsHolder.GetComponentsInChildren<ButtonMenuTitle>().Select(b => b.text.text));

    // Without a save only New game shows; the links, the language, Quit; then New game starts anew.
    public static bool TitleScreen()
    {
        Show($"Shown: {Shown()}; build number \"{FindBuildNumber()}\"");
        // Holds only because FirstBoot started without a save.
        bool ok = Check(!menu.continueButton.activeSelf && menu.newGameButton.activeSelf, "with no save only New game shows");
        Do("Click Discord");
        // No check follows either link; a click only fails the chapter if it throws.
        Player.ClickMenu(discord);
        Do("Click Wishlist");
        Player.ClickMenu(wishlist);
        // The check below expects "en", so this step rests on the dropdown's first option being
        // the English locale.
        var options = menu.languageDropdown.options.Select(o => o.text).ToList();
        Do($"Pick \"{options[0]}\" in the language dropdown ({string.Join(", ", options)})");
        Player.PickOption(menu.languageDropdown, 0);
        Show($"Locale {Locale}, kept in the settings: {Managers.S.settingSave.gameplay.locale}");
        ok &= Check(Locale == "en" && Managers.S.settingSave.gameplay.locale == "en", "the dropdown switches the locale and saves it");

        bool quitting = false;
        // The lambda captures the local flag, so the Quit click below can set it through
        // Application.quitting.
        Application.quitting += () => quitting = true;
        Do("Click Quit");
        Player.ClickMenu(quit);
        Show($"The game quits: {quitting}; session ending levels recorded: {Managers.S.currentRun.analytics.sessionEndingLevels.Count}");
        ok &= Check(quitting, "Quit ends the game");

        Do("Start the game again");
        Game.Restart();
        ok &= Check(OnTitle(), "the game starts again on the title screen");
        Do("Click New game");
        ok &= Check(Player.StartNewGame(), "New game starts at once without a save");
        EngineHost.Step(15); // the save is written while the screen fades
        Show($"Fading to {Managers.S.currentRun.seenLevels.LastOrDefault()}; the save: initialized {Managers.S.save.lifetimeAchievements.initialized}, difficulty {Managers.S.save.currentDifficulty}");
        // LastOrDefault gives null on an empty list, which fails the check instead of throwing.
        ok &= Check(Managers.S.currentRun.seenLevels.LastOrDefault() == "Narration_Cutscene_Intro_1" && Managers.S.save.lifetimeAchievements.initialized == 1,
            "New game wipes the save, marks it started and goes to the intro");
        // No action follows. SaveKept starts with a restart, so the fade ends there and the
        // chapter relies on the save having been written during Step(15).
        Do("Close the game while the screen fades");
        return ok;
    }

    /// <summary>
    /// FindObjectOfType returns null when no active BuildNumber exists; the member access then
    /// throws, and Run reports it.
    /// </summary>
    static string FindBuildNumber() => UnityEngine.Object.FindObjectOfType<BuildNumber>().text.text.Trim();

    // After a restart: the picker is skipped, Continue shows; New game over the save asks first.
    public static bool SaveKept()
    {
        Game.Restart();
        bool ok = Check(OnTitle(), "the game starts again on the title screen");
        // Path.Combine returns the second path unchanged when it is absolute, so GetSavePath may
        // give either form; the Show below prints it relative to persistentDataPath.
        string file = Path.Combine(Application.persistentDataPath, Managers.S.GetSavePath());
        // Throws when the save file is missing, which Run reports as a failure.
        byte[] bytes = File.ReadAllBytes(file);
        Show($"Scenes: {string.Join(", ", loaded)} (the locale is saved: {Managers.S.settingSave.gameplay.locale}, now {Locale})");
        // Reads the first two bytes, so a file shorter than two bytes throws here.
        Show($"Save file {Path.GetRelativePath(Application.persistentDataPath, file)}: {bytes.Length} bytes, starts with {bytes[0]:x2} {bytes[1]:x2} (AES, not text)");
        Show($"Read back: initialized {Managers.S.save.lifetimeAchievements.initialized}; shown: {Shown()}");
        // SequenceEqual is order-sensitive: LanguageSelection still loads and is passed through
        // before MenuTitle, and no other scene may appear in between.
        ok &= Check(loaded.SequenceEqual(new[] { "SplashScreen", "LanguageSelection", "MenuTitle" }) && Locale == "en", "the language picker is skipped for the saved locale");
        // The char '{' compares as its code, 123; the check only rests on the file not opening the
        // way a JSON text would.
        ok &= Check(bytes[0] != '{' && Managers.S.save.lifetimeAchievements.initialized == 1, "the save is encrypted and read back");
        ok &= Check(menu.continueButton.activeSelf && !menu.newGameButton.activeSelf, "Continue shows instead of New game");

        Do("Click New game over the save");
        Player.ClickMenu(newGameOverSave);
        Show($"Confirm popup open: {menu.confirmPopup.gameObject.activeSelf}");
        ok &= Check(menu.confirmPopup.gameObject.activeSelf, "New game over a save asks first");
        Do("Think again: press Cancel");
        Player.Press(Managers.INPUT.Cancel);
        Show($"Popup open: {menu.confirmPopup.gameObject.activeSelf}; save kept: initialized {Managers.S.save.lifetimeAchievements.initialized}; shown: {Shown()}");
        // The & again keeps this last Check running when ok is already false.
        return ok & Check(!menu.confirmPopup.gameObject.activeSelf && Managers.S.save.lifetimeAchievements.initialized == 1 && menu.continueButton.activeSelf,
            "cancelling keeps the save");
    }

    /// <summary>
    /// Reads the current volume of the FMOD VCA at that path through its out parameter.
    /// </summary>
    static float Volume(string vca)
    {
        RuntimeManager.GetVCA(vca).getVolume(out float v);
        return v;
    }

    /// <summary>
    /// The "0.##" format prints up to two decimals, so 0.4 prints as "0.4" and 1 as "1".
    /// </summary>
    static string Applied() => $"general volume {Volume("vca:/SETTINGS_MASTER"):0.##}, fullscreen {Screen.fullScreen}, frame rate {Application.targetFrameRate}";

    /// <summary>
    /// Later steps click rows inside the panel, so this waits until the panel reports Open.
    /// </summary>
    static void OpenSettings()
    {
        Do("Click Settings");
        Player.ClickMenu(settingsEntry);
        Player.WaitFor(() => settings.visuals.uiPanel.state == UIPanel.State.Open);
    }

    /// <summary>
    /// settingsButtons is looked up by its label, and an unknown label throws KeyNotFoundException;
    /// the wait makes the tab's rows usable before the next step.
    /// </summary>
    static void OpenTab(string tab)
    {
        Do($"Open the {tab} tab");
        Player.ClickButton(settingsButtons[tab]);
        Player.WaitFor(() => settings.visuals.uiPanel.state == UIPanel.State.Open);
    }

    /// <summary>
    /// Waits only until the panel leaves Transitioning, so the same helper ends on an open tab list
    /// or a closed panel.
    /// </summary>
    static void Back(string what)
    {
        Do($"Press Cancel: {what}");
        Player.Press(Managers.INPUT.Cancel);
        Player.WaitFor(() => settings.visuals.uiPanel.state != UIPanel.State.Transitioning);
    }


    /// <summary>
    /// Volumes come back from FMOD as floats, so 0.4 and 0.4000001 count as equal under the 0.001
    /// tolerance.
    /// </summary>
    static bool Near(float a, float b) => Math.Abs(a - b) < 0.001f;

    // The player changes a volume, fullscreen and the frame rate; they last over a restart; Reset all
    // settings brings the defaults back, and they last too.
    public static bool SettingsLast()
    {
        // A freshly constructed SettingSave serves as the reference for the default values.
        var defaults = new SettingSave();
        OpenSettings();
        Show($"Settings open on the {settings.visuals.currentTab.name} tab ({string.Join(", ", settingsButtons.Keys)}); applied now: {Applied()}");
        OpenTab("Audio");
        Do("Slide General volume to 0.4");
        Player.SetSlider(settings.generalVolume.slider, 0.4f);
        Back("back to the tabs");
        OpenTab("Visuals");
        Do("Tick Fullscreen");
        Player.SetToggle(settings.fullscreen.toggle, true);
        Do("Pick 60 in Max framerate");
        // FindIndex gives the position of the option whose label is "60" in the dropdown.
        Player.PickOption(settings.maxFramerate.dropdown, settings.maxFramerate.dropdown.options.FindIndex(o => o.text == "60"));
        Show($"Applied: {Applied()}");
        Back("back to the tabs");
        // The first Back leaves the Visuals tab and the second closes the panel, which the check
        // below confirms.
        Back("close the settings");
        bool ok = Check(settings.visuals.uiPanel.state == UIPanel.State.Closed, "the settings close");

        Do("Quit and start the game again");
        Game.Restart();
        // Without Check, a timeout here only lowers ok; Run then prints "did not reach its end" if
        // no Check failed.
        ok &= OnTitle();
        EngineHost.Step(45); // the VCAs are there a second after the start
        var s = Managers.S.settingSave;
        Show($"After the restart: {Applied()} (kept: {s.audio.generalVolume}, {s.visuals.fullscreen}, {s.visuals.maxFramerate})");
        // Only the volume needs Near; fullscreen and the frame rate are compared exactly.
        ok &= Check(Near(Volume("vca:/SETTINGS_MASTER"), 0.4f) && Screen.fullScreen && Application.targetFrameRate == 60,
            "the changed settings are back after a restart");

        OpenSettings();
        Do("Click Reset all settings");
        Player.ClickButton(settingsButtons["Reset all settings"]);
        Show($"The game asks first: popup open {settings.visuals.confirmPopup.gameObject.activeSelf}");
        Do("Confirm");
        Player.ClickButton(settingsConfirm);
        // Read again, so the check sees whatever instance Managers.S holds after the reset, not
        // the reference taken before it.
        s = Managers.S.settingSave;
        Show($"The rows now hold: general volume {settings.generalVolume.slider.value:0.##}, fullscreen {settings.fullscreen.toggle.isOn}, max framerate {s.visuals.maxFramerate}");
        ok &= Check(s.audio.generalVolume == defaults.audio.generalVolume && s.visuals.fullscreen == defaults.visuals.fullscreen && s.visuals.maxFramerate == defaults.visuals.maxFramerate,
            "Reset all settings restores the defaults");
        Back("close the settings");

        Do("Quit and start the game again");
        Game.Restart();
        // Reset all settings clears the saved locale as well, so the restart goes through the
        // picker again.
        ok &= Check(Player.WaitFor(() => Scene == "LanguageSelection" && picker.GetComponentsInChildren<ButtonMenuTitle>().Length > 0),
            "the language is reset too: the picker shows again");
        Do("Click \"English\"");
        Player.ClickMenu(picker.GetComponentsInChildren<ButtonMenuTitle>().First(b => b.text.text == "English"));
        ok &= OnTitle();
        // Same wait as after the first restart, before the VCAs are read.
        EngineHost.Step(45);
        Show($"After the restart: {Applied()}, locale {Locale}");
        return ok & Check(Near(Volume("vca:/SETTINGS_MASTER"), defaults.audio.generalVolume) && Screen.fullScreen == defaults.visuals.fullscreen
            && Application.targetFrameRate == defaults.visuals.maxFramerate, "the defaults are still there after a restart");
    }

    // The credits scroll to their end (faster while Click is held) and go back to the title; Cancel
    // ends them early the same way.
    public static bool Credits()
    {
        Do("Click Credits");
        Player.ClickMenu(credits);
        // Waiting for the tween to be enabled makes the measurements below start from a scroll in
        // motion.
        bool ok = Check(Player.WaitFor(() => Scene == "Credit_Scene" && creditScroll.tween.enabled), "the credits start scrolling");
        float Pos() => creditScroll.pos;
        float before = Pos();
        EngineHost.Step(30);
        // Distance scrolled over 30 steps with no input, the baseline for the held Click.
        float normal = Pos() - before;
        Do("Hold Click for a second");
        before = Pos();
        Player.Hold(Managers.INPUT.Click, 30);
        float fast = Pos() - before;
        Show($"Scrolled {normal:0} units in a second, {fast:0} with Click held; {creditScroll.credits.childCount} entries over {creditScroll.maxPos:0} units");
        // For example, a baseline of 40 units needs more than 80 with Click held.
        ok &= Check(fast > 2 * normal, "holding Click speeds the credits up");
        ok &= Check(Player.WaitFor(() => Scene == "MenuTitle"), "the credits end and go back to the title");
        Show($"Back on {Scene} once the credits reached their end");

        Do("Click Credits again");
        Player.ClickMenu(credits);
        // This time also waits for the UI transition to go inactive, so Cancel is pressed after
        // the fade-in.
        ok &= Check(Player.WaitFor(() => Scene == "Credit_Scene" && creditScroll.tween.enabled && !Managers.UI.transition.gameObject.activeSelf),
            "the credits start again");
        Do("Press Cancel");
        Player.Press(Managers.INPUT.Cancel);
        // Read right after Cancel, before the title loads, so the Show reports how far the credits
        // had got.
        float left = creditScroll.pos, end = creditScroll.maxPos;
        ok &= Check(OnTitle(), "Cancel ends the credits and goes back to the title");
        Show($"Back on {Scene} from {left:0} of {end:0} units; shown: {Shown()}");
        return ok;
    }

    // The Controls tab's Language row: the settings forget the locale and the game quits; at the next
    // start the picker asks again, and the player picks the other locale.
    public static bool ChangeLanguage()
    {
        // Captured before the settings change, to choose the locale that differs from it later.
        string before = Locale;
        OpenSettings();
        OpenTab("Controls");
        bool quitting = false;
        Application.quitting += () => quitting = true;
        Do("Click Language");
        Player.ClickButton(changeLanguage);
        // The locale is null once cleared, hence the "no locale" label.
        Show($"Locale was {before}; the settings now hold: {Managers.S.settingSave.gameplay.locale ?? "no locale"} (settings file: {Managers.S.HasSettingSave()}); the game quits: {quitting}");
        bool ok = Check(Managers.S.settingSave.gameplay.locale == null && quitting, "the locale is cleared and the game quits");

        Do("Start the game again");
        Game.Restart();
        ok &= Check(Player.WaitFor(() => Scene == "LanguageSelection" && picker.GetComponentsInChildren<ButtonMenuTitle>().Length > 0),
            "the language picker asks again");
        var buttons = picker.GetComponentsInChildren<ButtonMenuTitle>();
        var locales = Managers.S.buildData.gameConfig.metaData.locales; // one button each, in this order
        // First throws when every locale's code matches the one in use, as with a single locale.
        var other = locales.First(l => l.Identifier.Code != before);
        Show($"{Scene}: one button per locale: {string.Join(", ", buttons.Select(b => b.text.text))}");
        Do($"Click \"{buttons[locales.IndexOf(other)].text.text}\"");
        // Indexing the buttons by the locale's position rests on the one-button-per-locale order
        // noted above.
        Player.ClickMenu(buttons[locales.IndexOf(other)]);
        ok &= Check(OnTitle(), "the pick leads to the title screen");
        Show($"{Scene}: locale {Locale}, kept in the settings: {Managers.S.settingSave.gameplay.locale}; the language dropdown shows {menu.languageDropdown.options[menu.languageDropdown.value].text}");
        return ok & Check(Locale == other.Identifier.Code && Managers.S.settingSave.gameplay.locale == Locale, "the title is in the other locale, kept in the settings");
    }

    static string RunAndSave() => $"run: room {Managers.S.currentRun.currentRoom}, tutorial run {Managers.S.currentRun.isTutorialRun}; save: started {Managers.S.save.lifetimeAchievements.initialized}, "
        + $"played runs {Lifetime(Achievements.Type.PLAYED_RUNS)}, started runs {Lifetime(Achievements.Type.STARTED_RUNS)}, time played {Lifetime(Achievements.Type.SPEND_MILLISECONDS)} ms, moon shards {Managers.S.save.moonShards}";

    /// <summary>
    /// The tuple leaves out time played, since that grows during play; tuple equality compares the
    /// four values one by one.
    /// </summary>
    static (int, int, int, int) Counters() => (Managers.S.save.lifetimeAchievements.initialized, Lifetime(Achievements.Type.PLAYED_RUNS),
        Lifetime(Achievements.Type.STARTED_RUNS), Managers.S.save.moonShards);

    // Replay tutorial over a save: a new run, the intro cutscene (skipped), the tutorial's first room
    // with its box again; the save's lifetime counters and moon shards stay. Then back to the title
    // through the pause menu (Quit to title, cancelled once).
    public static bool ReplayTutorial()
    {
        // activeInHierarchy requires the button and all its parents to be active.
        bool ok = Check(menu.continueButton.activeSelf && replayTutorial.gameObject.activeInHierarchy, "with a save, Replay tutorial shows");
        Show($"Shown: {Shown()}; {RunAndSave()}");
        var kept = Counters();
        // Time played is kept apart because it can only grow, so it is checked with >= rather than
        // equality.
        int played = Lifetime(Achievements.Type.SPEND_MILLISECONDS);
        Do("Click Replay tutorial");
        Player.ClickMenu(replayTutorial);
        // && short-circuits: if the intro scene does not load, the cutscene and the tutorial box
        // are not played.
        ok &= LoadedScene("Narration_Cutscene_Intro_1") && IntroCutscene() && ReadTutorialBox();
        Show($"In {Scene}: {RunAndSave()}");
        ok &= Check(Counters() == kept && Lifetime(Achievements.Type.SPEND_MILLISECONDS) >= played,
            "a tutorial run anew; the save's counters and moon shards stay");

        Do("Escape, then Quit to title; think again: Cancel");
        PauseThenCancel("QuitToTitle");
        Show($"Still in {Scene}: {PauseState()}");
        // The player should still be in the tutorial's first room with the pause menu open after
        // the cancel.
        ok &= Check(Scene == "Tuto_Fight_1" && Pause.open, "cancelling keeps the room");
        Do("Quit to title again, and confirm");
        // The second Quit to title is confirmed through the pause popup's Confirm button.
        Player.ClickButton(ButtonOf(Pause.holder, "QuitToTitle"));
        Player.ClickButton(ButtonOf(Pause.confirmPopup.gameObject, "Confirm"));
        ok &= Check(OnTitle() && menu.continueButton.activeSelf, "the title screen loads, with Continue");
        Show($"Shown: {Shown()}; {RunAndSave()}");
        return ok;
    }

    /// <summary>
    /// Compared as a whole string, so the locale, the volume to two decimals and the frame rate all
    /// have to match.
    /// </summary>
    static string SettingsKept() => $"settings: locale {Managers.S.settingSave.gameplay.locale}, general volume {Managers.S.settingSave.audio.generalVolume:0.##}, max framerate {Managers.S.settingSave.visuals.maxFramerate}";

    // Delete all data in the settings: the panel asks first (cancelled once: the save stays); confirmed,
    // the save is wiped and the title loads again with New game only; the settings stay.
    public static bool DeleteAllData()
    {
        // Captured before anything is deleted, for the comparison at the chapter's end.
        string kept = SettingsKept();
        OpenSettings();
        Show($"Shown: {Shown()}; {RunAndSave()}; {kept}");
        var popup = settings.visuals.confirmPopup;
        Do("Click Delete all data");
        Player.ClickButton(settingsButtons["Delete all data"]);
        Show($"The game asks first: popup open {popup.gameObject.activeSelf}");
        bool ok = Check(popup.gameObject.activeSelf, "Delete all data asks first");
        Do("Think again: click Cancel");
        // The as cast yields null when cancelButton is not a UnityEngine.UI.Button.
        Player.ClickButton(popup.cancelButton as UnityEngine.UI.Button);
        // Gives the popup time to close before its state is read.
        EngineHost.Step(30);
        Show($"Popup open: {popup.gameObject.activeSelf}; {Scene}; save kept: started {Managers.S.save.lifetimeAchievements.initialized}, save in the file: {Managers.S.HasSave()}");
        ok &= Check(!popup.gameObject.activeSelf && Scene == "MenuTitle" && Managers.S.save.lifetimeAchievements.initialized == 1, "cancelling keeps the save");

        Do("Click Delete all data again, and confirm");
        // Counting the loaded scenes first lets the wait below require a new load, so OnTitle
        // cannot match the title screen still showing from before.
        int scenes = loaded.Count;
        Player.ClickButton(settingsButtons["Delete all data"]);
        Player.ClickButton(settingsConfirm);
        ok &= Check(Player.WaitFor(() => loaded.Count > scenes) && OnTitle(), "the title screen loads again");
        Show($"Shown: {Shown()}; {RunAndSave()}; {SettingsKept()}");
        // The started flag is in the tuple too, so (0, 0, 0, 0) means the save reads as never
        // started.
        ok &= Check(!menu.continueButton.activeSelf && menu.newGameButton.activeSelf && Counters() == (0, 0, 0, 0), "the save is wiped: New game only, the counters read 0");
        // The settings captured before the deletion must read the same afterwards.
        return ok & Check(SettingsKept() == kept, "the settings stay");
    }
}
