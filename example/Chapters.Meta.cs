// The meta chapters, after the others': a bug report, the cheat menu in a room and the time-to-kill
// test room, the achievements and lifetime stats, a defeat's forms and everything the forms service
// received over the playthrough, and a demo build's last room with its end screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Steamworks;
using UnityEngine;
using static Player;

public static partial class Chapters
{
    /// <summary>
    /// Registers the meta chapters in play order. DefeatForms presses F6 and relies on the video
    /// controls that CheatsAndPlaytest ticked. SecondWin comes before DemoEnd. DemoEnd restarts the
    /// full game when it finishes.
    /// </summary>
    static partial void AddMeta(List<(string, Func<bool>)> c)
    {
        c.Add(("Meta: report a bug", BugReport));
        c.Add(("Meta: the cheat menu, and the time-to-kill test room", CheatsAndPlaytest));
        c.Add(("Meta: achievements and lifetime stats; the cheat that erases them", AchievementsAndStats));
        c.Add(("Meta: the hero dies (F6): the forms of a defeat, and all the forms received", DefeatForms));
        c.Add(("Meta: a second win through the cheat menu: FINISHED_WORLD_2 again, no second unlock banner", SecondWin));
        c.Add(("Meta: a demo build's last room, the demo end screen, wishlist and Discord", DemoEnd));
    }

    // The meta jobs play in a room, with its UI: the one the playthrough is in, or (when the chain
    // before isn't there) the game started again in the first fight's room; once its input has settled.
    static void InARoom()
    {
        // A restart happens only when there is no cheat menu or no Managers.B. The code after it
        // then reads Managers.B from the restarted room.
        if (Managers.UI?.cheatMenu == null || Managers.B == null) Game.Restart(CombatRoom.SceneName);
        // In rooms with fighting enabled, the hero's turn is the settled state. In other rooms the
        // wait is instead for the combat layer to be on top of input.
        if (Managers.B.enableFight) WaitForHeroTurn(30 * 10);
        else WaitFor(() => Managers.INPUT.TopLayer() == Managers.INPUT.combat, 30 * 10);
    }

    // ---------------------------------------------------------------- a bug report
    public static bool BugReport()
    {
        InARoom();
        bool ok = true;
        var bug = Managers.UI.bugReporter;
        // The forms count is taken before anything is sent. Later checks then look only at forms
        // added by this chapter, starting at that index.
        int before = GoogleForms.received.Count;
        Do("Click the bug report button");
        // ClickButton's result is used as proof that the named button was there to click.
        ok &= Check(ClickButton("ReportBug"), "the bug report button is shown");
        ok &= Check(bug.open && Managers.INPUT.TopLayer() == Managers.INPUT.uiPrompt, "the form opens on the UI prompt layer");
        Do("Pick \"Feedback\", write a description and a contact, leave the GDPR box unticked, click Send");
        // Option 1 of the feedback-type dropdown is the one the form check below expects to read
        // "Feedback".
        bug.feedbackType.value = 1;
        Type(bug.description, "The turtle looks sad when I leave the hub.");
        Type(bug.contactInfo, "player@example.com");
        // The first attempt comes with the GDPR box unticked. Here a false result from ClickButton
        // is the expected outcome.
        bool sent = ClickButton(bug.sendButton);
        Show($"Send is {(bug.sendButton.interactable ? "on" : "off")} (label alpha {bug.sendButtonText.alpha}): {(sent ? "sent" : "nothing sent")}");
        ok &= Check(!sent, "Send stays off until the GDPR box is ticked");
        Do("Tick the GDPR box, click Send");
        SetToggle(bug.GDPRCheckbox, true);
        ok &= Check(ClickButton(bug.sendButton), "Send is on with a description and the GDPR box");
        ok &= Check(FormsReceived(before + 1), "the form reached the forms service");
        // LastOrDefault is null when nothing new arrived. form?.formId then makes the first
        // comparison false, and && skips the indexers that follow.
        var form = ShowForms(before).LastOrDefault();
        ok &= Check(form?.formId == "FORM_ID_PLACEHOLDER" && form[bug.GetIssueFieldName()] == "Feedback"
            && form[bug.GetLevelFieldName()] == Scene && form[bug.GetContactFieldName()] == "player@example.com",
            "the bug form holds the issue type, scene and contact");
        Show($"The form is closed ({!bug.open}), cleared (\"{bug.description.text}\"), the thank-you shows; reports this week in the save: {Managers.S.save.bugReportDatetimes.Count} (the button hides at 20)");
        // The & makes the save check run even when an earlier check failed.
        return ok & Check(!bug.open && Managers.S.save.bugReportDatetimes.Count >= 1, "the report's time is kept in the save");
    }

