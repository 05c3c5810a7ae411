// The first run a new player plays: the intro cutscene (skipped), the tutorial rooms (the box, the
// fight, the loot and rewards, the portal; the power; the death), the recap, the first-death
// cutscene and the hub.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Chapters
{
    /// <summary>
    /// Registers the four chapters in play order. Only IntroCutscene may boot a scene itself; the
    /// three tutorial chapters take CombatRoom.current and Scene as they stand, so each starts
    /// where the one before it left.
    /// </summary>
    static partial void AddFirstRun(List<(string, Func<bool>)> c)
    {
        c.Add(("New game: the intro cutscene, held to skip", IntroCutscene));
        c.Add(("Tutorial room 1: the tutorial box, the fight, loot and rewards, the portal", TutorialFight));
        c.Add(("Tutorial room 2: choose a power, the next room", TutorialPower));
        c.Add(("Tutorial room 3: the hero falls; the recap, the first-death cutscene, the hub", TutorialDeath));
    }

    /// <summary>
    /// Waits up to 30 * 30 (900) of Player.WaitFor's time units for Scene to equal the name. The
    /// scene actually reached is shown either way, so a timeout still prints which scene stood
    /// instead.
    /// </summary>
    static bool LoadedScene(string name)
    {
        bool ok = Check(Player.WaitFor(() => Scene == name, 30 * 30), $"the scene {name} loaded");
        Show($"scene loaded: {Scene}");
        return ok;
    }

    /// <summary>
    /// Reaches the intro cutscene, then tests its skip bar twice. A short hold must leave the
    /// cutscene playing. A long hold must skip to Tuto_Fight_1, with a tutorial run in room 1.
    /// </summary>
    public static bool IntroCutscene()
    {
        bool ok = true;
        if (Scene == "MenuTitle")
        {
            Do("Click New game (and confirm over the save)");
            ok &= Check(Player.StartNewGame(), "the title starts a new game");
            ok &= LoadedScene("Narration_Cutscene_Intro_1");
        }
        else if (Scene != "Narration_Cutscene_Intro_1") Game.Boot(1, "Narration_Cutscene_Intro_1"); // started on its own (a test)
        var cut = Cutscene.current;
        // The first dialogue child turning active marks the cutscene as shown, so its texts and
        // camera priorities can be read. The wait's result is not checked.
        Player.WaitFor(() => cut.cinematics.dialoguesParent.GetChild(0).gameObject.activeSelf, 60);
        Show($"the cutscene shows: {string.Join(" / ", Enumerable.Range(0, cut.cinematics.dialoguesParent.childCount).Select(i => cut.cinematics.dialoguesParent.GetChild(i).GetComponent<TMPro.TMP_Text>().text))}"
            + $"; cameras: {string.Join(", ", cut.cinematics.camerasParent.GetComponentsInChildren<Unity.Cinemachine.CinemachineCamera>().Select(c => $"{c.name} priority {c.Priority}"))}");

        Do("Press Click and let go early (a third of a second)");
        Player.Hold(Managers.INPUT.Click, 10);
        Show($"skip bar at release: {cut.manager.skipSlider.value:0.00}; '{cut.manager.skipText.text}' shown: {cut.manager.skipText.gameObject.activeSelf}");
        // Lets the bar drain to zero before the long hold, so that hold must fill the bar from
        // empty. Only the printed value records whether it drained.
        Player.WaitFor(() => cut.manager.skipSlider.value <= 0, 30);
        Show($"the bar drains back: {cut.manager.skipSlider.value:0.00}");
        ok &= Check(!cut.manager.skipped && Scene == "Narration_Cutscene_Intro_1", "a short press does not skip");

        Do("Hold Click until the bar fills (2 s)");
        // At the 30 steps a second that the short hold's 10 implies, 62 steps are two more than
        // the 2 s fill.
        Player.Hold(Managers.INPUT.Click, 62);
        Show($"skip bar: {cut.manager.skipSlider.value:0.00}, skipped: {cut.manager.skipped}");
        ok &= LoadedScene("Tuto_Fight_1");
        var run = Managers.S.currentRun;
        Show($"a tutorial run: isTutorialRun {run.isTutorialRun}, room {run.currentRoom}, room type {Managers.L.GetCurrentRoomType()}");
        // With && the last Check runs, and prints, only when every step before it passed.
        return ok && Check(run.isTutorialRun && run.currentRoom == 1, "the tutorial run starts in room 1");
    }

    public static bool TutorialFight()
    {
        var room = CombatRoom.current;
        // Each enemy's ai must exist before its lootOnDeath is read. The extra five steps let the
        // drop rates settle first.
        Player.WaitFor(() => Managers.U.enemies.Count > 0 && room.enemies.All(e => e.ai != null), 60);
        EngineHost.Step(5);
        Show($"enemy loot from the drop rates: {string.Join(", ", room.enemies.Select(e => $"{e.name} drops {e.ai.lootOnDeath}"))}");
        bool ok = ReadTutorialBox();

        Do("Fight: shoot an enemy in reach, else walk toward one");
        // The fight's own result is not used. The quest's completed flag on the next check decides
        // whether the room counts as cleared.
        Player.FightUntilClear();
        Report(room, "The room is clear");
        ok &= Check(Managers.L.mainQuest.completed, "the quest (kill the enemies) is complete");
        var spawner = room.portals.rewardSpawner;
        // Waits until the spawner has landed as many pickups as it spawned, so the list that
        // follows is complete. A timeout only shortens that list.
        Player.WaitFor(() => spawner.alreadySpawned && Player.Pickups().Count(p => p.transform.parent == spawner.transform) == spawner.spawnedRewardCount, 90);
        Show($"rewards spawned: {string.Join(", ", Player.Pickups().Select(p => $"{p.name.Replace("(Clone)", "")} at {p.tiles.FirstOrDefault()?.pos}"))}");
        var portal = room.portals.singlePortal;
        Show($"portal: unlocked {portal.unlocked}, open {portal.open}");

        Do($"Step on the portal at {portal.tile.pos} before taking the rewards");
        Player.StepOn(portal.tile.pos);
        Show($"the hero stands at {Managers.HERO.tile.pos}; the portal stays closed, the room stays: {Scene}");
        // Both conditions are needed. The scene must be unchanged and the portal still closed
        // after the step.
        ok &= Check(Scene == "Tuto_Fight_1" && !portal.open, "a closed portal does not take the hero");

        ok &= TakeAll();
        ok &= Check(Player.WaitFor(() => portal.open, 60), "once every reward is taken, the portals open");
        Show($"portal: unlocked {portal.unlocked}, open {portal.open}");
        // The single & still runs LeaveByPortal when an earlier check failed, so the chapter
        // leaves the room either way and the next chapter starts in Tuto_Power.
        return ok & LeaveByPortal("Tuto_Power");
    }

    // The tutorial box that opens at the hero's turn start, read and closed with OK.
    public static bool ReadTutorialBox()
    {
        var box = Managers.UI.tutorialBox;
        bool ok = Check(Player.WaitFor(() => box.open), "the tutorial box opens at the hero's turn start");
        // Prints true when the hero is not awaiting input, that is, when the open box holds the
        // turn.
        Show($"tutorial box: '{box.description.text}'; the hero waits: {!Player.HeroAwaitsInput}");
        Do("Click OK");
        Player.ClickButton(box.okButton.GetComponent<UnityEngine.UI.Button>());
        // The & makes the closing check run, and print, even when the box never opened.
        return ok & Check(!box.open && Player.WaitForHeroTurn(), "the box closes and the hero acts");
    }

    // Takes the room's rewards and loot: once the reward spawner's pickups have landed (or the portals
    // opened without rewards), steps on every pickup, nearest first, showing what it changes on the HUD
    // and in the run save.
    public static bool TakeAll()
    {
        var spawner = Managers.PORTALS.rewardSpawner;
        // Stops waiting when any portal is open, or once the pickups parented to the spawner equal
        // those spawned minus those taken. With 3 spawned and 1 already taken, it waits for 2.
        bool ok = Check(Player.WaitFor(() => Managers.PORTALS.allPortals.Any(p => p.open)
            || spawner.alreadySpawned && Player.Pickups().Count(p => p.transform.parent == spawner.transform) == spawner.spawnedRewardCount - spawner.takenRewardCount, 90), "the room's rewards have landed");
        // Re-reads Player.Pickups() after every step, since a taken pickup leaves the list. The
        // loop ends on an empty list or on the first failed check.
        for (var pickups = Player.Pickups(); ok && pickups.Count > 0; pickups = Player.Pickups())
        {
            var p = pickups[0];
            var pos = p.tiles.First().pos;
            // One string of every counter a pickup can move, taken once before the step and once
            // after, so the two can be compared.
            string State() => $"coins {Managers.S.currentRun.coins} (HUD {Managers.UI.hUD.coins.text}), HP {Managers.HERO.currentHealth}/{Managers.HERO.GetMaxHealth()} (HUD hearts full {Managers.UI.hUD.hpHolder.GetComponentsInChildren<HeartHPIcon>().Count(h => h.isFull)}, run save lostHp {Managers.S.currentRun.lostHp}), moon shards {Managers.S.save.moonShards}";
            var before = State();
            Do($"Step on {p.name.Replace("(Clone)", "")} at {pos}");
            ok &= Check(Player.StepOn(pos), $"the hero reaches {pos}");
            EngineHost.Step(45); // the counters roll up
            Show($"before: {before}\n  after:  {State()}");
            ok &= Check(!p.active, "the pickup is taken");
        }
        return ok;
    }

    // Steps on the open portal; with the next scene named, waits for it and shows the room counter.
    public static bool LeaveByPortal(string next)
    {
        var portal = Managers.PORTALS.singlePortal;
        // Read before stepping. The room counter goes up when the next scene loads.
        int room = Managers.S.currentRun.currentRoom;
        Do($"Step on the open portal at {portal.tile.pos}");
        // Without a scene name, only the StepOn result is returned, with no wait and no room
        // count. This overload always uses singlePortal, while the parameterless LeaveByPortal
        // picks among all open portals.
        if (next == null) return Player.StepOn(portal.tile.pos);
        Player.StepOn(portal.tile.pos);
        bool ok = LoadedScene(next);
        EngineHost.Step(5);
        Show($"room counter: {room} -> {Managers.S.currentRun.currentRoom}; level picked: {Managers.S.currentRun.currentLevel}");
        // Passes only when exactly one room was added, for example 1 -> 2.
        return ok && Check(Managers.S.currentRun.currentRoom == room + 1, "the room counter went up");
    }

    /// <summary>
    /// The &amp; still steps on the portal when the power room's checks failed.
    /// </summary>
    public static bool TutorialPower() => PowerRoom() & LeaveByPortal("Tuto_Fight_Death");

    // A PowerReward room's play: the power pickup, the cards offered, Reroll while any reroll is left
    // (then once more: none left, the mistake), a card that raises a stat; the portal opens.
    public static bool PowerRoom()
    {
        var ui = Managers.UI;
        bool PickupLies() => Player.Pickups().Any(p => p.GetComponent<PowerReward>());
        bool ok = Check(Player.WaitFor(() => PickupLies() || Managers.PORTALS.singlePortal.open, 120), "the power pickup spawns");
        // With no pickup but an open portal, the power was already chosen, so the menu part is
        // skipped.
        if (!PickupLies()) return ok; // the power was chosen already: the portal is open
        Show($"room type: {Managers.L.GetCurrentRoomType()}; pickup at {Player.Pickups()[0].tiles.First().pos}");
        Do("Step on the power pickup");
        Player.StepOn(Player.Pickups()[0].tiles.First().pos);
        // Ready means the menu is active, at least one card is clickable, and every card is either
        // clickable or hidden. This keeps clicks out of the deal animation.
        bool MenuReady() => ui.powers.activeSelf && ui.powerCards.Any(c => c.interactible) && ui.powerCards.All(c => c.interactible || !c.gameObject.activeInHierarchy);
        List<PowerCard> Offered() => ui.powerCards.Where(c => c.gameObject.activeInHierarchy).ToList();
        void ShowCards() => Show($"'{ui.powersSelectTitle.text}': {string.Join(" | ", Offered().Select(c => $"{c.title.text}: {c.description.text} ({c.subtitle.text})"))}");
        ok &= Check(Player.WaitFor(MenuReady, 90), "the powers menu opens");
        ShowCards();
        // At most three rerolls. A reroll button that ClickButton can no longer use ends the loop
        // early.
        for (int i = 0; i < 3; i++)
        {
            Do($"Click Reroll ({ui.rerollButton.text.text})");
            if (!Player.ClickButton(ui.rerollButton.button)) break;
            // Waits for the menu to stop being ready and then be ready again. Without the first
            // wait, the old hand could pass as the new one.
            ok &= Check(Player.WaitFor(() => !MenuReady(), 30) && Player.WaitFor(MenuReady, 90), "new cards are dealt");
            ShowCards();
        }
        Show($"no reroll left (free {ui.availableFreeRerolls}, bought {Managers.S.save.powerRerolls}, used {Managers.S.currentRun.usedRerolls}): the button is hidden, nothing happens");
        // After the last reroll, the same hand must still stand ready.
        ok &= Check(MenuReady(), "a reroll with none left does nothing");

        // Prefers the first offered card whose PowerEffectChangeStat has isBasicStat set, since
        // only such a card's stat can be compared before and after.
        var card = Offered().FirstOrDefault(c => c.power.GetComponent<PowerEffectChangeStat>()?.isBasicStat == true) ?? Offered()[0]; // one that raises a stat
        var effect = card.power.GetComponent<PowerEffectChangeStat>();
        float before = Managers.HERO.GetStat(effect.basicStat).value;
        Do($"Point at the card '{card.title.text}' and click it");
        Player.PointAtUI(card);
        Player.ClickButton(card.button);
        ok &= Check(Player.WaitFor(() => !ui.powers.activeSelf && Managers.INPUT.TopLayer() == Managers.INPUT.combat, 120), "the menu closes");
        float after = Managers.HERO.GetStat(effect.basicStat).value;
        Show($"{effect.basicStat}: {before} -> {after}; RunSave.powers: {string.Join(", ", Managers.S.currentRun.powers.Where(p => p.Value.level > 0).Select(p => $"{p.Key} level {p.Value.level}"))}");
        // The stat must strictly rise, and the run save must report the power through HasPower.
        ok &= Check(after > before && Managers.S.currentRun.HasPower(card.power.name), "the power is active and kept in the run save");
        return ok & Check(Player.WaitFor(() => Managers.PORTALS.singlePortal.open, 60), "the portal is open");
    }

    public static bool TutorialDeath()
    {
        var room = CombatRoom.current;
        // Read before the fight so the defeat's increment can be measured.
        int played = Lifetime(Achievements.Type.PLAYED_RUNS);
        Report(room, "Two crushers wait");
        Do("Fight as before");
        // The fight's result is ignored here. This room is meant to end with the hero dead, which
        // the next check requires.
        Player.FightUntilClear();
        Report(room, "The fight's end");
        bool ok = Check(Player.HeroDead, "the hero died");
        var recap = Managers.UI.postRunRecap;
        // A digit in the recap text shows that the run's numbers are filled in, not just that the
        // canvas has faded in past 0.9.
        ok &= Check(Player.WaitFor(() => recap.canvasGroup.alpha > 0.9f && recap.runRecap.text.Any(char.IsDigit), 120), "the recap shows");
        // Waits 120 more steps before reading the stat fields.
        EngineHost.Step(30 * 4);
        Show($"recap: {recap.outcomeText.text}; run: {recap.runRecap.text.Replace("\n", ", ")}; damage {recap.statDamage.text}, precision {recap.statPrecision.text}, max health {recap.statMaxHealth.text}, evasion {recap.statEvasion.text}");
        Show("recap's unlock conditions: " + string.Join(" | ", recap.questRecaps.Select(q => q.gameObject.activeSelf ? $"{q.questLabel.text}: {q.loadingBarText.text}" : "(hidden)")));
        // Exactly one quest recap slot may be active.
        ok &= Check(recap.questRecaps.Count(q => q.gameObject.activeSelf) == 1, "one condition that the run moved (the Knife's damage), the other slots hidden");
        var save = Managers.S.save;
        Show($"PLAYED_RUNS {played} -> {Lifetime(Achievements.Type.PLAYED_RUNS)}; run lost: {save.currentRun.currentLevelIsLose}; last run won: {save.lastRunWasVictory}");
        // The lifetime count must rise by exactly one, and the run must be flagged as lost.
        ok &= Check(Lifetime(Achievements.Type.PLAYED_RUNS) == played + 1 && save.currentRun.currentLevelIsLose, "the defeat is counted and the run flagged lost");
        // The first-death cutscene, then the hub, are awaited in turn. No input is given, so the
        // cutscene plays to its end.
        ok &= LoadedScene("Narration_Cutscene_FirstDeath");
        Do("Watch the cutscene to its end");
        ok &= LoadedScene("Hub");
        // Either condition counts: the hero awaiting input, or free move with the combat input
        // layer on top. The wait allows up to 30 * 10.
        ok &= Check(Player.WaitFor(() => Player.HeroAwaitsInput || Managers.B.freeMove && Managers.INPUT.TopLayer() == Managers.INPUT.combat, 30 * 10), "the hub starts (a new run) and the hero may move");
        Show($"hub: isHub {Managers.B.isHub}, fight {Managers.B.enableFight}; a new run: room {Managers.S.currentRun.currentRoom}, coins {Managers.S.currentRun.coins}, HP {Managers.HERO.currentHealth}/{Managers.HERO.GetMaxHealth()}; kept: moon shards {Managers.S.save.moonShards}, played runs {Lifetime(Achievements.Type.PLAYED_RUNS)}");
        Show($"the weapon the run unlocked: {Managers.S.save.lastRunUnlockedWeapon}; unlock popup {Managers.UI.unlockPopup.uiPanel.state}");
        ok &= Check(Managers.UI.unlockPopup.uiPanel.state == UIPanel.State.Closed, "a run that unlocked nothing: no popup");
        // With &&, the isHub check runs and prints only when everything before it passed.
        return ok && Check(Managers.B.isHub, "the hub is loaded");
    }
}
