// The run's end (RunEnd): the rest of a full run, room by room as data chose them (the merchant, the
// evil portal's challenge room, the world-end cutscene, World2, victory), back to the hub; then the
// Calamity choice that a won run opens at the hub portal.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using A = Achievements.Type;

public static partial class Chapters
{
    /// <summary>
    /// Registers the three end-of-run chapters in this order. Each entry pairs a title with a step
    /// that returns whether all of its checks passed. CalamityChoice fails at once unless the hub
    /// is loaded, so it relies on the run having ended there.
    /// </summary>
    static partial void AddRunEnd(List<(string, Func<bool>)> c)
    {
        c.Add(("The run's end: merchant, evil portal, world end, World2, victory", RunToItsEnd));
        c.Add(("Back in the hub after the win: the weapon it unlocked", HubUnlockedWeapon));
        c.Add(("The Calamity choice after a won run", CalamityChoice));
    }

    /// <summary>
    /// A first won run can end on this scene instead of the hub. Both the room loop and the final
    /// check in RunToItsEnd accept it.
    /// </summary>
    const string CreditsScene = "Credit_Scene";
    /// <summary>
    /// Pairs each counter with its lifetime value. For example, WIN_RUNS at 2 and PLAYED_RUNS at 3
    /// give "WIN_RUNS 2, PLAYED_RUNS 3".
    /// </summary>
    static string Lifetimes(params A[] a) => string.Join(", ", a.Select(x => $"{x} {Lifetime(x)}"));

    // Plays each room that loads, by its play (or the evil portal when it opens), and skips the world-end cutscenes, to the hub.
    public static bool RunToItsEnd()
    {
        // Every check is folded in with &=, so one failure fails the chapter. The loop condition
        // also tests ok, so the next pass never starts after a failure.
        bool ok = true;
        // This snapshot is compared once per room to notice that a challenge area was just
        // finished.
        int finishedHell = Lifetime(A.FINISHED_HELL);
        // The loop allows at most 16 scenes. It stops on the hub, the credits, a failed check or
        // the cap; if it stops on the cap, the final check fails unless one of the two end scenes
        // is loaded.
        for (int scenes = 0; ok && Scene != CombatRoom.HubScene && Scene != CreditsScene && scenes < 16; scenes++)
        {
            var level = Object.FindObjectOfType<LevelManager>();
            var run = Managers.S.currentRun;
            // A missing LevelManager or the title menu means the run left its rooms. The chapter
            // returns at once and skips the lifetime summary.
            if (level == null || level.isMenuTitle) return Check(false, "a run's room or cutscene is loaded");
            // A cutscene has no board to play on, so it is only skipped.
            if (level.isCutscene) ok &= SkipCutscene();
            else
            {
                // The wait allows up to 3600 steps, long enough for a boss's dialogue to run
                // before the hero can act.
                ok &= Player.WaitFor(() => Player.HeroAwaitsInput || Managers.UI.dialogueHolder.inDialogue, 30 * 120); // a boss's intro speaks before the hero's turn
                var room = Managers.L.currentRoom;
                Show($"Room {run.currentRoom} of {Managers.L.GetRooms().Count}: {Scene} ({Managers.L.GetCurrentRoomType()}, {room.world}){(run.currentlyInChallengeArea ? ", in the challenge area" : "")}");
                // Because the snapshot is refreshed right after this, the message appears only in
                // the first room after FINISHED_HELL changed.
                if (finishedHell != Lifetime(A.FINISHED_HELL))
                    Show($"Back from the challenge area: FINISHED_HELL {finishedHell} -> {Lifetime(A.FINISHED_HELL)}");
                finishedHell = Lifetime(A.FINISHED_HELL);
                // An active evil portal takes priority over the room's usual play. The room is
                // then cleared and left through the evil portal instead of through roomPlays.
                if (Managers.PORTALS.evilPortal.isActiveAndEnabled) ok &= TakeEvilPortal();
                else if (roomPlays.TryGetValue(Scene, out var play)) ok &= Check(play(), $"{Scene} was played to its exit");
                else return Check(false, "a play for the room " + Scene);
                // A room counts as the last one when currentRoom equals the room count. Only then
                // does the code wait for the victory flag and the transition overlay; if that wait
                // times out, the banner check is simply skipped.
                if (Managers.L.GetRooms().Count == run.currentRoom && Player.WaitFor(() => Managers.S.save.lastRunWasVictory && Managers.UI.transition.gameObject.activeSelf))
                {
                    Show($"Victory: the run unlocked {run.unlockedWeapon}; the ending cutscene loads at once, the recap stays hidden (alpha {Managers.UI.postRunRecap.canvasGroup.alpha})");
                    // The banner must be checked right away, because the next scene load removes
                    // it.
                    ok &= UnlockBanner(run.unlockedWeapon);
                }
            }
            // Each pass, cutscene or room, waits for a scene other than the one held in level.
            ok &= Check(Player.WaitForNextScene(level), "the next scene loaded");
        }
        // Only WON_WITH_ counters already above zero are listed, so the summary names just the
        // weapons that have won a run.
        var wonWith = Enum.GetValues<A>().Where(a => a.ToString().StartsWith("WON_WITH_") && Lifetime(a) > 0);
        Show("Lifetime: " + Lifetimes(new[] { A.WIN_RUNS, A.PLAYED_RUNS, A.FINISHED_WORLD_1, A.FINISHED_WORLD_2, A.REACHED_HELL, A.FINISHED_HELL }.Concat(wonWith).ToArray()));
        Show($"Last run was a victory: {Managers.S.save.lastRunWasVictory}; a weapon that the world ends unlocked: {Managers.S.currentRun.unlockedWeapon}");
        // Since && binds tighter than ||, the credits count only when PLAYED_RUNS is 1, while the
        // hub always counts. Either way, ok must also hold.
        return Check(ok && (Scene == CombatRoom.HubScene || Scene == CreditsScene && Lifetime(A.PLAYED_RUNS) == 1), "the won run ends in the hub (in the credits after a first run's win)");
    }

