// The run's end (the merchant, leaving the room, the Calamity level): each started in its room with the save as the run leaves it there.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using A = Achievements.Type;

/// <summary>
/// Each test resumes a run in one room with a prepared save, plays it through the chapters, and
/// checks the scene, the run and the lifetime counters.
/// </summary>
public class RunEndTests
{
    // Boots into the scene, sets the run as the rooms before it leave it, and enters the scene again.
    static void Resume(string scene, int room, Action<Save> prepare = null)
    {
        // Booting first gives a save to change; it is then changed, saved and the scene loaded
        // again.
        Game.Boot(1, scene);
        var save = Managers.S.save;
        // Set before prepare runs, so prepare can still change the room.
        save.currentRun.currentRoom = room;
        prepare?.Invoke(save);
        // Written before the scene is loaded again.
        Managers.S.Save();
        SceneManager.LoadScene(scene);
        EngineHost.Step();
    }

    static int Lifetime(A a) => AchievementUtils.Get(Managers.S.save.lifetimeAchievements, a);

    [Fact]
    public void MerchantSellsAPowerAndTheMangoForRunCoins()
    {
        Resume(GameData.MerchantLevel, 6, s =>
        {
            s.currentRun.coins = 150;
            // With a max health of 5, three lost leaves 2, which is the base of the health
            // asserted after the mango.
            s.currentRun.lostHp = 3;
            s.currentRun.powers[GameData.defaultWeapon.name] = new Save.PowerData(false, false, false, 1); // the run's weapon
        });
        var run = Managers.S.currentRun;
        // Three items stocked for the room.
        Assert.Equal(3, run.cachedMerchantItems.Count);
        Assert.True(Chapters.roomPlays[GameData.MerchantLevel]());
        // Two of them bought: a power and the mango.
        Assert.Equal(2, run.cachedMerchantItems.FindAll(i => i.owned).Count);
        Assert.Equal(20, run.coins); // 150 - 100 (the dearer power within the coins) - 30 (the mango); the other power (100 -10%) stays unbought
        Assert.True(run.HasPower(run.cachedMerchantItems.Find(i => i.owned && i.power.type == Power.Type.MinorPower).power.name));
        // The expected health follows the prefab's heal and the chance stat over 100, whatever
        // those data hold.
        var mango = Managers.B.data.mangoPrefab.GetComponent<HealthPackReward>().healAmount + run.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MangoMoreHealChance) / 100;
        Assert.Equal(2 + mango, Managers.HERO.currentHealth); // its heal, one more with MangoLover
        // Leaving the merchant goes through its single portal.
        Assert.Same(Managers.PORTALS.singlePortal, Managers.PORTALS.enteredPortal);
    }

    [Fact]
    public void EvilPortalLeadsToTheChallengeRoomThenBackToTheRoomsAfter()
    {
        Resume(CombatRoom.SceneName, GameData.EvilPortalPosition, s =>
        {
            s.challengePortalUnlocked = 1; // the hub's upgrade, replayed at the run's start
            s.lifetimeAchievements.achievements[A.PLAYED_RUNS] = 1;
        });
        var run = Managers.S.currentRun;
        Assert.True(Player.WaitForHeroTurn());
        // The evil portal is active in this room.
        Assert.True(Managers.PORTALS.evilPortal.isActiveAndEnabled);
        Assert.True(Chapters.ClearAndTakeRewards());
        var level = UnityEngine.Object.FindObjectOfType<LevelManager>();
        Assert.True(Player.WalkTo(Managers.PORTALS.evilPortal.tile.pos));
        Assert.True(Player.WaitForNextScene(level));
        // The challenge room, room 5, inside the challenge area, and REACHED_HELL counted once.
        Assert.Equal((GameData.ChallengeLevel, 5, true, 1), (SceneManager.GetActiveScene().name, run.currentRoom, run.currentlyInChallengeArea, Lifetime(A.REACHED_HELL)));

        level = UnityEngine.Object.FindObjectOfType<LevelManager>();
        Assert.True(Player.WaitForHeroTurn() && Chapters.roomPlays[GameData.ChallengeLevel]());
        Assert.True(Player.WaitForNextScene(level));
        // After the challenge, the merchant's room 6, out of the challenge area, and FINISHED_HELL
        // counted once.
        Assert.Equal((GameData.MerchantLevel, 6, false, 1), (SceneManager.GetActiveScene().name, run.currentRoom, run.currentlyInChallengeArea, Lifetime(A.FINISHED_HELL)));
    }

    [Fact]
    public void EvilPortalInTheNextWorldsFirstRoomLeadsToTheChallengeRoomNotThePreviousWorldsEnd()
    {
        Resume(GameData.W2FightLevel, 8, s => // World2's first room, given an evil portal and a World2 challenge room
        {
            s.challengePortalUnlocked = 1;
            (GameData.levelData.procDifRooms[7].evilPortal, GameData.levelData.procDifRooms[7].evilPortalSpawnRate) = (true, 100);
            // Adds the challenge level as a World2 optional fight, so World2 has a challenge room
            // to lead to.
            GameData.levelData.procDifLevels.Add(GameData.Level(GameData.ChallengeLevel, ProcDifRoom.World.World2, ProcDifRoom.Type.OptionalFight));
        });
        Assert.True(Player.WaitForHeroTurn() && Managers.PORTALS.evilPortal.isActiveAndEnabled && Chapters.ClearAndTakeRewards());
        var level = UnityEngine.Object.FindObjectOfType<LevelManager>();
        Assert.True(Player.WalkTo(Managers.PORTALS.evilPortal.tile.pos) && Player.WaitForNextScene(level));
        // The challenge room is entered and FINISHED_WORLD_1 stays 0, so the portal did not go
        // through World1's end.
        Assert.Equal((GameData.ChallengeLevel, 0), (SceneManager.GetActiveScene().name, Lifetime(A.FINISHED_WORLD_1)));
    }

    [Fact]
    public void LastRoomsOfTheWorldsEndInTheirCutscenesThenVictoryAndTheHub()
    {
        Resume(CombatRoom.SceneName, 7, s => // the last World1 room
        {
            s.lifetimeAchievements.achievements[A.PLAYED_RUNS] = 1;
            s.currentRun.powers[GameData.defaultWeapon.name] = new Save.PowerData(false, false, false, 1);
        });
        Chapters.All(); // the rooms' plays
        Assert.True(Chapters.RunToItsEnd());
        Assert.Equal(CombatRoom.HubScene, SceneManager.GetActiveScene().name);
        // Each is counted exactly once by the one won run.
        foreach (var a in new[] { A.FINISHED_WORLD_1, A.FINISHED_WORLD_2, A.WIN_RUNS, A.WON_WITH_REVOLVER })
            Assert.Equal(1, Lifetime(a));
        Assert.Equal(2, Lifetime(A.PLAYED_RUNS)); // the second run: the hub, not the credits
        Assert.True(Managers.S.save.lastRunWasVictory);
    }

    [Fact]
    public void AfterAWonRunTheHubPortalOffersTheCalamityLevel()
    {
        Resume(CombatRoom.HubScene, 0, s =>
        {
            s.lifetimeAchievements.achievements[A.WIN_RUNS] = 1;
            s.lifetimeAchievements.achievements[A.PLAYED_RUNS] = 2;
            s.lastRunWasVictory = true;
            s.powers["Upgrade_WeaponAltar"] = new Save.PowerData(false, false, false, 1);
        });
        Assert.True(Chapters.CalamityChoice());
        // The run's ascension level and the save's previous calamity are both 1.
        Assert.Equal((1, 1), (Managers.S.currentRun.ascensionLevel, Managers.S.save.previousCalamity));
        // Each enemy's max health is its base times 1.25, rounded half away from zero: a base of
        // 10 gives 12.5, which becomes 13.
        Assert.All(Managers.U.enemies, e => Assert.Equal(MathF.Round(e.data.baseStats.maxHealth.value * 1.25f, MidpointRounding.AwayFromZero), e.GetMaxHealth()));
    }

    // The weapon that the won run unlocked: the next hub's popup, OK, the altar offers it; the hub after the next run shows none.
    [Fact]
    public void TheWonRunsUnlockedWeaponPopsUpInTheNextHubOnly()
    {
        Resume(GameData.W2BossLevel, 9, s =>
        {
            s.lifetimeAchievements.achievements[A.PLAYED_RUNS] = 1;
            s.powers["Upgrade_WeaponAltar"] = new Save.PowerData(false, false, false, 1);
        });
        Assert.True(Chapters.RunToItsEnd());
        Assert.True(Chapters.HubUnlockedWeapon());
        // The popup names the Crossbow and the hero holds a crossbow.
        Assert.Equal(("Crossbow", Power.WeaponType.Crossbow), (Managers.UI.unlockPopup.powerName.text, Managers.HERO.player.currentWeapon.weaponType));
        SceneManager.LoadScene(CombatRoom.HubScene); // the hub again, after the run that it started
        // Thirty frames let the hub decide whether to show the popup.
        EngineHost.Step(30);
        // The unlocked weapon is cleared and the popup stays closed.
        Assert.Equal((Power.WeaponType.None, UIPanel.State.Closed), (Managers.S.save.lastRunUnlockedWeapon, Managers.UI.unlockPopup.uiPanel.state));
    }

    [Fact]
    public void TheStockKeptInTheRunSaveIsOfferedAgainWhenTheRoomIsEnteredAgain()
    {
        Resume(GameData.MerchantLevel, 6);
        // A snapshot of the stock taken before the room is entered again.
        var stock = Managers.S.currentRun.cachedMerchantItems.ConvertAll(i => (i.powerName, i.priceRandom, i.quality));
        SceneManager.LoadScene(GameData.MerchantLevel);
        EngineHost.Step(3);
        // The lists compare item by item, so the order of the stock must match too.
        Assert.Equal(stock, Managers.S.currentRun.cachedMerchantItems.ConvertAll(i => (i.powerName, i.priceRandom, i.quality)));
    }

    [Fact]
    public void AFirstRunWonGoesToTheCreditsAfterItsEndingCutscene()
    {
        Resume(GameData.W2BossLevel, 9);
        Assert.True(Chapters.RunToItsEnd());
        // A first run won ends in the credits scene, with one played run counted.
        Assert.Equal(("Credit_Scene", 1), (SceneManager.GetActiveScene().name, Lifetime(A.PLAYED_RUNS)));
    }
}
