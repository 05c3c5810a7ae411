// The hub's chapters (NPCs, shops, the weapon altar, a new run, the pause menu): they start in the Hub as the first (tutorial) run's death
// leaves it, and end back in the Hub with a weapon picked and two played runs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Chapters
{
    /// <summary>
    /// Registers the hub chapters in play order, each pairing a title with a check that returns
    /// true on success. HubWeapon is added twice. The first call records the altar's offer in the
    /// static firstOffer. The second call comes after GiveUp has brought the hero back to the hub,
    /// and it compares the new offer with that record. HubNewRun needs the altar's reward taken
    /// first, and QuitAndContinue and GiveUp need a run in progress, so the order matters.
    /// </summary>
    static partial void AddHub(List<(string, Func<bool>)> c)
    {
        c.Add(("The hub: talk to the NPCs, pet the turtle", HubTalk));
        c.Add(("The hub's shops: three upgrades, a weapon upgrade, a skin", HubShops));
        c.Add(("The weapon altar: pick the starting weapon", HubWeapon));
        c.Add(("A new run from the hub portal", HubNewRun));
        c.Add(("Pause and view the build", PauseAndViewBuild));
        c.Add(("Quit to title and continue the run", QuitAndContinue));
        c.Add(("Give up the run", GiveUp));
        c.Add(("Back in the hub: the weapon for the next run", HubWeapon));
    }

    /// <summary>
    /// Shorthand for the hub's handles (portal, runemaster, blacksmith, tailor). It is read through
    /// CombatRoom.hub on each access, so it follows whichever hub is loaded at the time.
    /// </summary>
    static CombatRoom.HubHandles Hub => CombatRoom.hub;
    /// <summary>
    /// Expression-bodied, so each read goes through Managers.S again; after a restart or a reload
    /// the chapters see the current save rather than an old one.
    /// </summary>
    static Save SaveData => Managers.S.save;

    // The hub's currencies as its HUD shows them, once their counters have run.
    static string Currencies()
    {
        // The 40 steps come before any read, so the HUD text shown beside the save's numbers has
        // had time to settle instead of being caught mid-count.
        EngineHost.Step(40);
        var hud = Managers.UI.hUD;
        return $"moon shards {SaveData.moonShards} (HUD {hud.moonShards.text}), boss souls {SaveData.bossSouls} (HUD {hud.bossSouls.text})";
    }

    // Walks to the NPC's tile, reads its dialogue if one plays, and says what opened.
    static List<string> TalkTo(string who, Vector2Int tile)
    {
        Do($"Walk to the {who} and talk");
        Player.WalkTo(tile);
        var lines = Player.ReadDialogue();
        // Select is deferred, so the localized strings are read only when the message below joins
        // them, and that happens only in the branch where some line was read. With no dialogue
        // data held, keys is null.
        var keys = Managers.UI.dialogueHolder.currentDialogueData?.dialogueLines.Select(l => l.text.GetLocalizedString());
        Show(lines.Count == 0 ? $"{who}: no dialogue" : $"{who} says: {string.Join(" / ", lines)} (keys {string.Join(", ", keys)})");
        return lines;
    }

    /// <summary>
    /// All three NPC shops below (runemaster, blacksmith, tailor) are opened, read and closed
    /// through this one merchant panel.
    /// </summary>
    static UniversalMerchant Shop => Managers.UI.universalMerchant;

    /// <summary>
    /// The shop counts as open only when its panel state is Open and the merchant layer is on top
    /// of input. A panel in any other state, or one under another layer, does not pass.
    /// </summary>
    static bool WaitShopOpen() => Player.WaitFor(() => Shop.uiPanel.state == UIPanel.State.Open && Managers.INPUT.TopLayer() == Managers.INPUT.merchant, 30 * 5);

    static void ShowShop()
    {
        // Each item shows its power name and state, and the price text is added only while the
        // item is ForSale. So a listing reads like "name [ForSale price]" for wares and "name
        // [Owned]" for bought ones.
        Show($"Shop \"{Shop.title.text}\": " + string.Join(", ", Shop.items.Select(i => $"{i.power.name} [{i.state}{(i.state == UniversalMerchantItem.State.ForSale ? " " + i.priceText.text : "")}]")));
    }

    static bool CloseShop()
    {
        Do("Cancel: close the shop");
        Player.Press(Managers.INPUT.Cancel);
        // Both the Closed panel and the hero's turn are awaited. Every chapter's next step walks
        // or talks, and that needs combat input back.
        return Check(Player.WaitFor(() => Shop.uiPanel.state == UIPanel.State.Closed) && Player.WaitForHeroTurn(), "the shop closed and the hero steps back to play");
    }

    // ---------------------------------------------------------------- the NPCs and the turtle
    static string StatusBoxes() => string.Join(", ", new[] { Hub.runemaster, Hub.blacksmith, Hub.tailor }
        .Select(n => $"{n.id} {(n.npcStatusBox.icon.gameObject.activeSelf ? "!" : "-")}"));

    /// <summary>
    /// The checks run in a row, and ok gathers them with &amp;= instead of returning early. A
    /// failed step is reported, but the later steps still run on the same hub state.
    /// </summary>
    public static bool HubTalk()
    {
        Player.WaitForHeroTurn();
        Show($"The hub, after the first run: PLAYED_RUNS {Lifetime(Achievements.Type.PLAYED_RUNS)}, {Currencies()}");

        // The warden's check is only that no line was read. Its result starts ok, and the check
        // after it adds that no dialogue or shop is open either.
        bool ok = TalkTo("warden", CombatRoom.WardenTalkTile).Count == 0;
        ok &= Check(!Managers.UI.dialogueHolder.inDialogue && Shop.uiPanel.state == UIPanel.State.Closed,
            $"the hub warden stays silent while PLAYED_RUNS ({Lifetime(Achievements.Type.PLAYED_RUNS)}) is 1 or less");

        Show($"Status boxes: {StatusBoxes()}");
        var lines = TalkTo("runemaster", CombatRoom.RunemasterTalkTile);
        // The number of lines read must equal the first-encounter dialogue's line count in
        // GameData, so a skipped or repeated line fails.
        ok &= Check(lines.Count == GameData.runemasterTalk.firstEncounterDialogue.dialogueLines.Count, "the runemaster's first-encounter dialogue played line by line");
        ok &= Check(SaveData.playedDialogues.Contains(GameData.runemasterTalk.firstEncounterDialogue.name), "the dialogue is kept as played");
        ok &= Check(WaitShopOpen(), "the dialogue's end opens the runemaster's shop");
        ShowShop();
        ok &= CloseShop();

        lines = TalkTo("blacksmith", CombatRoom.BlacksmithTalkTile);
        // The blacksmith must say exactly two lines, and its shop must then open.
        ok &= Check(lines.Count == 2 && WaitShopOpen(), "the blacksmith talks, then opens the weapon upgrades");
        ok &= CloseShop();

        Do("Step off and talk to the runemaster again");
        // After the shop closes, the hero still stands on the runemaster's talk tile. So it first
        // steps one tile along y, and the next WalkTo then moves back onto the talk tile.
        Player.WalkTo(CombatRoom.RunemasterTalkTile + new Vector2Int(0, 1));
        lines = TalkTo("runemaster", CombatRoom.RunemasterTalkTile);
        // The first-encounter dialogue was kept in playedDialogues above. This time the check
        // expects zero lines and the shop open.
        ok &= Check(lines.Count == 0 && WaitShopOpen(), "talking again plays no dialogue: the shop opens at once");
        ok &= CloseShop();

        Show($"Status boxes now: {StatusBoxes()} (hidden once met)");
        // The pet count is taken before the walk, so the wait can look for exactly one more; for
        // example, 0 before means the wait ends when TURTLE_PET reads 1.
        int pets = Lifetime(Achievements.Type.TURTLE_PET);
        Do("Walk to the turtle and pet it");
        Player.WalkTo(CombatRoom.TurtleTile);
        ok &= Check(Player.WaitFor(() => Lifetime(Achievements.Type.TURTLE_PET) == pets + 1) && Player.WaitForHeroTurn(), "the celebration ends and the hero plays again");
        Show($"TURTLE_PET {pets} -> {Lifetime(Achievements.Type.TURTLE_PET)}, hero on {Managers.HERO.tile.pos}");
        return ok;
    }

    // ---------------------------------------------------------------- the hub's shops
    static UniversalMerchantItem Item(string power) => Shop.items.First(i => i.power.name == power);

    /// <summary>
    /// Spends the first run's currencies. It buys three runemaster upgrades, tries one the shards
    /// cannot pay for, buys the revolver upgrade from the blacksmith, picks up the skin on the
    /// board, and equips it at the tailor. Each shop is closed before the next NPC is talked to.
    /// </summary>
    public static bool HubShops()
    {
        TalkTo("runemaster", CombatRoom.RunemasterTalkTile);
        bool ok = Check(WaitShopOpen(), "the runemaster's shop opened");
        ShowShop();

        // The weapon altar, the challenge portal (a run's evil portal opens with it), then the starting coins.
        foreach (var (name, stat, field, value) in new (string, Func<int>, string, int)[] { ("Upgrade_WeaponAltar", () => SaveData.unlockWeapons, "unlockWeapons", 1),
                     ("ChallengePortal", () => SaveData.challengePortalUnlocked, "challengePortalUnlocked", 1), ("Upgrade_StartingCoins", () => SaveData.coinsAtRunStart, "coinsAtRunStart", 100) })
        {
            // The named power must be among the open shop's items, because First throws when none
            // matches.
            var item = Item(name);
            Show($"Before: {Currencies()}, save.{field} {stat()}, purchased upgrades {SaveData.purchasedUpgrades}");
            Do($"Buy {name} for {item.priceText.text}");
            // While an item is for sale, its buy button lives under forSaleHolder. Once owned, the
            // tailor's equip button is under ownedHolder, which is used below.
            Player.ClickButton(item.forSaleHolder.GetComponentInChildren<UnityEngine.UI.Button>());
            Show($"After:  {Currencies()}, save.{field} {stat()}, purchased upgrades {SaveData.purchasedUpgrades}");
            // The tuple's value is what the stat must read after the purchase. It is 1 for the two
            // unlock flags and 100 for starting coins. The item must also be Owned.
            ok &= Check(stat() == value && item.state == UniversalMerchantItem.State.Owned, $"the upgrade's effect set save.{field} and the item is owned");
        }
        EngineHost.Step(10);
        ShowShop();
        ok &= Check(Managers.S.HasSave(), "the save is written");

        // Takes the dearest item still for sale by shopPrice.amount, since Last after an ascending
        // OrderBy is the highest. This throws if nothing is left for sale.
        var dear = Shop.items.Where(i => i.state == UniversalMerchantItem.State.ForSale).OrderBy(i => i.power.shopPrice.amount).Last();
        int shards = SaveData.moonShards;
        Do($"Try to buy {dear.power.name} for {dear.priceText.text} with {shards} moon shards left");
        Player.ClickButton(dear.forSaleHolder.GetComponentInChildren<UnityEngine.UI.Button>());
        // A refused purchase must leave all three things unchanged: the shard count, the ForSale
        // state, and a power level of 0.
        ok &= Check(SaveData.moonShards == shards && dear.state == UniversalMerchantItem.State.ForSale && dear.power.GetCurrentLevel() == 0,
            "too dear: CanAfford refuses it, nothing is paid or bought");
        ok &= CloseShop();

        TalkTo("blacksmith", CombatRoom.BlacksmithTalkTile);
        ok &= Check(WaitShopOpen(), "the blacksmith's shop opened");
        ShowShop();
        var upgrade = Item("WeaponUpgrade_Revolver");
        // GetValueOrDefault reads 0 while the revolver has no stored level, so the check below
        // expects 1 after this first purchase.
        Show($"Before: boss souls {SaveData.bossSouls}, revolver level {SaveData.weaponLevel.GetValueOrDefault(Power.WeaponType.Revolver)}");
        Do($"Buy {upgrade.power.name} for {upgrade.priceText.text}");
        Player.ClickButton(upgrade.forSaleHolder.GetComponentInChildren<UnityEngine.UI.Button>());
        Show($"After:  boss souls {SaveData.bossSouls}, revolver level {SaveData.weaponLevel.GetValueOrDefault(Power.WeaponType.Revolver)}");
        ok &= Check(SaveData.weaponLevel.GetValueOrDefault(Power.WeaponType.Revolver) == 1, "the weapon upgrade raised the revolver's level");
        ok &= CloseShop();

        Do("Walk over the skin lying on the hub's board");
        // Walking onto SkinTile is what picks the skin up. The popup that follows is awaited
        // before anything else is clicked.
        Player.WalkTo(CombatRoom.SkinTile);
        var popup = Managers.UI.unlockPopup;
        ok &= Check(Player.WaitFor(() => popup.uiPanel.state == UIPanel.State.Open), "a found skin shows its popup");
        Show($"Popup: {popup.title.text}: {popup.powerName.text}; save.skinsFound {string.Join(", ", SaveData.skinsFound)}");
        Do("OK");
        // OK is clicked through the popup's firstSelected object, which must carry a Button.
        Player.ClickButton(popup.uiPanel.firstSelected.GetComponent<UnityEngine.UI.Button>());
        Player.WaitFor(() => popup.uiPanel.state == UIPanel.State.Closed);

        TalkTo("tailor", CombatRoom.TailorTalkTile);
        ok &= Check(WaitShopOpen(), "the tailor's shop opened");
        ShowShop();
        // The skin found on the board is taken to be the first Owned item in the tailor's list. It
        // is the one equipped, and the one compared with save.currentSkin.
        var skin = Shop.items.First(i => i.state == UniversalMerchantItem.State.Owned);
        Do($"Equip {skin.power.name} (save.currentSkin {SaveData.currentSkin})");
        Player.ClickButton(skin.ownedHolder.GetComponentInChildren<UnityEngine.UI.Button>());
        Show($"save.currentSkin {SaveData.currentSkin}, the hero's skin {Managers.HERO.player.currentSkin.name}");
        ok &= Check(SaveData.currentSkin == skin.power.name && skin.state == UniversalMerchantItem.State.Equipped, "the skin is equipped and kept in the save");
        ok &= CloseShop();
        return ok;
    }

    // ---------------------------------------------------------------- the starting weapon
    static List<string> firstOffer;

    /// <summary>
    /// The comparison is skipped on the first call, when firstOffer is still null. On later calls
    /// the names must match the earlier offer in the same order. Whatever the comparison gives, the
    /// first card is picked; the single &amp; keeps PickWeapon running after a failed check.
    /// </summary>
    public static bool HubWeapon()
    {
        bool ok = OpenAltar();
        if (!ok) return false;
        var offered = Managers.L.offeredPowers;
        if (firstOffer != null) ok &= Check(firstOffer.SequenceEqual(offered.Select(w => w.name)), "the run was given up in room 1: the kept weapon choice is offered again");
        firstOffer = offered.Select(w => w.name).ToList();
        return ok & PickWeapon(Managers.UI.powerCards[0]);
    }

    // Steps on the weapon altar's pickup and shows the weapons offered.
    static bool OpenAltar()
    {
        // Polls for a PowerReward object in the scene. Its presence is the sign that the altar is
        // unlocked and has placed its pickup.
        bool ok = Check(Player.WaitFor(() => UnityEngine.Object.FindObjectOfType<PowerReward>() != null), "the weapon altar placed its pickup (save.unlockWeapons > 0)");
        Do("Step on the weapon pickup");
        Player.WalkTo(CombatRoom.AltarTile);
        // Inactive cards are ignored, so a menu offering fewer weapons than there are cards still
        // counts as open once each shown card is interactible.
        ok &= Check(Player.WaitFor(() => Managers.INPUT.TopLayer() == Managers.INPUT.powerSelect
            && Managers.UI.powerCards.All(c => c.interactible || !c.gameObject.activeInHierarchy)), "the weapons menu opened");
        if (ok) Show($"Weapons offered: {string.Join(", ", Managers.L.offeredPowers.Select(w => $"{w.name} ({w.weaponType})"))}");
        return ok;
    }

    static bool PickWeapon(PowerCard card)
    {
        Do($"Point at {card.power.name} and click it");
        Player.PointAtUI(card);
        Player.ClickButton(card.button);
        var weapon = Managers.HERO.player.currentWeapon;
        // The card's power must be the hero's current weapon, and the run's power entry under that
        // weapon's name must be at level 1. The indexer needs that entry to exist.
        bool ok = Check(weapon == card.power && Managers.S.currentRun.powers[weapon.name].level == 1, "the picked weapon is the run's weapon");
        Show($"Run weapon {weapon?.name}, ammo {Managers.S.currentRun.currAmmoMax} (uses ammo: {Managers.S.currentRun.currWeaponUsesAmmo}), weapon choice kept: {string.Join(", ", SaveData.cachedWeaponSelection.Keys)}");
        // The & makes the menu-closed wait run even when the weapon check failed.
        return ok & Check(Player.WaitForHeroTurn(), "the menu closed and the hero plays again");
    }

    // The hub after a run that unlocked a weapon: its popup, closed with OK; the altar offers that weapon.
    public static bool HubUnlockedWeapon()
    {
        // Runs when the hub opens with a weapon-unlock popup. It first proves that the popup holds
        // input, then closes it with OK, then picks the unlocked weapon at the altar.
        var popup = Managers.UI.unlockPopup;
        bool ok = Check(Player.WaitFor(() => popup.uiPanel.state == UIPanel.State.Open), "the hub opens with the unlock popup");
        Show($"Popup: {popup.title.text}: {popup.powerName.text} ({popup.prompt.text}); save.lastRunUnlockedWeapon {SaveData.lastRunUnlockedWeapon}, top layer {Managers.INPUT.TopLayer()?.GetType().Name}");
        // The clicked tile is one to the right of the hero: from (3, 4) it clicks (4, 4). After 30
        // steps the hero must still be on (3, 4), which is what tile - right gives back.
        var tile = Managers.HERO.tile.pos + Vector2Int.right;
        Do($"Click the tile {tile} behind the popup");
        Player.PointAt(tile);
        Player.Click();
        EngineHost.Step(30);
        Show($"the hero stays on {Managers.HERO.tile.pos}, the popup {popup.uiPanel.state}");
        ok &= Check(Managers.HERO.tile.pos == tile - Vector2Int.right && popup.uiPanel.state == UIPanel.State.Open, "the popup holds the input: the hero stays");
        Do("OK");
        Player.ClickButton(popup.uiPanel.firstSelected.GetComponent<UnityEngine.UI.Button>());
        ok &= Check(Player.WaitFor(() => popup.uiPanel.state == UIPanel.State.Closed) && Player.WaitForHeroTurn(), "OK closes the popup and the hero plays");
        if (!(ok &= OpenAltar())) return false;
        // Looks among active cards only, for the weapon type kept in save.lastRunUnlockedWeapon.
        // It is null when the altar does not offer it.
        var card = Managers.UI.powerCards.FirstOrDefault(c => c.gameObject.activeInHierarchy && c.power.weaponType == SaveData.lastRunUnlockedWeapon);
        // Since & binds tighter than &&, this reads Check && (ok & PickWeapon). PickWeapon runs
        // only when a card was found, so it is never handed null.
        return Check(card != null, "the altar offers the unlocked weapon") && ok & PickWeapon(card);
    }

    // ---------------------------------------------------------------- a new run from the hub
    public static bool HubNewRun()
    {
        Show($"This hub's run start: STARTED_RUNS {Lifetime(Achievements.Type.STARTED_RUNS)}, PLAYED_RUNS {Lifetime(Achievements.Type.PLAYED_RUNS)}, hub upgrades recomputed (save.unlockWeapons {SaveData.unlockWeapons})");
        Show($"WIN_RUNS {Lifetime(Achievements.Type.WIN_RUNS)}: the calamity menu is {(Portal.NeedOpenCalamityMenu() ? "offered" : "not offered, the portal enters")}");
        // The hub portal must already be open, which the message ties to the altar's reward being
        // taken in HubWeapon.
        bool ok = Check(Hub.portal.open, "the hub portal opened once the altar's reward was taken");
        Do($"Step on the hub portal at {Hub.portal.tile.pos}");
        Player.WalkTo(Hub.portal.tile.pos);
        Show($"Entered {Managers.PORTALS.enteredPortal?.name}: the hero teleports (input on standby: {Managers.INPUT.activeLayers.Contains(InputManager.Layer.Standby)})");
        // Any scene other than the hub counts as arrival.
        ok &= Check(Player.WaitFor(() => Scene != CombatRoom.HubScene, 30 * 10), "the portal took the hero to the new run's first room");
        EngineHost.Step(2);
        // Both the end of the pause and the hero's turn are awaited before the run is read, so the
        // room's values below are the ones in play.
        ok &= Check(Player.WaitFor(() => !Managers.L.paused) && Player.WaitForHeroTurn(), "the room's intro is over and the hero plays");
        var run = Managers.S.currentRun;
        Show($"Room loaded: {Scene}, room {run.currentRoom}, tutorial run {run.isTutorialRun}, weapon {Managers.HERO.player.currentWeapon?.name} (visuals {Managers.HERO.player.weaponVisuals?.name}), coins {run.coins}");
        // The new run must be a normal one, not the tutorial, standing in room 1, and that room's
        // type must be Fight.
        ok &= Check(run.currentRoom == 1 && !run.isTutorialRun && Managers.L.GetCurrentRoomType() == ProcDifRoom.Type.Fight, "room 1 of a normal run: a World1 fight");
        return ok;
    }

    // ---------------------------------------------------------------- the pause menu
    static PauseMenu Pause => Managers.UI.pauseMenu;

    static string PauseState() => $"pause menu {(Pause.open ? "open" : "closed")}, pause requests {Managers.L.pauseRequested}, top layer {Managers.INPUT.TopLayer()?.GetType().Name}";

    /// <summary>
    /// Escape must put the pause layer on top. View build must select the HUD's weapon icon. Cancel
    /// must close the menu and give the turn back.
    /// </summary>
    public static bool PauseAndViewBuild()
    {
        Do("Escape");
        Player.Press(Managers.INPUT.Escape);
        bool ok = Check(Pause.open && Managers.INPUT.TopLayer() == Managers.INPUT.pause, "Escape opens the pause menu");
        Show(PauseState() + $"; build: weapon {Managers.UI.hUD.weaponIcon.power?.name}, {Managers.UI.hUD.powerIconHolder.childCount} power icon(s)");
        Do("View build");
        Player.Press(Managers.INPUT.ViewBuild);
        // Selection is compared by GameObject, so the weapon icon itself must be the selected
        // object.
        ok &= Check(Managers.INPUT.selected == Managers.UI.hUD.weaponIcon.gameObject, "view build selects the weapon icon");
        EngineHost.Step(20);
        Do("Cancel");
        Player.Press(Managers.INPUT.Cancel);
        ok &= Check(!Pause.open && Player.WaitForHeroTurn(), "Cancel closes the menu and the turn loop goes on");
        Show(PauseState());
        return ok;
    }

    public static bool QuitAndContinue()
    {
        // The scene name is kept before quitting. After Continue, the same name must load from the
        // save.
        string room = Scene;
        Do("Escape, then Quit to title, and confirm");
        Player.Press(Managers.INPUT.Escape);
        // The pause menu's buttons are clicked only after its inAnim flag clears.
        Player.WaitFor(() => !Pause.inAnim);
        Player.ClickButton(ButtonOf(Pause.holder, "QuitToTitle"));
        // Quitting takes two clicks: QuitToTitle in the pause menu, then Confirm on its
        // confirmation popup.
        Player.ClickButton(ButtonOf(Pause.confirmPopup.gameObject, "Confirm"));
        bool ok = Check(OnTitle() && TitleScenes.menu.continueButton.activeSelf, "the title screen loads, with Continue");
        Do("Continue");
        Player.ClickMenu(TitleScenes.continueGame);
        ok &= Check(Player.WaitFor(() => Scene == room, 30 * 10) && Player.WaitForHeroTurn(), $"Continue loads the same room ({room}) through the save");
        Show($"Back in {Scene}: room {Managers.S.currentRun.currentRoom}, weapon {Managers.HERO.player.currentWeapon?.name}; {PauseState()}");
        return ok;
    }

    public static bool GiveUp()
    {
        string room = Scene;
        // Kept before anything is clicked, so both checks can test it. Cancelling must leave it
        // unchanged, and confirming must raise it by exactly one.
        int played = Lifetime(Achievements.Type.PLAYED_RUNS);
        Do("Escape, Give up, then cancel the confirmation");
        PauseThenCancel("GiveUp");
        // PauseThenCancel leaves the pause menu open, and this check requires that. So the second
        // attempt clicks GiveUp directly, without pressing Escape again.
        bool ok = Check(Scene == room && Lifetime(Achievements.Type.PLAYED_RUNS) == played && Pause.open, "cancelling keeps the run");
        Do("Give up again, and confirm");
        Player.ClickButton(ButtonOf(Pause.holder, "GiveUp"));
        Player.ClickButton(ButtonOf(Pause.confirmPopup.gameObject, "Confirm"));
        ok &= Check(Managers.ANALYTICS.level.isGiveUp, "the give-up is recorded for analytics");
        ok &= Check(Player.WaitFor(() => Scene == CombatRoom.HubScene, 30 * 10) && Player.WaitForHeroTurn(), "the hub loads");
        Show($"PLAYED_RUNS {played} -> {Lifetime(Achievements.Type.PLAYED_RUNS)}, STARTED_RUNS {Lifetime(Achievements.Type.STARTED_RUNS)}");
        // For example, 1 played run before the give-up must read 2 once the hub is back.
        ok &= Check(Lifetime(Achievements.Type.PLAYED_RUNS) == played + 1, "the abandoned run counts as played");
        return ok;
    }

    // Escape, the pause menu's button, then Cancel on the popup that asks first.
    static void PauseThenCancel(string button)
    {
        Player.Press(Managers.INPUT.Escape);
        Player.WaitFor(() => !Pause.inAnim);
        Player.ClickButton(ButtonOf(Pause.holder, button));
        // The cancel button is cast with as. If it is not a UI Button, the cast gives null to
        // ClickButton.
        Player.ClickButton(Pause.confirmPopup.cancelButton as UnityEngine.UI.Button);
        EngineHost.Step(30);
    }

    /// <summary>
    /// Searches inactive children too, because the buttons may sit under objects that are not shown
    /// yet. First throws if no button has the name.
    /// </summary>
    static UnityEngine.UI.Button ButtonOf(GameObject holder, string name) =>
        holder.GetComponentsInChildren<UnityEngine.UI.Button>(true).First(b => b.name == name);
}
