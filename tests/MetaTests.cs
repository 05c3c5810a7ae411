// One test per meta job (achievements, forms, bug report, cheats, the demo's end): the first fight's room (or the demo build's) started afresh and
// played through the cheat menu, the bug reporter and the keys, as a player would; the forms reach
// the local replacement of Google Forms.
using System;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;
using static Player;

public class MetaTests
{
    /// <summary>
    /// Turns the cheat menu's toggle on, which opens it.
    /// </summary>
    static void OpenCheats() => SetToggle(Managers.UI.cheatMenu.cheatToggle, true);

    [Fact]
    public void KillsRiseTheLifetimeCounterAndItsStatAndUnlockTheirAchievementOnly()
    {
        RoomFixture.Start();
        Assert.True(WaitForHeroTurn());
        OpenCheats();
        Cheat("Erase achievements"); // the Steam client keeps them across starts
        // Starting from none unlocked makes the later list hold only what this test unlocks.
        Assert.Empty(Chapters.Unlocked());
        Cheat("Kill all enemies");
        // Two kills, one for each enemy in the room.
        Assert.Equal(2, Managers.S.save.lifetimeAchievements.Get(Achievements.Type.KILL_ENEMIES));
        Assert.True(SteamUserStats.GetStat("stat_kills", out int kills));
        Assert.Equal(2, kills);
        Assert.Equal(new[] { "ACH_FIRST_KILL" }, Chapters.Unlocked());
    }

    // The Knife unlocks at DEAL_DAMAGE 500: the add that meets it shows its banner on the HUD, which fades out by itself.
    [Fact]
    public void TheAddThatMeetsAWeaponsUnlockConditionShowsItsBannerOnce()
    {
        RoomFixture.Start();
        var holder = Managers.UI.hUD.lifetimeAchievementsHolder;
        Managers.S.AddToAchievement(Achievements.Type.DEAL_DAMAGE, 499);
        // At 499 no banner is shown.
        Assert.Equal(0, holder.childCount);
        Managers.S.AddToAchievement(Achievements.Type.DEAL_DAMAGE, 1);
        // The second add goes past 500; the banner list below must still hold only one Knife
        // banner.
        Managers.S.AddToAchievement(Achievements.Type.DEAL_DAMAGE, 1);
        EngineHost.Step(30);
        Assert.Equal(new[] { "Knife" }, holder.GetComponentsInChildren<LifetimeAchievementVisuals>().Select(b => b.labelText.text));
        // Seven times 30 more frames, by which the banner is gone.
        EngineHost.Step(30 * 7);
        Assert.Equal(0, holder.childCount);
    }

    [Fact]
    public void TheHerosDeathPostsTheLevelRunAndRunDurationForms()
    {
        RoomFixture.Start();
        Assert.True(WaitForHeroTurn());
        // Counted before, so only the forms posted by this death are read.
        int before = GoogleForms.received.Count;
        var runDuration = UnityEngine.Object.FindObjectOfType<RunDurationTool>();
        OpenCheats();
        SetToggle(CheatToggle("Video controls"), true);
        Press(Managers.INPUT.Cancel);
        // With the video controls on and the menu closed by Cancel, F6 is the key pressed that
        // brings the hero's death here.
        PressKey(KeyCode.F6);
        Assert.True(FormsReceived(before + 3));
        var forms = GoogleForms.received.Skip(before).ToList();
        var a = Managers.ANALYTICS;
        var level = forms.Single(f => f.formId == "LEVEL_FORM_ID");
        // The hero's death tile (1,1), written as text.
        Assert.Equal("(1, 1)", level[a.GetDeathCoordsFieldName()]);
        Assert.Equal(CombatRoom.SceneName, level[a.GetSceneNameFieldName()]);
        Assert.Equal("Fight", level[a.GetRoomTypeFieldName()]);
        Assert.Equal("5", level[a.GetStartingHpFieldName()]);
        var run = forms.Single(f => f.formId == "RUN_FORM_ID");
        Assert.Equal("defeat", run[a.GetTagsFieldName()]);
        Assert.Equal(CombatRoom.SceneName, run[a.GetLevelNamesFieldName()]);
        Assert.Equal("1", forms.Single(f => f.formId == "YOUR_RUN_DURATION_FORM_ID")[runDuration.GetLevelsFieldName()]);
    }

    [Fact]
    public void ABugReportReachesTheFormsAndTwentyInAWeekHideTheButton()
    {
        RoomFixture.Start();
        Assert.True(Chapters.Run("bug report", Chapters.BugReport));
        var bug = Managers.UI.bugReporter;
        // Nineteen more reports, i from 1 to 19; with the one from the bug report chapter they
        // make the 20 counted below.
        for (int i = 1; i < 20; i++)
        {
            Assert.True(ClickButton("ReportBug"));
            Type(bug.description, "Report " + i);
            SetToggle(bug.GDPRCheckbox, true);
            Assert.True(ClickButton(bug.sendButton));
        }
        Assert.Equal(20, Managers.S.save.bugReportDatetimes.Count);
        Assert.False(bug.openButton.activeSelf);
    }

    [Fact]
    public void TheCheatMenuInARoomAndTheTimeToKillTestRoom()
    {
        RoomFixture.Start();
        Assert.True(Chapters.Run("cheats", Chapters.CheatsAndPlaytest));
        Assert.True(Managers.L.mainQuest.completed);
    }

    [Fact]
    public void TheDemosLastRoomOpensTheDemoEndScreenWhoseButtonsOpenTheLinks()
    {
        RoomFixture.Start();
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is captured for the chapter, and finally puts the old writer back even
        // when the chapter throws.
        Console.SetOut(output);
        bool ok;
        try { ok = Chapters.Run("demo", Chapters.DemoEnd); }
        finally { Console.SetOut(console); }
        // The captured output is the failure message.
        Assert.True(ok, output.ToString());
        Assert.Contains("OpenURL: " + GameData.buildData.storeData.steam.wishlistPath, output.ToString());
        Assert.Contains("OpenURL: " + GameData.metaData.discordServerUrl, output.ToString());
        Assert.Equal(BuildData.ContentContext.Full, Managers.S.buildData.contentContext); // the full game again
    }
}