    // The win's FINISHED_WORLD_2 met the weapon's unlock condition: its banner on the HUD, newest first, its label shown
    // as it slides in; none for the counters that met nothing. The room leaves for the ending cutscene at once.
    static bool UnlockBanner(Power.WeaponType unlocked)
    {
        var holder = Managers.UI.hUD.lifetimeAchievementsHolder;
        // The newest banner sits at child 0. The value is null when the holder is empty.
        var banner = holder.childCount > 0 ? holder.GetChild(0).GetComponent<LifetimeAchievementVisuals>() : null;
        // This timestamp feeds the elapsed time in the later message.
        float met = Time.time;
        // The wait allows up to 30 steps for the label to be filled. It ends at once when there is
        // no banner, which the next check reports.
        Player.WaitFor(() => banner == null || banner.labelText.text != "", 30);
        if (!Check(banner != null, "a banner shows on the HUD")) return false;
        // The knife's unlock condition is read only to show its unmet target in the message.
        var knife = Managers.L.data.allWeapons.Find(w => w.weaponType == Power.WeaponType.ThrowingKnife).unlockCondition;
        Show($"HUD banner, {holder.childCount} in its holder: \"{banner.labelText.text}\", sliding in (alpha {banner.canvasGroup.alpha:0.00}), as FINISHED_WORLD_2 went to {Lifetime(A.FINISHED_WORLD_2)}; "
             + $"none for the win's WIN_RUNS {Lifetime(A.WIN_RUNS)}, PLAYED_RUNS {Lifetime(A.PLAYED_RUNS)} or the run's DEAL_DAMAGE {Lifetime(A.DEAL_DAMAGE)} (the Knife's {knife.targetProgress} unmet)");
        // The check requires exactly one banner, whose label matches the display name of the
        // weapon this run unlocked, looked up by weaponType.
        bool ok = Check(holder.childCount == 1 && banner.labelText.text == Managers.L.data.allWeapons.Find(w => w.weaponType == unlocked).displayName, "one banner, with the unlocked weapon's name");
        // A destroyed Unity object compares equal to null, so this wait, up to 180 steps, ends
        // when the banner is destroyed.
        Player.WaitFor(() => banner == null, 30 * 6);
        Show($"{Time.time - met:0.0} s later: no banner; it went with the boss room's HUD as {Scene} loaded, before its own fade-out at 5 s");
        // The single & makes the second check run and report even when the first one failed.
        return ok & Check(banner == null, "the banner is gone a few seconds later");
    }

