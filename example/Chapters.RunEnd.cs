// The run's end (RunEnd): the rest of a full run, room by room as data chose them (the merchant, the
// evil portal's challenge room, the world-end cutscene, World2, victory), back to the hub; then the
// Calamity choice that a won run opens at the hub portal.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using A = Achievements.Type;

public static partial class Chapters
{
    static partial void AddRunEnd(List<(string, Func<bool>)> c)
    {
        c.Add(("The run's end: merchant, evil portal, world end, World2, victory", RunToItsEnd));
        c.Add(("The Calamity choice after a won run", CalamityChoice));
    }

    static string Scene => SceneManager.GetActiveScene().name;
    static int Lifetime(A a) => AchievementUtils.Get(Managers.S.save.lifetimeAchievements, a);
    static string Lifetimes(params A[] a) => string.Join(", ", a.Select(x => $"{x} {Lifetime(x)}"));

    // Plays each room that loads, by its play (or the evil portal when it opens), and skips the world-end cutscenes, to the hub.
    public static bool RunToItsEnd()
    {
        bool ok = true;
        for (int scenes = 0; ok && Scene != "Hub" && scenes < 12; scenes++)
        {
            var level = Object.FindObjectOfType<LevelManager>();
            var run = Managers.S.currentRun;
            if (level.isCutscene) ok &= SkipCutscene();
            else
            {
                ok &= Player.WaitForHeroTurn();
                var room = Managers.L.currentRoom;
                Show($"Room {run.currentRoom} of {Managers.L.GetRooms().Count}: {Scene} ({Managers.L.GetCurrentRoomType()}, {room.world}){(run.currentlyInChallengeArea ? ", in the challenge area" : "")}");
                if (Managers.PORTALS.evilPortal.isActiveAndEnabled) ok &= TakeEvilPortal();
                else if (roomPlays.TryGetValue(Scene, out var play)) ok &= play();
                else return Check(false, "a play for the room " + Scene);
            }
            ok &= Check(Player.WaitForNextScene(level), "the next scene loaded");
        }
        Show("Lifetime: " + Lifetimes(A.WIN_RUNS, A.PLAYED_RUNS, A.FINISHED_WORLD_1, A.FINISHED_WORLD_2, A.REACHED_HELL, A.FINISHED_HELL));
        Show($"Last run was a victory: {Managers.S.save.lastRunWasVictory}");
        return Check(ok && Scene == "Hub", "the won run ends in the hub");
    }

    static bool SkipCutscene()
    {
        Show($"Cutscene {Scene}");
        Do("Hold Submit to skip it");
        Player.Hold(Managers.INPUT.Submit, 62); // the bar fills in 2 s
        return Check(Managers.CUTSCENE.skipped, "the cutscene was skipped: its end goes on with the run");
    }

    public static bool ClearAndLeave()
    {
        Do("Fight the room to its clear");
        bool ok = Check(Player.FightUntilClear() && Player.RoomClear, "the room's quest is done");
        Show($"Room clear: hero {Managers.HERO.currentHealth}/{Managers.HERO.GetMaxHealth()} HP, {Managers.S.currentRun.coins} coins");
        return ok & TakeAll() & TakePortal(Managers.PORTALS.singlePortal); // the portal opens once the room's rewards are taken
    }

    static bool TakePortal(Portal portal)
    {
        Do($"Step on the {portal.name} at {portal.tile.pos}");
        Player.WalkTo(portal.tile.pos);
        return Check(Managers.PORTALS.enteredPortal == portal, $"the hero entered the {portal.name}");
    }

    // The room's evil portal (its chance and condition in data, and the hub's challenge-portal upgrade) leads to the challenge area.
    static bool TakeEvilPortal()
    {
        var room = Managers.L.currentRoom;
        var run = Managers.S.currentRun;
        Show($"The evil portal opened: chance {room.evilPortalSpawnRate}%, condition {room.evilPortalCondition.progressCondition} >= {room.evilPortalCondition.targetProgress}, challenge portal unlocked {Managers.S.save.challengePortalUnlocked}");
        Do("Fight the room to its clear");
        bool ok = Check(Player.FightUntilClear() && Player.RoomClear, "the room's quest is done");
        int reached = Lifetime(A.REACHED_HELL), roomBefore = run.currentRoom;
        ok &= TakePortal(Managers.PORTALS.evilPortal);
        ok &= Check(Player.WaitFor(() => run.currentlyInChallengeArea), "the run is in the challenge area");
        Show($"Challenge area: REACHED_HELL {reached} -> {Lifetime(A.REACHED_HELL)}, the room stays {run.currentRoom}");
        return ok & Check(Lifetime(A.REACHED_HELL) == reached + 1 && run.currentRoom == roomBefore, "REACHED_HELL counted, the room counter kept");
    }