    // ---------------------------------------------------------------- the cheat menu and the time-to-kill test room
    public static bool CheatsAndPlaytest()
    {
        InARoom();
        bool ok = true;
        var menu = Managers.UI.cheatMenu;
        Show($"The cheat toggle is shown: {menu.cheatToggle.gameObject.activeInHierarchy} (cheats on, not hidden)");
        Do("Open the cheat menu, click \"Go to WIP level\"");
        SetToggle(menu.cheatToggle, true);
        // Opening the panel must put the cheats layer on top of input.
        ok &= Check(menu.cheatsPanel.activeSelf && Managers.INPUT.TopLayer() == Managers.INPUT.cheats, "the panel opens on the cheats layer, above all");
        Cheat("Go to WIP level");
        Show("Listed: " + string.Join(", ", menu.customCheatsPanel.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text)));
        Do($"Click \"{CombatRoom.TTKScene}\"");
        ok &= Check(ClickCheatListed(CombatRoom.TTKScene), "the work-in-progress room is listed");
        // The new room is recognised by two things: the current spec's scene is TTKScene, and the
        // UI's cheat menu is no longer the instance held from the old room.
        ok &= Check(WaitFor(() => CombatRoom.current.spec.scene == CombatRoom.TTKScene && Managers.UI?.cheatMenu != menu), "the time-to-kill room loads");
        Do("Cancel (the cheats layer is still on in the new room)");
        Press(Managers.INPUT.Cancel);
        ok &= WaitForHeroTurn();
        // The old room's menu and hero are gone, so both are read again from the new room.
        menu = Managers.UI.cheatMenu;
        var hero = CombatRoom.current.hero;

