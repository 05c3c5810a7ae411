// One test per job that the example runs (entering the room, turns, moving, shooting, the enemies' turn): the example's combat room is started
// afresh and played through the input handlers, as a player would.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test starts a fresh combat room and drives it only through Player inputs and EngineHost
/// frames, then reads the managers' state.
/// </summary>
public class JobTests
{
    /// <summary>
    /// Compares paths as position lists, so a failing Assert.Equal shows coordinates and not Tile
    /// references.
    /// </summary>
    static List<Vector2Int> Tiles(IEnumerable<Tile> path) => path.Select(t => t.pos).ToList();

    [Fact]
    public void EnteringTheRoomSetsUpBoardUnitsQuestAndHeroTurn()
    {
        var room = RoomFixture.Start();
        Assert.True(Player.WaitForHeroTurn());
        var board = Managers.B.tiles.Select(t => t.pos).ToList();
        // 49 distinct positions, all within 0 to 6 on both axes, means the full 7 by 7 board with
        // no tile twice.
        Assert.Equal(49, board.Distinct().Count());
        Assert.All(board, p => Assert.True(p.x is >= 0 and < 7 && p.y is >= 0 and < 7));
        foreach (var u in room.enemies.Prepend(room.hero))
        {
            // The unit and its tile must point at each other.
            Assert.Same(u, u.tile.unit);
            // A tile's x matches the unit's world x and its y the world z, both truncated to
            // integers.
            Assert.Equal(new Vector2Int((int)u.transform.position.x, (int)u.transform.position.z), u.tile.pos);
            Assert.Equal(u.GetMaxHealth(), u.currentHealth);
        }
        Assert.Equal(new Vector2Int(1, 1), room.hero.tile.pos);
        // The hero and the two enemies.
        Assert.Equal(3, Managers.U.units.Count);
        Assert.Equal(Quest.ProgressCondition.KillEnemies, Managers.L.mainQuest.progressCondition);
        // Two left to kill, one for each enemy.
        Assert.Equal(2, Managers.L.mainQuest.remainingProgress);
        Assert.Equal(CombatRoom.SceneName, Managers.S.currentRun.currentLevel);
        Assert.Equal(1, Managers.U.currentPhase);
        Assert.Same(room.hero, Managers.U.playingUnit);
    }

    [Fact]
    public void TurnsGoHeroThenEnemiesThenNextPhase()
    {
        var room = RoomFixture.Start();
        var ends = new List<(string, int)>();
        foreach (var u in room.enemies.Prepend(room.hero))
            u.OnTurnEnd.AddListener(() => ends.Add((u.name, Managers.U.currentPhase)));
        Assert.True(Player.WaitForHeroTurn());
        // Two waits, each ending in the hero's next turn and a phase one higher.
        for (int phase = 1; phase <= 2; phase++)
        {
            Player.PressWait();
            Assert.True(Player.WaitForHeroTurn());
            Assert.Equal(phase + 1, Managers.U.currentPhase);
        }
        // Three units times two phases gives six turn ends.
        Assert.Equal(6, ends.Count);
        for (int phase = 1; phase <= 2; phase++)
        {
            // Splits the list by phase: entries 0 to 2 for phase 1, 3 to 5 for phase 2.
            var turns = ends.Skip(3 * (phase - 1)).Take(3).ToList();
            Assert.Equal(("Hero", phase), turns[0]);
            // The enemies are sorted by name, so their order within a phase is not asserted, only
            // that both come after the hero.
            Assert.Equal(new[] { ("Brute", phase), ("Gunner", phase) }, turns.Skip(1).OrderBy(t => t.Item1));
        }
    }

    [Fact]
    public void HoverShowsPathClickWalksItWaitStays()
    {
        var room = RoomFixture.Start();
        var hero = room.hero;
        Assert.True(Player.WaitForHeroTurn());
        var start = hero.tile;
        var target = new Vector2Int(3, 2);
        // Single throws unless exactly one reachable path ends on the target.
        var chosen = Pathfinding.WalkablePathsInRange(hero).Single(p => p.Last().pos == target);
        Player.PointAt(target);
        Assert.Equal(Tiles(chosen), Tiles(hero.player.currentPath));
        Assert.True(Managers.B.pathHighlight.gameObject.activeSelf);

        var walked = new List<Vector2Int>();
        hero.OnReachNewTile.AddListener(() => walked.Add(hero.tile.pos));
        bool ended = false;
        hero.OnTurnEnd.AddListener(() => ended = true);
        Player.Click();
        // The bound is counted in frames, 600 here; a false result fails the test instead of
        // letting it run on.
        Assert.True(EngineHost.RunUntil(() => ended, 30 * 20));
        Assert.Equal(Tiles(chosen), walked); // a path starts on the unit's own tile, which it steps onto first
        Assert.Equal(target, hero.tile.pos);
        Assert.Same(hero, hero.tile.unit);
        // The tile the hero left no longer holds it.
        Assert.Null(start.unit);

        Assert.True(Player.WaitForHeroTurn());
        // Both are reset, so the wait is checked on its own.
        ended = false;
        walked.Clear();
        Player.PressWait();
        Assert.True(EngineHost.RunUntil(() => ended, 30 * 5));
        // The turn has passed on to another unit.
        Assert.NotSame(hero, Managers.U.playingUnit);
        Assert.Empty(walked);
        Assert.Equal(target, hero.tile.pos);
    }

