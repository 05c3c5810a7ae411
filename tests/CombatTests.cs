// One test per job of a run's combat rooms (camera and targets, waves, hazards, the tide, powers), through the same room builders
// and the player's controls (or the chapter that plays the room).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CombatTests
{
    static string Tooltips() => string.Join("/", Managers.UI.tooltipsHolder.GetComponentsInChildren<Tooltip>().Select(t => t.title.text));
    static float InShootingLine(Unit u) => u.renderers[0].material.GetFloat("_isInShootingLine");

    [Fact]
    public void TargetsCycleWithTheirTooltipAndTheCameraZoomsToItsLimit()
    {
        var room = RoomFixture.Start();
        Assert.True(Player.WaitForHeroTurn());
        Player.PressWait(); // the enemies show their next move
        Assert.True(Player.WaitForHeroTurn());
        var seen = new List<Unit>();
        for (int i = 0; i < 3; i++)
        {
            Player.Press(Managers.INPUT.NextEnemy);
            var hovered = (Unit)Managers.CONTROLS.hoveredEntity;
            Assert.Equal(hovered.tooltipTrigger.content.Select(c => c.title), Tooltips().Split('/').Where(t => t != ""));
            seen.Add(hovered);
        }
        EngineHost.Step(10); // aimed again while its highlight still fades, the target keeps it; the one left loses it
        Assert.Equal((1f, 0f), (InShootingLine(seen[2]), InShootingLine(seen[1])));
        Assert.Equal(room.enemies.OrderBy(e => e.name), seen.Take(2).OrderBy(e => e.name));
        Assert.Same(seen[0], seen[2]);
        Player.Press(Managers.INPUT.ResetToHero);
        Assert.Equal(room.hero.tile.pos, Managers.CONTROLS.hoveredPos);
        Assert.Equal("", Tooltips());

        Player.Hold(Managers.INPUT.ZoomCamera, 10, new Vector2(0, 1));
        Assert.Equal(Managers.CAM.data.zoomInMax, Managers.CAM.targetScroll);
    }

    [Fact]
    public void WavesComeBySpawnersAndBonesRise()
    {
        Game.Boot(1, CombatRoom.SpawnsScene);
        Assert.True(Chapters.Run("waves", Chapters.Waves));
        Assert.True(Managers.L.currentWave >= Managers.L.waveCount);
        Assert.True(Managers.L.mainQuest.completed);
    }

    [Fact]
    public void HazardsStrikeOnTheirTurnAndRaiseTheirElementEvents()
    {
        Game.Boot(1, CombatRoom.HazardsScene);
        var room = CombatRoom.current;
        var (hero, sentry) = (room.hero, room.units["Sentry"]);
        var events = new List<string>();
        int heroHpAtDamage = 0;
        foreach (var h in Managers.B.hazards)
        {
            h.OnHazardBecomesDangerous.AddListener(() => events.Add(h.name + " dangerous"));
            h.OnHazardStart.AddListener(() => events.Add(h.name + " start"));
            h.OnElementTouch.AddListener(() => events.Add(h.name + " touch"));
            h.OnElementDamage.AddListener(() => { events.Add(h.name + " damage"); heroHpAtDamage = hero.currentHealth; });
            h.OnElementMiss.AddListener(() => events.Add(h.name + " miss"));
        }
        Assert.True(Player.WaitForHeroTurn());
        Assert.False(CombatRoom.doorPos.ToTile().IsFree());
        Player.AimAt(sentry);
        int inDarkness = hero.attack.displayedPrecision;
        Assert.True(Player.WalkTo(CombatRoom.embersPos) && Player.WaitForHeroTurn()); // the hero's turn starts on the embers
        Assert.Equal(new[] { "Embers touch", "Embers damage" }, events);
        Assert.Equal(heroHpAtDamage - 1, hero.currentHealth);

        events.Clear();
        Assert.True(Player.WalkTo(CombatRoom.platePos) && Player.WaitForHeroTurn()); // off the embers, onto the door's plate
        Assert.Equal(new[] { "Rockfall dangerous" }, events);
        Assert.True(CombatRoom.doorPos.ToTile().IsFree());

        sentry.SetProtection(true); // a protected sentry: the rocks are blocked
        events.Clear();
        Player.PressWait();
        Assert.True(Player.WaitForHeroTurn());
        Assert.Equal(new[] { "Rockfall start", "Rockfall touch", "Rockfall miss" }, events);
        Assert.Equal(sentry.GetMaxHealth(), sentry.currentHealth);
        Assert.False(sentry.GetProtected());
        Player.AimAt(sentry); // the rocks cleared the darkness; from a tile a little nearer
        Assert.True(hero.attack.displayedPrecision - inDarkness >= 30);
    }

    [Fact]
    public void ARockfallWithNoStartPrefabHitsItsAreaOnceBeforeTheNextTurn()
    {
        Game.Boot(1, CombatRoom.HazardsScene);
        var sentry = CombatRoom.current.units["Sentry"];
        var rockfall = Managers.B.hazards.Single(h => h.name == "Rockfall");
        rockfall.hazardStartPrefabOnlyInCenterTile = false; // each tile its own impact (no start prefab)
        var events = new List<string>();
        rockfall.OnHazardStart.AddListener(() => events.Add("start"));
        rockfall.OnElementTouch.AddListener(() => events.Add("touch"));
        rockfall.OnElementDamage.AddListener(() => events.Add("damage"));
        sentry.OnTurnStart.AddListener(() => events.Add("sentry's turn"));
        Assert.True(Player.WaitForHeroTurn());
        for (int turn = 0; turn < 3; turn++) { Player.PressWait(); Assert.True(Player.WaitForHeroTurn()); }
        Assert.Equal(new[] { "start", "touch", "damage", "sentry's turn" }, events.SkipWhile(e => e != "start"));
        Assert.Equal(sentry.GetMaxHealth() - rockfall.damage, sentry.currentHealth);
    }

    [Fact]
    public void ADarknessThatDissipatesForGoodLeavesThePhaseAndActsNoMore()
    {
        Game.Boot(1, CombatRoom.HazardsScene);
        var sentry = CombatRoom.current.units["Sentry"];
        var darkness = Object.FindObjectOfType<DarknessArea>();
        darkness.dissipateDefinitely = true; // the scene's darkness, set to go for good once dissipated
        darkness.dissipatedDuration = 1; // it would come back at its next turn
        int actedAfterDestroy = 0;
        darkness.OnActivate.AddListener(() => { if (darkness == null) actedAfterDestroy++; });
        Assert.True(Player.WaitForHeroTurn());
        Player.AimAt(sentry);
        Player.Click(); // the shot goes through the darkness
        Assert.True(Player.WaitForHeroTurn());
        Assert.True(darkness == null);
        Assert.DoesNotContain(darkness, Managers.U.otherTurnEntities);
        Assert.DoesNotContain(darkness, Managers.U.otherTurnEntitiesWaitingForTurn);
        Assert.Equal(0, actedAfterDestroy);
    }

    [Fact]
    public void TheTideSinksTilesDrownsTheEnemyAndWashesTheHeroUp()
    {
        Game.Boot(1, CombatRoom.TideScene);
        Assert.True(Chapters.Run("the tide", Chapters.TheTide));
        Assert.Equal(1, Managers.S.currentRun.achievements.Get(Achievements.Type.FALL_INTO_SEA));
        Assert.True(Managers.B.grid.GetAsList().Count < 49);
    }

    [Fact]
    public void TheTideShrinksOnItsFirstStep()
    {
        Tide.speed = 0; // a new process (the engine's reset keeps the statics): no map before this one
        Game.Boot(1, CombatRoom.TideScene);
        Assert.True(Player.WaitForHeroTurn());
        Player.PressWait();
        Assert.True(Player.WaitForHeroTurn());
        Assert.True(Tide.currentRadius < Tide.startRadius);
    }

    [Fact]
    public void PowersActWhenTheirConditionIsMet()
    {
        Game.Boot(1, CombatRoom.SpawnsScene);
        Assert.True(Chapters.Run("powers", Chapters.Powers));
        Assert.Equal(3, Managers.S.currentRun.conditionalTriggers.Count + Managers.S.currentRun.conditionalBonus.Count + (Managers.S.currentRun.attackBaseDamageType == "fire" ? 1 : 0));
    }

    [Fact]
    public void AHitWithTheLinkMarkPowerMarksTheEnemy()
    {
        var room = RoomFixture.Start(); // seed 1: the shot hits
        Assert.True(Player.WaitForHeroTurn());
        Managers.S.currentRun.AddAdvancedStat(PowerEffectChangeStat.AdvancedStat.LinkMark, 1); // the run's save holds the power
        var gunner = room.gunner;
        Player.AimAt(gunner);
        Player.Click();
        Assert.True(Player.WaitForHeroTurn());
        Assert.True(gunner.currentHealth < gunner.GetMaxHealth());
        Assert.True(gunner.ai.isLinkMarked);
        Assert.Equal(new[] { gunner }, room.hero.player.linkMarkedEnemies);
    }

    [Fact]
    public void AnEnemysIceShieldCountsDownAtItsTurnStart()
    {
        var room = RoomFixture.Start();
        Assert.True(Player.WaitForHeroTurn());
        var gunner = room.gunner;
        gunner.isProtected = gunner.isIceShielded = true; // an ice shield for two turns (no FX in the example)
        gunner.iceShieldRemainingDuration = 2;
        Player.PressWait();
        Assert.True(Player.WaitForHeroTurn());
        Assert.Equal(1, gunner.iceShieldRemainingDuration);
    }

    [Fact]
    public void OwlsComeWithTheAttacksUpToTheMaximumShootWithThemAndAMoveTakesOneAway()
    {
        Game.Boot(1, CombatRoom.SpawnsScene);
        var room = CombatRoom.current;
        var (player, sentry) = (room.hero.player, room.units["Sentry"]);
        Assert.True(Player.WaitForHeroTurn());
        Managers.S.currentRun.AddAdvancedStat(PowerEffectChangeStat.AdvancedStat.MaxOwlCount, 2); // the run's save holds the turret
        var owls = new List<int>();
        foreach (var enemy in new[] { sentry, sentry, room.units["Raider"] })
        {
            Player.AimAt(enemy);
            Player.Click();
            Assert.True(Player.WaitForHeroTurn());
            owls.Add(player.spawnedOwls.Count);
        }
        Assert.Equal(new[] { 1, 2, 2 }, owls);
        Assert.True(sentry.isDead); // 5 HP: the hero's two hits of 2, then the owl's shot
        Assert.True(Player.WalkTo(room.hero.tile.pos + new Vector2Int(0, 1)) && Player.WaitForHeroTurn());
        Assert.Equal(1, player.currentOwlCount);
        Assert.Single(player.spawnedOwls);
    }

    // A boss met again, its first lines played: its intro starts at once, and a later dialogue's end
    // does not play it again.
    [Fact]
    public void ABossWithNoDialogueLeftPlaysItsIntroOnce()
    {
        Game.Boot(1, CombatRoom.BossScene);
        var lines = GameData.bossData.bossDialogue.firstEncounterDialogue;
        Managers.S.save.playedDialogues.Add(lines.name);
        Managers.S.Save();
        UnityEngine.SceneManagement.SceneManager.LoadScene(CombatRoom.BossScene);
        EngineHost.Step();
        int titles = 0;
        Object.FindObjectOfType<BossIntro>().OnTitleEnters.AddListener(() => titles++);
        Assert.True(Player.WaitForHeroTurn());
        Managers.UI.dialogueHolder.StartDialogue(lines);
        Assert.Equal(2, Player.ReadDialogue().Count);
        EngineHost.Step(30 * 5);
        Assert.Equal(1, titles);
    }

    [Fact]
    public void TheBonusGrowsOverConsecutiveAttacksAndAMoveEndsIt()
    {
        Game.Boot(1, "Tuto_Fight_Death");
        var (hero, crusher) = (CombatRoom.current.hero, CombatRoom.current.units["Crusher2"]);
        Assert.True(Player.WaitForHeroTurn());
        GameData.momentum.ActivateWithMinQuality(); // the run holds momentum
        Managers.S.cheats.enemiesDontPlay = true; // the crushers (30 HP) stay put
        var bonuses = new List<int>();
        for (int shot = 0; shot < 4; shot++)
        {
            if (shot == 3) Assert.True(Player.WalkTo(hero.tile.pos + new Vector2Int(1, 0)) && Player.WaitForHeroTurn());
            bonuses.Add(Player.AimAt(crusher).damages.Where(d => d.source == AttackUtils.DamageSource.Power).Sum(d => d.amount));
            Player.Click();
            Assert.True(Player.WaitForHeroTurn());
        }
        Assert.Equal(new[] { 0, 1, 2, 0 }, bonuses); // one per attack before it in the combo, hit or missed
    }
}