        Do("Open the cheat menu, click \"Add coins\"");
        SetToggle(menu.cheatToggle, true);
        int coins = Managers.S.currentRun.coins;
        Cheat("Add coins");
        // Waits for the HUD text to read the new total. From 35 coins it waits for "135".
        bool counted = WaitFor(() => Managers.UI.hUD.coins.text == $"{coins + 100}", 90);
        Show($"Coins {coins} -> {Managers.S.currentRun.coins} (the HUD counts up to \"{Managers.UI.hUD.coins.text}\")");
        ok &= Check(Managers.S.currentRun.coins == coins + 100 && counted, "the run and the HUD hold 100 more coins");
        Do("Click \"Take 1 damage\", then \"Heal 1 HP\"");
        Cheat("Take 1 damage");
        // Health is read after the damage, so the heal is checked relative to it. Five HP after
        // the hit must become six.
        int hurt = hero.currentHealth;
        Cheat("Heal 1 HP");
        Show($"HP {hurt} -> {hero.currentHealth} of {hero.GetMaxHealth()}");
        ok &= Check(hero.currentHealth == hurt + 1, "healing gives one HP back");
        Do("Click \"Give minor power\"");
        Cheat("Give minor power");
        // After "Give minor power", the custom panel lists the powers to choose from. An empty
        // list skips the giving step.
        var powers = menu.customCheatsPanel.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).ToList();
        Show("Listed: " + (powers.Count == 0 ? "(no minor power in the data)" : string.Join(", ", powers)));
        if (powers.Count > 0)
        {
            Do($"Click \"{powers[0]}\"");
            ClickCheatListed(powers[0]);
            // The listed text is a display name, so the power is looked up by displayName among
            // the data's minor powers.
            var given = Managers.L.data.allMinorPowers.First(p => p.displayName == powers[0]);
            Show($"{given.name} is at level {given.GetCurrentLevel()}; the run's powers: " + string.Join(", ", Managers.S.currentRun.analytics.powers));
            ok &= Check(given.GetCurrentLevel() > 0, "the listed power is given");
        }
        Do("Cancel (back to the default cheats)");
        Press(Managers.INPUT.Cancel);
        var speed = UI<UnityEngine.UI.Slider>("GameSpeed", menu);
        Do("Move the game speed slider to 3, then back to 0");
        SetSlider(speed, 3);
        Show($"\"{menu.speedSlider.text}\", time scale {Time.timeScale}");
        // Slider position 3 must give a time scale of exactly 0.5. Moving it back to 0 is shown
        // but not checked.
        ok &= Check(Time.timeScale == 0.5f, "speed 3 slows the game to half");
        SetSlider(speed, 0);
        Show($"\"{menu.speedSlider.text}\", time scale {Time.timeScale}");
        Do("Cancel (the panel closes), press F2");
        Press(Managers.INPUT.Cancel);
        // F2 is pressed before video controls are ticked, and the HUD must still be shown
        // afterwards.
        PressKey(KeyCode.F2);
        Show($"HUD shown {Managers.UI.hUD.gameObject.activeSelf}: the F-keys do nothing while video controls are off");
        ok &= Check(Managers.UI.hUD.gameObject.activeSelf, "F2 does nothing without video controls");
        Do("Open the cheat menu, tick \"Video controls\", Cancel, press F2 twice and F4");
        SetToggle(menu.cheatToggle, true);
        SetToggle(CheatToggle("Video controls"), true);
        Press(Managers.INPUT.Cancel);
        ok &= Check(!menu.cheatsPanel.activeSelf && Managers.INPUT.TopLayer() == Managers.INPUT.combat, "Cancel closes the panel");
        PressKey(KeyCode.F2);
        // The HUD state is read between the two F2 presses. The first press must hide it, the
        // second must show it again, and F4 must show the dev overlay.
        bool hudHidden = !Managers.UI.hUD.gameObject.activeSelf;
        PressKey(KeyCode.F2);
        PressKey(KeyCode.F4);
        Show($"F2: HUD hidden {hudHidden}, F2 again: shown {Managers.UI.hUD.gameObject.activeSelf}; F4: dev overlay shown {Managers.UI.dev.activeSelf}");
        ok &= Check(hudHidden && Managers.UI.hUD.gameObject.activeSelf && Managers.UI.dev.activeSelf, "the F-keys act with video controls on");

        // The time-to-kill test: its menu opens when the room is cleared.
        var ttk = UnityEngine.Object.FindObjectOfType<TTKTest>();
        Do("Wait a turn, then open the cheat menu, click \"Kill all enemies\", Cancel");
        // One waited turn comes first. Then the cheat menu is opened again for the kill.
        PressWait();
        ok &= WaitForHeroTurn();
        SetToggle(menu.cheatToggle, true);
        Cheat("Kill all enemies");
        Press(Managers.INPUT.Cancel);
        ok &= Check(WaitFor(() => ttk.menu.activeSelf), "clearing the room opens the time-to-kill menu");
        Show($"Quest complete: {Managers.L.mainQuest.completed}; the time-to-kill menu asks for a note (turns {ttk.turns}, combat turns {ttk.combatTurns}, enemies {ttk.enemies})");
        int before = GoogleForms.received.Count;
        Do("Click Send with no note");
        // With an empty note, ClickButton must return false, and nothing is counted as sent.
        ok &= Check(!ClickButton(ttk.sendButton), "Send stays off while the note is empty");
        Show("Send is off: nothing sent");
        Do("Write a note, click Send");
        Type(ttk.description, "Cleared with the cheat");
        ok &= Check(ClickButton(ttk.sendButton), "Send is on with a note");
        ok &= Check(FormsReceived(before + 1), "the time-to-kill form reached the forms service");
        var form = ShowForms(before).LastOrDefault();
        // The enemies field is compared as the string "2". The room field must match the
        // time-to-kill scene's name.
        return ok & Check(form?.formId == "YOUR_TTK_FORM_ID" && form[ttk.GetLevelFieldName()] == CombatRoom.TTKScene && form[ttk.GetEnemiessFieldName()] == "2",
            "the form holds the room and its two enemies");
    }

    // ---------------------------------------------------------------- achievements and stats
    public static bool AchievementsAndStats()
    {
        InARoom();
        bool ok = true;
        // Only counters that are not zero are shown, sorted by their type key.
        var lifetime = Managers.S.save.lifetimeAchievements.achievements.Where(a => a.Value != 0).OrderBy(a => a.Key);
        Show("Lifetime counters in the save: " + string.Join(", ", lifetime.Select(a => $"{a.Key} {a.Value.AsString(a.Key)}")));
        var all = GameData.metaData.achievementData.achievements;
        // A stat whose GetStat call fails is shown as 0.
        Show("Steam stats: " + string.Join(", ", all.Where(a => a.useStatistics).Select(a => $"{a.statisticsName} {(SteamUserStats.GetStat(a.statisticsName, out int v) ? v : 0)}")));
        var unlocked = Unlocked();
        // Locked means every achievement id that is not in the unlocked list.
        Show("Steam achievements unlocked: " + string.Join(", ", unlocked) + "; locked: " + string.Join(", ", all.Select(a => a.id).Except(unlocked)));
        ok &= Check(unlocked.Contains("ACH_FIRST_KILL") && !unlocked.Contains("ACH_HOARDER"), "kills unlock their achievement; 100000 coins is out of reach");
        Do("Open the cheat menu, press Menu");
        SetToggle(Managers.UI.cheatMenu.cheatToggle, true);
        // Menu is pressed while the cheat panel is open. The check after it needs the pause menu
        // to stay closed.
        Press(Managers.INPUT.Menu);
        Show($"Pause menu open: {Managers.UI.pauseMenu?.open == true}; top input layer {Managers.INPUT.TopLayer()?.GetType().Name}");
        ok &= Check(Managers.UI.pauseMenu?.open != true, "the cheat menu blocks the pause menu");
        Do("Click \"Erase achievements\", Cancel");
        Cheat("Erase achievements");
        Press(Managers.INPUT.Cancel);
        // Unlocked() queries the achievements again after the erase. The save's lifetime counters
        // are shown to stay as they were.
        Show("Steam achievements unlocked: " + (Unlocked().Count == 0 ? "none" : string.Join(", ", Unlocked())) + $"; the save's counters stay (kills {Lifetime(Achievements.Type.KILL_ENEMIES)})");
        return ok & Check(Unlocked().Count == 0, "the cheat clears the unlocked achievements");
    }

    /// <summary>
    /// An achievement counts only when GetAchievement succeeds and also reports it done.
    /// </summary>
    public static List<string> Unlocked() => GameData.metaData.achievementData.achievements
        .Where(a => SteamUserStats.GetAchievement(a.id, out bool done) && done).Select(a => a.id).ToList();

    // ---------------------------------------------------------------- the forms of a defeat
    public static bool DefeatForms()
    {
        InARoom();
        bool ok = true;
        int before = GoogleForms.received.Count;
        // The hero's tile is taken before F6, so it can be compared as a string with the level
        // form's death coordinates. A hero at (2, 3) is expected as "(2, 3)".
        var at = CombatRoom.current.hero.tile.pos;
        Do("Press F6 (video controls are on): the hero dies");
        PressKey(KeyCode.F6);
        // A defeat must bring exactly three new forms: level, run and run duration.
        ok &= Check(FormsReceived(before + 3), "the level, run and run-duration forms reached the forms service");
        var forms = ShowForms(before);
        var analytics = Managers.ANALYTICS;
        var level = forms.FirstOrDefault(f => f.formId == "LEVEL_FORM_ID");
        var run = forms.FirstOrDefault(f => f.formId == "RUN_FORM_ID");
        // The null-conditional indexers let a missing level or run form make the check false
        // instead of throwing. The == true handles the null from run?.
        ok &= Check(level?[analytics.GetDeathCoordsFieldName()] == at.ToString() && run?[analytics.GetTagsFieldName()].Contains("defeat") == true,
            "the level form holds where the hero died, the run form the defeat");
        ok &= Check(forms.Any(f => f.formId == "YOUR_RUN_DURATION_FORM_ID"), "the run-duration tool posts on defeat");
        Show($"The save after the defeat: runs played {Lifetime(Achievements.Type.PLAYED_RUNS)}, died with {Lifetime(Achievements.Type.DIE_WITH_COINS)} coins");
        var all = GoogleForms.received;
        // Groups every form received since the start by id, with a count for each.
        Show($"Over the playthrough the forms service received {all.Count} forms ({string.Join(", ", all.GroupBy(f => f.formId).Select(g => $"{g.Key} x{g.Count()}"))}):");
        // Brief mode starts at index 0, so every form of the playthrough is printed, with the
        // level and run forms trimmed.
        ShowForms(0, brief: true);
        return ok;
    }

    // ---------------------------------------------------------------- the demo's end
    public static bool DemoEnd()
    {
        Do("Start the demo build (its build data: Demo), in its first room");
        // The content is switched before the restart, so the restarted game loads as the demo. The
        // finally below switches back and restarts even when a step throws.
        GameData.content = BuildData.ContentContext.Demo;
        try
        {
            Game.Restart(GameData.DemoScene);
            bool ok = WaitForHeroTurn();
            var L = Managers.L;
            Show($"Content {Managers.S.buildData.contentContext}, save key {Managers.S.GetSaveKey()}, rooms: {string.Join(", ", L.GetRooms().Select(r => r.DisplayName()))}; levels: {string.Join(", ", L.GetAllLevels().Select(l => l.level))}");
            // The rooms are compared by reference, so the level manager must hand back the demo's
            // own room list from GameData.
            ok &= Check(Managers.S.GetSaveKey() == "DOTSDemoSave" && L.GetRooms() == GameData.levelData.procDifRoomsDemo, "the demo keeps its own save and its own content");
            var hidden = L.data.allMinorPowers.Where(p => p.hideInDemo).ToList();
            Show($"Minor powers the demo may give: {string.Join(", ", L.data.allMinorPowers.Where(p => p.CanActivate()).Select(p => p.name))}; hidden in the demo: {string.Join(", ", hidden.Select(p => p.name))}");
            // Every power marked hideInDemo must refuse CanActivate.
            ok &= Check(hidden.All(p => !p.CanActivate()), "powers hidden in the demo are never given");

            // The room number is checked only when GoToLastRoom succeeded.
            ok &= GoToLastRoom() && Check(Managers.S.currentRun.currentRoom == 2, "the demo's last room is its second");
            Show($"Room {Managers.S.currentRun.currentRoom} of {Managers.L.GetRooms().Count}: the run is over when it is left ({Managers.L.RunIsOver()})");

            var portal = Managers.PORTALS.singlePortal;
            Do($"Tick \"Move everywhere\", Cancel, wait a turn, walk onto the portal at {portal.tile.pos}");
            ok &= MoveEverywhere();
            PointAt(portal.tile.pos);
            Click();
            // The hero's tile must be the portal's tile itself. Standing next to it does not pass.
            ok &= Check(WaitForHeroTurn() && Managers.HERO.tile == portal.tile, "the hero stands on the portal");
            Do("Open the cheat menu, click \"Open portal\", Cancel");
            SetToggle(Managers.UI.cheatMenu.cheatToggle, true);
            Cheat("Open portal");
            Press(Managers.INPUT.Cancel);
            var screen = Managers.UI.demoEndScreen;
            ok &= Check(WaitFor(() => screen.open), "the demo end screen opens when the run is over");
            Show($"Demo end screen open: paused {Managers.L.paused}, top input layer {Managers.INPUT.TopLayer()?.GetType().Name}");
            ok &= Check(Managers.INPUT.TopLayer() == Managers.INPUT.uiPrompt, "the screen takes the UI prompt layer");
            Do("Press Escape");
            Press(Managers.INPUT.Escape);
            // Escape must leave the screen open; the buttons below are its way out.
            ok &= Check(screen.open, "Escape leaves the demo end screen open: only its buttons close it");
            Show("The demo end screen stays open");
            Do("Click Wishlist, then Discord");
            // The single & makes the Discord button get clicked even when Wishlist was not found.
            ok &= Check(ClickButton("Wishlist", screen) & ClickButton("Discord", screen), "the wishlist and Discord buttons are shown");
            // Both counts are taken before Resume, so leaving the room can be measured by them:
            // one more level finished, and three more forms.
            int finished = Lifetime(Achievements.Type.FINISH_LEVELS), before = GoogleForms.received.Count;
            Do("Click Resume");
            ClickButton("Resume", screen);
            ok &= Check(FormsReceived(before + 3), "leaving the room posts the level, run and run-duration forms");
            // The run form's tags must be exactly "victory".
            ok &= Check(ShowForms(before).Any(f => f.formId == "RUN_FORM_ID" && f[Managers.ANALYTICS.GetTagsFieldName()] == "victory"), "the demo's run ends in victory");
            Show($"Closed: {!screen.open}; the room is left: levels finished {finished} -> {Lifetime(Achievements.Type.FINISH_LEVELS)}, runs won {Lifetime(Achievements.Type.WIN_RUNS)}");
            return ok & Check(!screen.open && Lifetime(Achievements.Type.FINISH_LEVELS) == finished + 1, "Resume goes on: the room is left");
        }
        finally
        {
            // Runs on every exit, including an early return or an exception. It puts the full game
            // back for any chapter that runs after.
            Do("Back to the full game");
            GameData.content = BuildData.ContentContext.Full;
            Game.Restart(CombatRoom.SceneName);
        }
    }

    // ---------------------------------------------------------------- a second win
    // A second win through the cheat menu (the run's last room, move everywhere, open portal): the win adds
    // FINISHED_WORLD_2 again, but the Crossbow's unlock condition is met already, so its HUD banner does not show again.
    public static bool SecondWin()
    {
        InARoom();
        WaitFor(() => !Managers.UI.transition.gameObject.activeSelf); // the hub's arrival fade
        // Reaching the last room must succeed first; its result starts ok.
        bool ok = GoToLastRoom();
        Do("Open the cheat menu, tick \"Move everywhere\", Cancel, wait a turn; open it again, click \"Open portal\", Cancel");
        ok &= MoveEverywhere();
        SetToggle(Managers.UI.cheatMenu.cheatToggle, true);
        Cheat("Open portal");
        Press(Managers.INPUT.Cancel);
        int before = Lifetime(Achievements.Type.FINISHED_WORLD_2);
        // The current level manager is kept before leaving. WaitForNextScene can then tell when it
        // has been replaced, first by the cutscene and then by the hub.
        var level = UnityEngine.Object.FindObjectOfType<LevelManager>();
        var holder = Managers.UI.hUD.lifetimeAchievementsHolder;
        // The single & makes the FINISHED_WORLD_2 wait run even when ClearAndLeave fails.
        ok &= ClearAndLeave() & Check(WaitFor(() => Lifetime(Achievements.Type.FINISHED_WORLD_2) == before + 1), "the win adds FINISHED_WORLD_2");
        EngineHost.Step(15); // a banner would show its label by now
        Show($"Victory: FINISHED_WORLD_2 {before} -> {Lifetime(Achievements.Type.FINISHED_WORLD_2)}, the Crossbow unlocked already: {holder.childCount} banner(s) on the HUD");
        ok &= Check(holder.childCount == 0, "no second banner for a condition already met");
        // The cutscene is skipped only after it has loaded.
        ok &= Check(WaitForNextScene(level), "the ending cutscene loaded") && SkipCutscene();
        // The level manager is looked up again after the cutscene, and the scene that replaces it
        // must be the hub.
        return ok & Check(WaitForNextScene(UnityEngine.Object.FindObjectOfType<LevelManager>()) && Scene == CombatRoom.HubScene, "the won run ends in the hub");
    }

    // The cheat menu's "Go to room", its list's last room, then Cancel once that room has loaded.
    static bool GoToLastRoom()
    {
        // The menu is kept so the new room can be recognised by a different cheat menu instance,
        // with Managers.B present.
        var menu = Managers.UI.cheatMenu;
        // The last entry in the run's room list gives the name clicked in the cheat list.
        var last = Managers.L.GetRooms().Last().DisplayName();
        Do($"Open the cheat menu, \"Go to room\", click the last room ({last}), Cancel");
        SetToggle(menu.cheatToggle, true);
        Cheat("Go to room");
        bool ok = Check(ClickCheatListed(last), "the run's rooms are listed");
        ok &= Check(WaitFor(() => Managers.UI?.cheatMenu != null && Managers.UI.cheatMenu != menu && Managers.B != null), "the last room loads");
        Press(Managers.INPUT.Cancel);
        return ok & WaitForHeroTurn();
    }

    // The cheat menu's "Move everywhere" ticked, the menu closed, a turn waited.
    static bool MoveEverywhere()
    {
        SetToggle(Managers.UI.cheatMenu.cheatToggle, true);
        SetToggle(CheatToggle("Move everywhere"), true);
        Press(Managers.INPUT.Cancel);
        // One waited turn comes after the menu closes, and then the hero's turn is awaited.
        PressWait();
        return WaitForHeroTurn();
    }

    // ---------------------------------------------------------------- the forms service
    // Prints the forms received since an index: the form's id and its fields, named after the
    // game's field getters (Get<Name>FieldName); in brief, the analytics forms' main fields only.
    public static List<GoogleForms.Response> ShowForms(int from, bool brief = false)
    {
        // Skip(from) keeps the forms from that index on. With 5 forms before and 8 now, the three
        // new ones are printed and returned.
        var forms = GoogleForms.received.Skip(from).ToList();
        foreach (var f in forms)
        {
            // Field keys without a known name are printed as they are.
            var fields = f.fields.Select(kv => (name: FieldNames.GetValueOrDefault(kv.Key, kv.Key), kv.Value));
            // Only the LEVEL_FORM_ID and RUN_FORM_ID forms are trimmed in brief mode; every other
            // form keeps all its fields.
            if (brief && f.formId is "LEVEL_FORM_ID" or "RUN_FORM_ID") fields = fields.Where(p => briefFields.Contains(p.name));
            Show($"forms service got {f.formId}: " + string.Join(", ", fields.Select(p => $"{p.name}={p.Value}")));
        }
        return forms;
    }

    /// <summary>
    /// Names as FieldNames produces them, so each one must match a getter's name with Get and
    /// FieldName removed.
    /// </summary>
    static readonly string[] briefFields = { "RoomIndex", "RoomType", "SceneName", "AmountOfTurns", "StartingHp", "LostHp", "DeathCoords", "Calamity_Run", "LevelNames", "Tags", "Powers" };

    /// <summary>
    /// Built once, on first use, through FieldNames.
    /// </summary>
    static Dictionary<string, string> fieldNames;

    /// <summary>
    /// Each public, parameterless instance getter named Get…FieldName on the four types is called
    /// on an uninitialized object, with no constructor run and all fields at their defaults. The id
    /// it returns is mapped to the name in between; GetDeathCoordsFieldName gives DeathCoords. When
    /// two getters return the same id, the first name found is kept.
    /// </summary>
    static Dictionary<string, string> FieldNames => fieldNames ??= new[] { typeof(AnalyticsManager), typeof(RunDurationTool), typeof(TTKTest), typeof(BugReporter) }
        .SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Instance)
            .Where(m => m.Name.StartsWith("Get") && m.Name.Contains("FieldName") && m.GetParameters().Length == 0)
            .Select(m => (id: (string)m.Invoke(RuntimeHelpers.GetUninitializedObject(t), null), name: m.Name.Substring(3).Replace("FieldName", ""))))
        .GroupBy(p => p.id).ToDictionary(g => g.Key, g => g.First().name);
}