    [Theory]
    [InlineData(1)]  // the shot hits
    [InlineData(11)] // the shot misses
    public void AimBuildsTheHitAndTheShotAppliesIt(int seed)
    {
        var room = RoomFixture.Start(seed);
        var (hero, enemy) = (room.hero, room.gunner);
        Assert.True(Player.WaitForHeroTurn());
        Player.PointAt(enemy.tile.pos);
        // Two frames let pointing at the enemy build the attack and show the cursor.
        EngineHost.Step(2);
        var attack = hero.attack;
        // The cast makes the comparison one of interface references; Single throws unless exactly
        // one hit targets the Gunner.
        var hit = attack.entityHits.Single(h => h.target == (IDamageableEntity)enemy);
        Assert.True(hit.totalDamage > 0);
        // A displayed precision from 1 to 99 leaves both a hit and a miss possible, which the two
        // seeds cover.
        Assert.InRange(attack.displayedPrecision, 1, 99);
        Assert.True(Managers.UI.precisionCursor.activeSelf);
        Assert.Contains($"{attack.displayedPrecision}%", Managers.UI.precisionCursorText.text);

        int before = enemy.currentHealth;
        Attack fired = null;
        hero.OnAttackStart.AddListener(a => fired = a);
        bool ended = false;
        hero.OnTurnEnd.AddListener(() => ended = true);
        Player.Click();
        Assert.True(EngineHost.RunUntil(() => ended, 30 * 20));
        Assert.Same(attack, fired);
        // Health drops by the hit's total damage only when the result is Successful; otherwise it
        // is unchanged.
        Assert.Equal(hit.result == Attack.HitResult.Successful ? before - hit.totalDamage : before, enemy.currentHealth);
        // Shooting leaves the hero on its starting tile.
        Assert.Equal(new Vector2Int(1, 1), hero.tile.pos);
    }

    [Fact]
    public void EnemiesActByTheirBehavior()
    {
        var room = RoomFixture.Start();
        var (hero, brute, gunner) = (room.hero, room.brute, room.gunner);
        // Only the last telegraph of each enemy is kept, since each event overwrites its entry.
        var told = new Dictionary<Unit, UnitControllerAI.Action>();
        foreach (var e in room.enemies)
        {
            e.OnMoveNextTurn.AddListener(() => told[e] = UnitControllerAI.Action.Move);
            e.OnAttackNextTurn.AddListener(() => told[e] = UnitControllerAI.Action.Attack);
        }
        var damage = new List<int>();
        gunner.OnAttackImpact.AddListener(h => damage.Add(h.totalDamage));
        // A miss adds 0, so the list holds one entry per Gunner shot, hit or miss.
        gunner.OnAttackMiss.AddListener(h => damage.Add(0));
        Assert.True(Player.WaitForHeroTurn());
        Player.PressWait();
        Assert.True(Player.WaitForHeroTurn());

        // Phase 1 telegraphs: the melee Brute, far from the hero, will walk; the Gunner in range aims.
        Assert.Equal(UnitControllerAI.Action.Move, told[brute]);
        Assert.Equal(UnitControllerAI.Action.Attack, told[gunner]);
        // Telegraphing to move has not moved the Brute yet.
        Assert.Equal(new Vector2Int(5, 1), brute.tile.pos);
        Assert.Equal(hero.GetMaxHealth(), hero.currentHealth);
        int bruteDistance = brute.GetDistanceToHero();

        Player.PressWait();
        Assert.True(Player.WaitForHeroTurn());
        Assert.True(brute.GetDistanceToHero() < bruteDistance);
        Assert.Same(brute, brute.tile.unit);
        // Exactly one Gunner shot by the end of phase 2, and the hero's health is short by its
        // damage, which is 0 on a miss.
        Assert.Single(damage);
        Assert.Equal(hero.GetMaxHealth() - damage[0], hero.currentHealth);
    }
}