    // J23: the smuggler's shop: a power and the mango for run coins, one item too dear, then Cancel.
    public static bool MerchantRoom()
    {
        var run = Managers.S.currentRun;
        var merchant = Managers.UI.universalMerchant;
        var mango = Managers.L.data.mangoPrefab;
        Show($"Stock rolled for {Managers.L.data.baseMerchantSlots} + {Managers.S.save.extraMerchantSlots} slots, kept in the run save: "
             + string.Join(", ", run.cachedMerchantItems.Select(i => $"{i.powerName} ({i.quality}, {i.priceRandom:+0;-0;0}%)")));
        Do("Step in front of the smuggler");
        Player.WalkTo(CombatRoom.MerchantStep);
        bool ok = Check(Player.WaitFor(() => merchant.uiPanel.state == UIPanel.State.Open && Managers.INPUT.TopLayer() == Managers.INPUT.merchant), "the shop opened (Merchant layer)");
        EngineHost.Step(5);
        string Item(UniversalMerchantItem i) => $"{i.power.name} {i.price.GetAmount()} gold ({i.state})";
        Show("Shop: " + string.Join(" | ", merchant.items.Where(i => i.state != UniversalMerchantItem.State.Locked).Select(Item)));
        var forSale = merchant.items.Where(i => i.state == UniversalMerchantItem.State.ForSale).ToList();

        bool Buy(UniversalMerchantItem item)
        {
            int coins = run.coins, price = item.price.GetAmount();
            Do($"Buy {Item(item)} with {coins} coins");
            Player.ClickButton(item.forSaleHolder.GetComponentInChildren<Button>());
            Show($"Coins {coins} -> {run.coins}, {item.power.name} {item.state}, owned in the run save: {run.cachedMerchantItems.Any(i => i.powerName == item.power.name && i.owned)}");
            return Check(run.coins == coins - price && item.state == UniversalMerchantItem.State.Owned, $"{item.power.name} bought for {price}");
        }

        var power = forSale.Where(i => i.power != mango && i.power.CanAfford()).OrderBy(i => i.price.GetAmount()).FirstOrDefault();
        if (power != null && (ok &= Buy(power)))
        {
            Show($"{power.power.name} is active: level {power.power.GetCurrentLevel()}, run stats {string.Join(", ", run.advancedStats.Select(s => $"{s.Key} {s.Value}"))}");
            ok &= Check(power.power.GetCurrentLevel() == 1, $"{power.power.name} is active");
        }
        var mangoItem = forSale.First(i => i.power == mango);
        if (mangoItem.power.CanAfford())
        {
            int hp = Managers.HERO.currentHealth;
            ok &= Buy(mangoItem);
            Show($"The mango heals: HP {hp} -> {Managers.HERO.currentHealth}/{Managers.HERO.GetMaxHealth()}");
            ok &= Check(Managers.HERO.currentHealth > hp || hp == Managers.HERO.GetMaxHealth(), "the mango healed the hero");
        }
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
        var off = CombatRoom.MerchantStep + Managers.UI.universalMerchant.currentData.heroMovementOnClose;
        ok &= Check(Player.WaitFor(() => merchant.uiPanel.state == UIPanel.State.Closed && Managers.HERO.tile.pos == off && Player.HeroAwaitsInput), "the shop closed and the hero stepped off");
        Show($"Hero at {Managers.HERO.tile.pos}, {run.coins} coins, {Managers.HERO.currentHealth}/{Managers.HERO.GetMaxHealth()} HP");
        return ok & TakePortal(Managers.PORTALS.singlePortal);
    }

    // J06: at the hub portal after a won run, the Calamity menu: Cancel keeps the hero in the hub; one level up and Submit starts the run.
    public static bool CalamityChoice()
    {
        bool ok = Player.WaitForHeroTurn();
        var portal = Managers.PORTALS.singlePortal;
        Show($"Won runs {Lifetime(A.WIN_RUNS)}, enableAscension {Managers.L.data.enableAscension}: the Calamity menu is needed: {Portal.NeedOpenCalamityMenu()}");
        var ui = Managers.UI;
        bool StepOnPortal()
        {
            Do($"Step on the hub portal at {portal.tile.pos}");
            Player.WalkTo(portal.tile.pos);
            return Check(Player.WaitFor(() => ui.ascensionMenu.activeInHierarchy && Managers.INPUT.TopLayer() == Managers.INPUT.uiPrompt), "the Calamity menu opened (UIPrompt layer)");
        }
        ok &= StepOnPortal();
        Show($"{ui.ascensionTitle.text}: slider {ui.ascensionSlider.value} of {ui.ascensionSlider.maxValue}: {ui.ascensionNumber.text}, {ui.ascensionDescription.text}");
        Do("Cancel");
        Player.Press(Managers.INPUT.Cancel);
        ok &= Check(Player.WaitFor(() => !ui.ascensionMenu.activeInHierarchy && Player.HeroAwaitsInput) && Scene == "Hub", "the menu closed and the hero stays in the hub");
        Show($"Hero at {Managers.HERO.tile.pos}");

        ok &= StepOnPortal();
        var level = Object.FindObjectOfType<LevelManager>();
        Do($"Raise the slider one step: {ui.ascensionSlider.value} -> {ui.ascensionSlider.value + 1}");
        Player.SetSlider(ui.ascensionSlider, ui.ascensionSlider.value + 1);
        var run = Managers.S.currentRun;
        Show($"{ui.ascensionNumber.text}: {ui.ascensionDescription.text}; run ascension {run.ascensionLevel}, previous calamity {Managers.S.save.previousCalamity}");
        int calamity = run.ascensionLevel;
        Do("Submit: validate");
        Player.Press(Managers.INPUT.Submit);
        ok &= Check(Player.WaitForNextScene(level) && Player.WaitForHeroTurn(), "the new run's first room loaded");
        run = Managers.S.currentRun;
        Show($"Room {run.currentRoom}: {Scene}, calamity {run.ascensionLevel}, enemy health +{Managers.U.data.AscensionEnemyHealthBonus()}%");
        foreach (var e in Managers.U.enemies)
            Show($"{e.name}: {e.GetMaxHealth()} HP (base {e.data.baseStats.maxHealth.value})");
        return ok & Check(run.ascensionLevel == calamity && calamity > 0 && Managers.U.enemies.Any(e => e.GetMaxHealth() > e.data.baseStats.maxHealth.value), "the run is at the chosen calamity and its enemies have more health");
    }
}
