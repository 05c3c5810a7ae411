// One test per hub job (J05-J09): the hub is started as the first run leaves it and played through
// the input handlers and UI controls, as a player would.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

public class HubTests
{
    readonly ITestOutputHelper output;
    public HubTests(ITestOutputHelper output) => this.output = output;

    // The Hub as the tutorial run leaves it: one played run, the moon shards it brought.
    static CombatRoom.HubHandles StartHub(int shards = 12)
    {
        Game.Boot(1, CombatRoom.HubScene);
        var save = Managers.S.save;
        AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PLAYED_RUNS);
        save.moonShards = shards;
        SceneManager.LoadScene(CombatRoom.HubScene);
        EngineHost.Step();
        return CombatRoom.hub;
    }

    [Fact]
    public void Smoke()
    {
        var hub = StartHub();
        Assert.True(Player.WaitForHeroTurn());
        Assert.True(Player.WalkTo(CombatRoom.RunemasterTalkTile));
        var lines = Player.ReadDialogue();
        output.WriteLine(string.Join(" | ", lines));
        Assert.True(Player.WaitFor(() => Managers.UI.universalMerchant.uiPanel.state == UIPanel.State.Open));
    }
}
