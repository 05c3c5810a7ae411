// The run's end (J23 J24 J06): each started in its room with the save as the run leaves it there.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using A = Achievements.Type;

public class RunEndTests
{
    // Boots into the scene, sets the run as the rooms before it leave it, and enters the scene again.
    static void Resume(string scene, int room, Action<Save> prepare = null)
    {
        Game.Boot(1, scene);
        var save = Managers.S.save;
        save.currentRun.currentRoom = room;
        prepare?.Invoke(save);
        Managers.S.Save();
        SceneManager.LoadScene(scene);
        EngineHost.Step();
    }

    static int Lifetime(A a) => AchievementUtils.Get(Managers.S.save.lifetimeAchievements, a);

    [Fact]
    public void J23_MerchantSellsAPowerAndTheMangoForRunCoins()
    {
        Resume(GameData.MerchantLevel, 6, s => { s.currentRun.coins = 150; s.currentRun.lostHp = 3; });
        var run = Managers.S.currentRun;
        Assert.Equal(3, run.cachedMerchantItems.Count);
        Assert.True(Chapters.roomPlays[GameData.MerchantLevel]());
        Assert.Equal(2, run.cachedMerchantItems.FindAll(i => i.owned).Count);
        Assert.Equal(10, run.coins); // 150 - 90 (the power at 100 -10%) - 50 (the mango); the other power (100) stays unbought
        Assert.True(run.HasPower(run.cachedMerchantItems.Find(i => i.owned && i.power.type == Power.Type.MinorPower).power.name));
        Assert.Equal(5, Managers.HERO.currentHealth); // 2 + the mango's 2 + 1 (MangoLover)
        Assert.Same(Managers.PORTALS.singlePortal, Managers.PORTALS.enteredPortal);
    }
}
