// One test per hub job: the Hub (or the run's first room) started as the first run leaves
// the save, then played by the hub's chapters, through the input handlers and UI controls.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Renrovio.CoolUtils;
using Xunit;

/// <summary>
/// Each test boots the game again before it plays, so no test depends on the save or the scene
/// another test leaves behind.
/// </summary>
public class HubTests
{
    /// <summary>
    /// Read anew on each use, so it follows whatever save the managers hold after a boot or a scene
    /// load.
    /// </summary>
    static Save SaveData => Managers.S.save;

    // The Hub as the tutorial run's death leaves the save: one played run, the moon shards it brought;
    // with the weapon altar's upgrade already bought when asked.
    static void StartHub(bool altarBought = false, int playedRuns = 1)
    {
        // The boot comes first; the hub scene is then loaded once more below, after the save is
        // changed, so the hub's start reads the changed save.
        Game.Boot(1, CombatRoom.HubScene);
        // A count above one is what TheWardenTalksOnceMoreThanOneRunIsPlayed passes to make the
        // Warden talk; the default of one keeps it silent.
        AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.PLAYED_RUNS, playedRuns);
        SaveData.moonShards = 3; // the tutorial's shard pile
        // Finds the upgrade by name and sets its save entry's level; First throws if no upgrade
        // has that name.
        if (altarBought) GameData.levelData.allUpgrades.First(u => u.name == "Upgrade_WeaponAltar").save.level = 1;
        SceneManager.LoadScene(CombatRoom.HubScene);
        // One step runs the loaded scene's first frame before any assertion reads it.
        EngineHost.Step();
    }

    [Fact]
    public void NPCsTalkOnceThenOpenTheirShop_WardenSilent_TurtlePetCounted()
    {
        StartHub();
        Assert.True(Chapters.HubTalk());
        // The order is checked too: the Runemaster's first dialogue, then the Blacksmith's, and
        // nothing else.
        Assert.Equal(new[] { "Runemaster_FirstEncounter", "Blacksmith_FirstEncounter" }, SaveData.playedDialogues);
        Assert.DoesNotContain("Warden", SaveData.lifetimeAchievements.milestoneTags);
        Assert.Equal(1, Chapters.Lifetime(Achievements.Type.TURTLE_PET));
    }

    [Fact]
    public void TheWardenTalksOnceMoreThanOneRunIsPlayed()
    {
        StartHub(playedRuns: 2);
        Assert.True(Player.WalkTo(CombatRoom.WardenTalkTile));
        Assert.Equal(2, Player.ReadDialogue().Count);
        Assert.Contains("Warden_FirstEncounter", SaveData.playedDialogues);
    }

    [Fact]
    public void ADialogueWithNoLinesEndsAFrameLaterAndReleasesItsPause()
    {
        StartHub();
        // Waits for the hero's turn, so the dialogue below starts from a state that takes input.
        Assert.True(Player.WaitForHeroTurn());
        var holder = Managers.UI.dialogueHolder;
        var empty = ScriptableObject.CreateInstance<DialogueData>();
        empty.dialogueLines = new();
        // The pause count is taken before the dialogue and must be the same after it, so any pause
        // the dialogue asked for has been given back.
        int pauses = Managers.L.pauseRequested, before = 0, after = 0;
        holder.OnDialogueEnd.AddListener(() => before++);
        holder.StartDialogue(empty);
        // Added only after StartDialogue returns, so it is counted only if the end is raised on a
        // later frame and not inside the start.
        holder.OnDialogueEnd.AddOneTimeListener(() => after++); // as an NPC waits on it, after the start
        // Three frames leave room for that one-frame delay.
        EngineHost.Step(3);
        Assert.Equal(pauses, Managers.L.pauseRequested);
        Assert.False(holder.inDialogue);
        // Both counts at one: the end was raised exactly once and reached both the early listener
        // and the late one.
        Assert.Equal((1, 1), (before, after));
    }

    [Fact]
    public void AMilestoneQuestIsFulfilledOnlyOnceItsTagIsEarned()
    {
        StartHub();
        var quest = new LifetimeQuest { isMilestoneString = true, milestoneTag = "Warden" }; // no progress condition
        // Checked both before and after the tag is added, so the quest's result follows the tag
        // alone.
        Assert.False(quest.IsFulfilled());
        SaveData.lifetimeAchievements.milestoneTags.Add("Warden");
        Assert.True(quest.IsFulfilled());
    }

    [Fact]
    public void ShopsBuyWhatIsAffordable_EquipAFoundSkin()
    {
        StartHub();
        Assert.True(Chapters.HubShops());
        // All three shards that StartHub put in the save are spent.
        Assert.Equal(0, SaveData.moonShards);
        Assert.Equal(1, SaveData.unlockWeapons);
        Assert.Equal(1, SaveData.challengePortalUnlocked);
        Assert.Equal(100, SaveData.coinsAtRunStart);
        Assert.Equal(3, SaveData.purchasedUpgrades);
        // Assert.Equal also compares order here: the bought upgrades and the portal, filtered from
        // the powers dictionary, in the order it enumerates them.
        Assert.Equal(new[] { "Upgrade_WeaponAltar", "Upgrade_StartingCoins", "ChallengePortal" }, SaveData.powers.Where(p => p.Value.level > 0 && (p.Key.StartsWith("Upgrade") || p.Key == "ChallengePortal")).Select(p => p.Key));
        Assert.Equal(1, SaveData.weaponLevel[Power.WeaponType.Revolver]);
        Assert.Equal("Skin_Sailor", SaveData.currentSkin);
    }

    [Fact]
    public void OwnedPowersTakenAgainAddUpAndAWeaponUpgradeKeepsTheHeldWeapon()
    {
        StartHub(altarBought: true);
        Assert.True(Chapters.HubWeapon());
        // An upgradable regen upgrade, taken twice: its level's regen adds to the first.
        var regen = GameData.PowerOf("Upgrade_Regen", Power.Type.Upgrade);
        var effect = regen.gameObject.AddComponent<PowerEffectChangeStat>();
        effect.advancedStat = PowerEffectChangeStat.AdvancedStat.EndOfMapRegen;
        effect.value = new PowerEffect.Variable { type = PowerEffect.Variable.Type.CONSTANT, value = 2 };
        (regen.canUpgrade, regen.xPerLevel) = (true, 1);
        // Baked after the effect is added and its fields are set, and before either Activate.
        regen.Bake();
        regen.Activate();
        regen.Activate();
        Assert.Equal(3, SaveData.endOfMapRegen);
        // An upgradable weapon upgrade, taken twice: the picked weapon stays the run's.
        var weapon = Managers.HERO.player.currentWeapon;
        var upgrade = GameData.levelData.allWeaponUpgrades[0];
        upgrade.canUpgrade = true;
        upgrade.Activate();
        upgrade.Activate();
        // Assert.Same checks it is the same weapon object, not an equal one.
        Assert.Same(weapon, Managers.HERO.player.currentWeapon);
    }

    [Fact]
    public void TheAltarOffersThreeWeapons_ThePickIsTheRunsWeapon()
    {
        StartHub(altarBought: true);
        Assert.Equal(1, SaveData.unlockWeapons); // recomputed from the owned upgrade at the hub's run start
        Assert.True(Chapters.HubWeapon());
        var offered = Managers.L.offeredPowers;
        // Three different weapon types among the offered powers.
        Assert.Equal(3, offered.Select(w => w.weaponType).Distinct().Count());
        // Every offered weapon is one of the level data's weapons.
        Assert.Subset(GameData.levelData.allWeapons.ToHashSet(), offered.ToHashSet());
        var weapon = Managers.HERO.player.currentWeapon;
        // The first card's power is the weapon the hero now holds.
        Assert.Same(Managers.UI.powerCards[0].power, weapon);
        Assert.Equal(weapon.weaponAmmoCount, Managers.S.currentRun.currAmmoMax);
        // Both sides are sorted, so only the set of names is compared: the cached selection holds
        // exactly the offered weapons.
        Assert.Equal(offered.Select(w => w.name).OrderBy(n => n), SaveData.cachedWeaponSelection.Keys.OrderBy(n => n));
    }

    [Fact]
    public void TheHubPortalStartsANormalRunInRoomOne()
    {
        StartHub(altarBought: true);
        // Read before the chapters, so the count after the new run can be compared with it.
        int started = Chapters.Lifetime(Achievements.Type.STARTED_RUNS);
        Assert.True(Chapters.HubWeapon());
        var weapon = Managers.HERO.player.currentWeapon;
        Assert.True(Chapters.HubNewRun());
        // The active scene after the portal must be listed in procDifLevels as a World1 fight.
        Assert.Contains(GameData.levelData.procDifLevels, l => l.level == SceneManager.GetActiveScene().name && l.type == ProcDifRoom.Type.Fight && l.world == ProcDifRoom.World.World1);
        Assert.Equal(started, Chapters.Lifetime(Achievements.Type.STARTED_RUNS)); // counted once, when the hub started the run
        Assert.Same(weapon, Managers.HERO.player.currentWeapon);
        Assert.NotNull(Managers.HERO.player.weaponVisuals);
    }

    [Fact]
    public void ASaveWithNoRunStartsOneWhenTheRunIsRead()
    {
        Game.Boot(1, CombatRoom.HubScene);
        SaveData.currentRun = null; // as a save written without a run loads
        // Reading currentRun when the save holds none must give back a run that is already
        // initialized.
        Assert.True(Managers.S.currentRun.isInitialized);
    }

    [Fact]
    public void PauseViewBuildCancel_QuitAndContinue_GiveUpOnlyOnConfirm()
    {
        RoomFixture.Start();
        SaveData.lifetimeAchievements.initialized = 1; // a game started from New game
        Assert.True(Player.WaitForHeroTurn());
        // Read before the pause, so giving up can be checked to add exactly one played run.
        int played = Chapters.Lifetime(Achievements.Type.PLAYED_RUNS);
        Assert.True(Chapters.PauseAndViewBuild());
        // Viewing the build and cancelling leaves the game unpaused.
        Assert.False(Managers.L.paused);
        Assert.True(Chapters.QuitAndContinue());
        Assert.Equal(CombatRoom.SceneName, SceneManager.GetActiveScene().name);
        // Quitting and continuing comes back to the same combat scene and room one.
        Assert.Equal(1, Managers.S.currentRun.currentRoom);
        Assert.True(Chapters.GiveUp());
        Assert.Equal(CombatRoom.HubScene, SceneManager.GetActiveScene().name);
        Assert.Equal(played + 1, Chapters.Lifetime(Achievements.Type.PLAYED_RUNS));
    }
}