    static bool SkipCutscene()
    {
        // When the run is over, PLAYED_RUNS of 1 means the credits come next; any other count
        // means the hub.
        Show($"Cutscene {Scene}" + (Managers.L.RunIsOver() ? $"; the run is won, PLAYED_RUNS {Lifetime(A.PLAYED_RUNS)}: next {(Lifetime(A.PLAYED_RUNS) == 1 ? "the credits (a first run's win)" : "the hub")}" : ""));
        // Submit is held only once the cutscene's input layer is on top, so the hold reaches the
        // cutscene.
        Player.WaitFor(() => Managers.INPUT.TopLayer() == Managers.INPUT.cutscene);
        Do("Hold Submit to skip it");
        // The hold lasts skipDuration divided by frameStep, plus ten steps. For example, 1 s at a
        // step of 1/30 s gives 30 + 10 = 40 steps.
        Player.Hold(Managers.INPUT.Submit, (int)(Managers.CUTSCENE.skipDuration / EngineHost.frameStep) + 10);
        return Check(Managers.CUTSCENE.skipped, "the cutscene was skipped: its end goes on with the run");
    }

    /// <summary>
    /// The single &amp; makes the hero still try the portal even when the clear failed.
    /// </summary>
    public static bool ClearAndLeave() => ClearAndTakeRewards() & TakePortal(Managers.PORTALS.singlePortal);

    // Fights the room to its clear and takes its rewards, after which its portals open.
    public static bool ClearAndTakeRewards()
    {
        Do("Fight the room to its clear");
        // The ?. guard makes this false when the room has no main quest.
        bool ok = Check(Player.FightUntilClear() && Managers.L.mainQuest?.completed == true, "the room's quest is done"); // through every wave: clear is the board's free move
        Show($"Room clear: hero {Managers.HERO.currentHealth}/{Managers.HERO.GetMaxHealth()} HP, {Managers.S.currentRun.coins} coins");
        var portal = Managers.PORTALS.singlePortal;
        // There are at most three rounds. Each waits up to 150 steps for the portal or a pickup
        // and then takes every pickup; the loop stops as soon as the portal is open.
        for (int i = 0; i < 3 && !portal.open; i++) // the rewards land one after another; the portals open once all are taken
            if (Player.WaitFor(() => portal.open || Player.Pickups().Any(), 30 * 5)) ok &= TakeAll();
        return ok & Check(portal.open, "the portals are open");
    }

    static bool TakePortal(Portal portal)
    {
        Do($"Step on the {portal.name} at {portal.tile.pos}");
        Player.WalkTo(portal.tile.pos);
        // The walk alone proves nothing, so success is judged by which portal the manager recorded
        // as entered.
        return Check(Managers.PORTALS.enteredPortal == portal, $"the hero entered the {portal.name}");
    }

    // The room's evil portal (its chance and condition in data, and the hub's challenge-portal upgrade) leads to the challenge area.
    static bool TakeEvilPortal()
    {
        var room = Managers.L.currentRoom;
        var run = Managers.S.currentRun;
        Show($"The evil portal opened: chance {room.evilPortalSpawnRate}%, condition {room.evilPortalCondition.progressCondition} >= {room.evilPortalCondition.targetProgress}, challenge portal unlocked {Managers.S.save.challengePortalUnlocked}");
        bool ok = ClearAndTakeRewards();
        // These counters are read after the clear and before the step, so the differences measure
        // only the portal.
        int reached = Lifetime(A.REACHED_HELL), roomBefore = run.currentRoom;
        ok &= TakePortal(Managers.PORTALS.evilPortal);
        ok &= Check(Player.WaitFor(() => run.currentlyInChallengeArea), "the run is in the challenge area");
        Show($"Challenge area: REACHED_HELL {reached} -> {Lifetime(A.REACHED_HELL)}, the room stays {run.currentRoom}");
        // Entering the challenge area must add exactly one to REACHED_HELL and leave the room
        // counter unchanged.
        return ok & Check(Lifetime(A.REACHED_HELL) == reached + 1 && run.currentRoom == roomBefore, "REACHED_HELL counted, the room counter kept");
    }

    // The smuggler's shop: a power and the mango for run coins, one item too dear, then Cancel.
    public static bool MerchantRoom()
    {
        var run = Managers.S.currentRun;
        var merchant = Managers.UI.universalMerchant;
        var mango = Managers.L.data.mangoPrefab;
        Show($"Stock rolled for {Managers.L.data.baseMerchantSlots} + {Managers.S.save.extraMerchantSlots} slots, kept in the run save: "
             + string.Join(", ", run.cachedMerchantItems.Select(i => $"{i.powerName} ({i.quality}, {i.priceRandom:+0;-0;0}%)")));
        Do("Step in front of the smuggler");
        Player.WalkTo(CombatRoom.MerchantStep);
        // The shop must be open with the merchant input layer on top before any click.
        bool ok = Check(Player.WaitFor(() => merchant.uiPanel.state == UIPanel.State.Open && Managers.INPUT.TopLayer() == Managers.INPUT.merchant), "the shop opened (Merchant layer)");
        EngineHost.Step(5);
        string Item(UniversalMerchantItem i) => $"{i.power.name} {i.price.GetAmount()} gold ({i.state})";
        Show("Shop: " + string.Join(" | ", merchant.items.Where(i => i.state != UniversalMerchantItem.State.Locked).Select(Item)));
        // This list is taken once, but its items change state as they are bought. That is why
        // later code checks state again.
        var forSale = merchant.items.Where(i => i.state == UniversalMerchantItem.State.ForSale).ToList();

        bool Buy(UniversalMerchantItem item)
        {
            // The coins and price are read before the click. The check then expects the coins to
            // drop by exactly that price and the item to become Owned.
            int coins = run.coins, price = item.price.GetAmount();
            Do($"Buy {Item(item)} with {coins} coins");
            Player.ClickButton(item.forSaleHolder.GetComponentInChildren<Button>());
            Show($"Coins {coins} -> {run.coins}, {item.power.name} {item.state}, owned in the run save: {run.cachedMerchantItems.Any(i => i.powerName == item.power.name && i.owned)}");
            return Check(run.coins == coins - price && item.state == UniversalMerchantItem.State.Owned, $"{item.power.name} bought for {price}");
        }

        // The mango is left out here. Among the other affordable powers, the highest price is
        // chosen.
        var power = forSale.Where(i => i.power != mango && i.power.CanAfford()).OrderBy(i => i.price.GetAmount()).LastOrDefault(); // the dearest the coins allow
        // The level check runs only after a successful buy. A failed buy also skips the "no power"
        // message, because power is not null.
        if (power != null && (ok &= Buy(power)))
        {
            Show($"{power.power.name} is active: level {power.power.GetCurrentLevel()}, the run's powers: {string.Join(", ", run.powers.Where(p => p.Value.level > 0).Select(p => p.Key))}");
            ok &= Check(power.power.GetCurrentLevel() == 1, $"{power.power.name} is active");
        }
        else if (power == null) Show($"No power for sale within the run's {run.coins} coins");
        var mangoItem = forSale.First(i => i.power == mango);
        // The mango is bought only if the coins left after the power still cover it.
        if (mangoItem.power.CanAfford())
        {
            int hp = Managers.HERO.currentHealth;
            ok &= Buy(mangoItem);
            Show($"The mango heals: HP {hp} -> {Managers.HERO.currentHealth}/{Managers.HERO.GetMaxHealth()}");
            // At full health a heal cannot raise HP, so that case passes too.
            ok &= Check(Managers.HERO.currentHealth > hp || hp == Managers.HERO.GetMaxHealth(), "the mango healed the hero");
        }
        // Because state is checked again, items bought above are excluded. The first remaining
        // item priced above the coins left is tried.
        var tooDear = forSale.FirstOrDefault(i => i.state == UniversalMerchantItem.State.ForSale && !i.power.CanAfford());
        if (tooDear != null)
        {
            int coins = run.coins;
            Do($"Try to buy {Item(tooDear)} with only {coins} coins");
            Player.ClickButton(tooDear.forSaleHolder.GetComponentInChildren<Button>());
            Show($"Nothing happens: coins {run.coins}, {tooDear.power.name} {tooDear.state}");
            ok &= Check(run.coins == coins && tooDear.state == UniversalMerchantItem.State.ForSale, "a buy that costs more than the coins left does nothing");
        }

        Do("Cancel: close the shop");
        Player.Press(Managers.INPUT.Cancel);
        // The hero should end at the merchant step plus the move that the current merchant data
        // applies on close.
        var off = CombatRoom.MerchantStep + Managers.UI.universalMerchant.currentData.heroMovementOnClose;
        ok &= Check(Player.WaitFor(() => merchant.uiPanel.state == UIPanel.State.Closed && Managers.HERO.tile.pos == off && Player.HeroAwaitsInput), "the shop closed and the hero stepped off");
        Show($"Hero at {Managers.HERO.tile.pos}, {run.coins} coins, {Managers.HERO.currentHealth}/{Managers.HERO.GetMaxHealth()} HP");
        return ok & TakePortal(Managers.PORTALS.singlePortal);
    }

    // At the hub portal after a won run, the Calamity menu: Cancel keeps the hero in the hub; one level up and Submit starts the run.
    public static bool CalamityChoice()
    {
        // Every later step needs the hub's portal and altar, so the chapter stops here otherwise.
        if (!Check(Scene == CombatRoom.HubScene, "the won run left the hero in the hub")) return false;
        bool ok = Player.WaitForHeroTurn();
        var portal = Managers.PORTALS.singlePortal;
        Show($"Won runs {Lifetime(A.WIN_RUNS)}, enableAscension {Managers.L.data.enableAscension}: the Calamity menu is needed: {Portal.NeedOpenCalamityMenu()}");
        var ui = Managers.UI;
        // Either the portal is already open or an altar reward is on the board. Only the second
        // case, with the portal still closed, needs the weapon picked first.
        if (Player.WaitFor(() => portal.open || Object.FindObjectOfType<PowerReward>() != null) && !portal.open)
        {
            Do("Step on the weapon altar's pickup (the hub portal opens once it is taken)");
            Player.WalkTo(CombatRoom.AltarTile);
            // The menu counts as open when the power-select layer is on top and its first card is
            // lifted.
            ok &= Check(Player.WaitFor(() => Managers.INPUT.TopLayer() == Managers.INPUT.powerSelect && ui.powerCards[0].lifted), "the weapons menu opened");
            Do($"Pick {ui.powerCards[0].power.name}");
            Player.ClickButton(ui.powerCards[0].button);
            ok &= Player.WaitForHeroTurn();
        }
        ok &= Check(Player.WaitFor(() => portal.open && portal.unlocked), "the hub portal is open");
        // This local function is used twice: first to test Cancel, then to start the run.
        bool StepOnPortal()
        {
            Do($"Step on the hub portal at {portal.tile.pos}");
            Player.WalkTo(portal.tile.pos);
            return Check(Player.WaitFor(() => ui.ascensionMenu.activeInHierarchy && Managers.INPUT.TopLayer() == Managers.INPUT.uiPrompt), "the Calamity menu opened (UIPrompt layer)");
        }
        if (!StepOnPortal()) return false;
        Show($"{ui.ascensionTitle.text}: slider {ui.ascensionSlider.value} of {ui.ascensionSlider.maxValue} (after a won run the next level is preselected): {ui.ascensionNumber.text}, {ui.ascensionDescription.text}");
        Do("Cancel");
        Player.Press(Managers.INPUT.Cancel);
        ok &= Check(Player.WaitFor(() => !ui.ascensionMenu.activeInHierarchy && Player.HeroAwaitsInput) && Scene == CombatRoom.HubScene, "the menu closed and the hero stays in the hub");
        Show($"Hero at {Managers.HERO.tile.pos} (closing the menu steps the hero one tile left, where the board has one)");
        // If no tile to the left let the hero step off, the hero is moved right, so that walking
        // back onto the portal is a new step.
        if (Managers.HERO.tile == portal.tile)
        {
            Do("Step off the portal");
            Player.WalkTo(portal.tile.pos + Vector2Int.right);
        }

        if (!StepOnPortal()) return false;
        var level = Object.FindObjectOfType<LevelManager>();
        var run = Managers.S.currentRun;
        // Lowering and then raising by one returns the slider to its preselected value and shows
        // both neighbouring levels.
        foreach (var step in new[] { -1, +1 })
        {
            Do($"{(step < 0 ? "Lower" : "Raise")} the slider one step: {ui.ascensionSlider.value} -> {ui.ascensionSlider.value + step}");
            Player.SetSlider(ui.ascensionSlider, ui.ascensionSlider.value + step);
            Show($"{ui.ascensionNumber.text}: {ui.ascensionDescription.text}; run ascension {run.ascensionLevel}, previous calamity {Managers.S.save.previousCalamity}");
        }
        // The level is recorded after the slider moves. The new run must carry this same level.
        int calamity = run.ascensionLevel;
        Do("Submit: validate");
        Player.Press(Managers.INPUT.Submit);
        ok &= Check(Player.WaitForNextScene(level) && Player.WaitForHeroTurn(), "the new run's first room loaded");
        // The run is read again after the scene change, so the checks below see the run that is
        // current now.
        run = Managers.S.currentRun;
        Show($"Room {run.currentRoom}: {Scene}, calamity {run.ascensionLevel} (HUD: {Managers.UI.hUD.calamityProgression.text}), enemy health +{Managers.U.data.AscensionEnemyHealthBonus()}%");
        // Up to three rooms without enemies are left through their plays. The loop stops at
        // enemies, a failed step, or a room with no play.
        for (int i = 0; i < 3 && ok && !Managers.U.enemies.Any() && roomPlays.TryGetValue(Scene, out var leave); i++) // a room with no enemy yet: on to the next
        {
            level = Object.FindObjectOfType<LevelManager>();
            ok &= leave() && Player.WaitForNextScene(level) && Player.WaitForHeroTurn();
            Show($"Room {run.currentRoom}: {Scene}");
        }
        foreach (var e in Managers.U.enemies)
            Show($"{e.name}: {e.GetMaxHealth()} HP (base {e.data.baseStats.maxHealth.value})");
        // Besides the level match, the level must be above zero and at least one enemy must exceed
        // its base max health.
        return ok & Check(run.ascensionLevel == calamity && calamity > 0 && Managers.U.enemies.Any(e => e.GetMaxHealth() > e.data.baseStats.maxHealth.value), "the run is at the chosen calamity and its enemies have more health");
    }
}
