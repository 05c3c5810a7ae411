// One test per job of the first run (rewards, loot, the power cards, the portal, the defeat, the intro cutscene, the tutorial): the cutscene and the rooms started
// through their builders (or the chapters that lead there) and played through the player's controls.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FirstRunTests
{
    /// <summary>
    /// Reads the active scene's name on every call, so the WaitFor predicates below notice a scene
    /// load as soon as it happens.
    /// </summary>
    static string Scene => SceneManager.GetActiveScene().name;

    static Unit Enemy(string name) => CombatRoom.current.units[name];

    [Fact]
    public void HoldingClickFillsTheSkipBarAndStartsTheTutorialRun_AShortPressDoesNot()
    {
        Game.Boot(1, "Narration_Cutscene_Intro_1");
        var cut = Cutscene.current.manager;
        // A 10-frame hold must leave the skip bar between a tenth and a fifth full. After 30 idle
        // frames the bar must be back at zero and the cutscene not skipped, so a short press
        // leaves nothing behind.
        Player.Hold(Managers.INPUT.Click, 10);
        Assert.InRange(cut.skipSlider.value, 0.1f, 0.2f);
        // The predicate is never true, so this simply runs 30 frames.
        Player.WaitFor(() => false, 30);
        Assert.Equal(0, cut.skipSlider.value);
        Assert.False(cut.skipped);
        // A 62-frame hold is expected to fill the bar, and the skip then loads the tutorial's
        // first fight as room 1 of a tutorial run.
        Player.Hold(Managers.INPUT.Click, 62);
        Assert.True(cut.skipped);
        Assert.True(Player.WaitFor(() => Scene == "Tuto_Fight_1"));
        Assert.True(Managers.S.currentRun.isTutorialRun);
        Assert.Equal(1, Managers.S.currentRun.currentRoom);
    }

    [Fact]
    public void TheTutorialBoxOpensAtTheHerosTurnAndOkClosesIt()
    {
        Game.Boot(1, "Narration_Cutscene_Intro_1");
        Assert.True(Chapters.IntroCutscene());
        var box = Managers.UI.tutorialBox;
        Assert.True(Player.WaitFor(() => box.open));
        Assert.Equal(Utils.Format("tuto_move_and_shoot"), box.description.text);
        // While the box is open, the UI prompt is the top input layer, so the hero is not yet
        // waiting for input.
        Assert.Same(Managers.INPUT.uiPrompt, Managers.INPUT.TopLayer());
        Assert.False(Player.HeroAwaitsInput);
        // ClickButton returns true here when the press went through; the box must then be closed
        // before the hero's turn comes.
        Assert.True(Player.ClickButton(box.okButton.GetComponent<UnityEngine.UI.Button>()));
        Assert.False(box.open);
        Assert.True(Player.WaitForHeroTurn());
        Assert.Equal(ProcDifRoom.Type.Fight, Managers.L.GetCurrentRoomType());
    }

    [Fact]
    public void ClearingTheRoomSpawnsTheRewards_ThePortalsOpenOnceAllAreTaken()
    {
        var room = RoomFixture.Start(1, "Tuto_Fight_1");
        Assert.True(Player.FightUntilClear());
        Assert.True(Managers.L.mainQuest.completed);
        var spawner = room.portals.rewardSpawner;
        // Waits up to 90 frames until the spawner has counted three rewards and three pickups sit
        // under its transform.
        Assert.True(Player.WaitFor(() => spawner.spawnedRewardCount == 3 && Player.Pickups().Count(p => p.transform.parent == spawner.transform) == 3, 90));
        var portal = room.portals.singlePortal;
        // Until every reward is taken, the portal is unlocked but not open.
        Assert.True(portal.unlocked);
        Assert.False(portal.open);
        Assert.True(Chapters.TakeAll());
        Assert.Equal(3, spawner.takenRewardCount);
        Assert.True(Player.WaitFor(() => portal.open, 30));
    }

    [Fact]
    public void EnemiesDropTheirLoot_StepsTakeCoinsAndHealth()
    {
        var room = RoomFixture.Start(1, "Tuto_Fight_1");
        Player.WaitForHeroTurn();
        // Sorted by enum value, the room's loot is exactly one Coins drop and one HealthPack drop.
        Assert.Equal(new[] { RewardSpawner.Reward.Coins, RewardSpawner.Reward.HealthPack }, room.enemies.Select(e => e.ai.lootOnDeath).OrderBy(r => r));
        var coinsAt = room.enemies.First(e => e.ai.lootOnDeath == RewardSpawner.Reward.Coins);
        Vector2Int coinsPos = default;
        // Records the tile where the coin enemy dies, so the dropped coins can be found by
        // position after the fight.
        coinsAt.OnDeathImpact.AddListener(() => coinsPos = coinsAt.tile.pos);
        Assert.True(Player.FightUntilClear());
        // Five pickups means the two drops plus the room's three rewards; the result is not
        // asserted.
        Player.WaitFor(() => Player.Pickups().Count >= 5, 90); // the loot and the room's three rewards
        // Pickups on that tile without a CoinReward add 0, so only coin amounts are summed.
        int amount = Player.Pickups().Where(p => p.tiles.First().pos == coinsPos).Sum(p => p.GetComponent<CoinReward>()?.amountOfCoins ?? 0);
        Assert.True(amount > 0);
        Assert.True(Player.StepOn(coinsPos));
        // 45 idle frames let the pickup register before the totals are read.
        Player.WaitFor(() => false, 45);
        Assert.Equal(amount, Managers.S.currentRun.coins);
        Assert.Equal(amount.ToString(), Managers.UI.hUD.coins.text);
        var mango = Player.Pickups().First(p => p.GetComponent<HealthPackReward>());
        // Dropping the hero to 2 health leaves room for the heal. For example, a healAmount of 3
        // should then give 5.
        Managers.HERO.SetHealth(2, true);
        Assert.True(Player.StepOn(mango.tiles.First().pos));
        Assert.Equal(2 + mango.GetComponent<HealthPackReward>().healAmount, Managers.HERO.currentHealth);
    }

    [Fact]
    public void TheFreeRerollDealsNewCards_ThenNoneIsLeft_APickedCardRaisesItsStat()
    {
        Game.Boot(1, "Narration_Cutscene_Intro_1");
        Assert.True(Chapters.IntroCutscene() && Chapters.TutorialFight());
        Managers.S.currentRun.AddAdvancedStat(PowerEffectChangeStat.AdvancedStat.FreeReroll, 1); // as a hub upgrade leaves the run
        var ui = Managers.UI;
        // The menu counts as ready once its panel is active and every card still shown can be
        // clicked; hidden cards are ignored.
        bool MenuReady() => ui.powers.activeSelf && ui.powerCards.All(c => c.interactible || !c.gameObject.activeInHierarchy);
        Assert.True(Player.WaitFor(() => Player.Pickups().Any(), 120));
        Assert.True(Player.StepOn(Player.Pickups()[0].tiles.First().pos));
        Assert.True(Player.WaitFor(MenuReady, 90));
        var first = ui.powerCards.Select(c => c.power).ToList();
        Assert.Equal(3, first.Count);
        Assert.True(Player.ClickButton(ui.rerollButton.button));
        // First waits for the menu to stop being ready, then for it to be ready again, so the
        // check below reads the new deal and not the old cards.
        Assert.True(Player.WaitFor(() => !MenuReady(), 30) && Player.WaitFor(MenuReady, 90));
        Assert.Equal(0, ui.availableFreeRerolls);
        // With no free reroll left, the button must refuse the click.
        Assert.False(Player.ClickButton(ui.rerollButton.button));
        // Picks a shown card whose power changes a basic stat, so a rise in that stat can be
        // checked.
        var card = ui.powerCards.First(c => c.gameObject.activeInHierarchy && c.power.GetComponent<PowerEffectChangeStat>()?.isBasicStat == true);
        var stat = card.power.GetComponent<PowerEffectChangeStat>().basicStat;
        float before = Managers.HERO.GetStat(stat).value;
        Player.PointAtUI(card);
        Assert.True(Player.ClickButton(card.button));
        Assert.True(Player.WaitFor(() => !ui.powers.activeSelf, 90));
        Assert.True(Managers.HERO.GetStat(stat).value > before);
        Assert.True(Managers.S.currentRun.HasPower(card.power.name));
        Assert.True(Managers.S.currentRun.currentLevelIsWin);
        // None of the first three powers may appear in the room's offered powers after the reroll.
        Assert.Empty(first.Intersect(Managers.L.offeredPowers)); // the reroll dealt other powers
    }

    [Fact]
    public void TheOpenPortalLeadsToTheLevelThatDataPicksForTheNextRoom()
    {
        var room = RoomFixture.Start(1, "Tuto_Fight_1");
        Assert.True(Player.FightUntilClear());
        // The result is not asserted; TakeAll and the portal check below carry the test.
        Player.WaitFor(() => Player.Pickups().Count(p => p.transform.parent == room.portals.rewardSpawner.transform) == 3, 90);
        Assert.True(Chapters.TakeAll());
        Assert.True(Player.WaitFor(() => room.portals.singlePortal.open, 30));
        Assert.True(Player.StepOn(room.portals.singlePortal.tile.pos));
        // Waits up to 300 frames for the next room's level to load.
        Assert.True(Player.WaitFor(() => Scene == "W1_PowerReward_01", 30 * 10)); // room 2, PowerReward: its only World1 level
        Assert.Equal(2, Managers.S.currentRun.currentRoom);
    }

    // Rewards that are all None spawn nothing: the cleared room is won at once and its portal opens.
    [Fact]
    public void ARoomWhoseRewardsAreAllNoneIsWonWhenCleared()
    {
        var room = RoomFixture.Start(1, "Tuto_Fight_1");
        var spawner = room.portals.rewardSpawner;
        (spawner.overrideRewards, spawner.overriddenRewards, spawner.overriddenRewardCount) = (true, new() { RewardSpawner.Reward.None }, 1);
        Assert.True(Player.FightUntilClear());
        Assert.True(Player.WaitFor(() => room.portals.singlePortal.open, 30));
        Assert.True(Managers.S.currentRun.currentLevelIsWin);
    }

    [Fact]
    public void TheHeroFalls_DefeatCountsTheRun_TheRecapShows_FirstDeathThenHub()
    {
        RoomFixture.Start(1, "Tuto_Fight_Death");
        Player.FightUntilClear();
        Assert.True(Player.HeroDead);
        var recap = Managers.UI.postRunRecap;
        Assert.True(Player.WaitFor(() => recap.canvasGroup.alpha > 0.9f, 120));
        Assert.Equal("Defeat", recap.outcomeText.text);
        // The recap's max-health field shows the hero's max health value as text.
        Assert.Equal(Managers.HERO.maxHealth.value.ToString(), recap.statMaxHealth.text);
        Assert.Equal(1, AchievementUtils.Get(Managers.S.save.lifetimeAchievements, Achievements.Type.PLAYED_RUNS));
        Assert.True(Managers.S.currentRun.currentLevelIsLose);
        // The defeat leads first to the first-death cutscene and then to the hub, each within 300
        // frames.
        Assert.True(Player.WaitFor(() => Scene == "Narration_Cutscene_FirstDeath", 30 * 10));
        Assert.True(Player.WaitFor(() => Scene == "Hub", 30 * 10));
        Assert.True(Managers.B.isHub);
    }

    // The recap's right panel: a slot for the unlock condition that the run moved (the Knife's damage), none for
    // an unmoved one (the Crossbow's world end), nor once earlier runs had met it.
    [Fact]
    public void TheRecapShowsTheUnlockConditionsThatTheRunMoved_NotUnmovedOrMetOnes()
    {
        RoomFixture.Start(1, "Tuto_Fight_Death");
        Player.FightUntilClear();
        var recap = Managers.UI.postRunRecap;
        Assert.True(Player.WaitFor(() => recap.canvasGroup.alpha > 0.9f, 120));
        // 90 idle frames give the recap's bars time to fill.
        Player.WaitFor(() => false, 30 * 3); // the bars fill
        var knife = GameData.levelData.allWeapons.Single(w => w.weaponType == Power.WeaponType.ThrowingKnife).unlockCondition;
        // Of the three quest slots, only the first is shown.
        Assert.Equal(new[] { true, false, false }, recap.questRecaps.Select(q => q.gameObject.activeSelf));
        // The slot shows the Knife's condition text and its run progress over 500.
        Assert.Equal((knife.GetDescription(), $"{knife.runProgress} / 500"), (recap.questRecaps[0].questLabel.text, recap.questRecaps[0].loadingBarText.text));
        // Adding 500 lifetime damage meets the Knife's condition, so showing the recap again must
        // hide every slot.
        Managers.S.save.lifetimeAchievements.Add(Achievements.Type.DEAL_DAMAGE, 500); // as earlier runs would have left it
        Managers.UI.ShowPostRunRecap(false);
        Assert.All(recap.questRecaps, q => Assert.False(q.gameObject.activeSelf));
    }

    // The tutorial's first room, lost: it starts again (no run counted), and its box shows again to the
    // new room's hero.
    [Fact]
    public void TutorialRoom1Lost_StartsAgainUncounted_TheBoxShowsAgain()
    {
        Game.Boot(1, "Narration_Cutscene_Intro_1");
        Assert.True(Chapters.IntroCutscene());
        var box = Managers.UI.tutorialBox;
        Assert.True(Player.WaitFor(() => box.open));
        Player.ClickButton(box.okButton.GetComponent<UnityEngine.UI.Button>());
        while (Player.WaitFor(() => Player.HeroAwaitsInput || Player.HeroDead, 30 * 60) && !Player.HeroDead) Player.PressWait();
        Assert.True(Player.HeroDead);
        // The room reloads after the death, so this waits for a Managers.UI that exists and a
        // tutorial box that differs from the old one and is open.
        Assert.True(Player.WaitFor(() => Managers.UI != null && Managers.UI.tutorialBox != box && Managers.UI.tutorialBox.open, 30 * 20));
        Assert.Equal("Tuto_Fight_1", Scene);
        Assert.Equal(1, Managers.S.currentRun.currentRoom);
        // The lost tutorial room does not add a played run.
        Assert.Equal(0, AchievementUtils.Get(Managers.S.save.lifetimeAchievements, Achievements.Type.PLAYED_RUNS));
    }
}
