// The program's start: loads one combat room, runs the player loop and plays a few turns as a
// player would. The game's own log goes to stdout; after each turn the units' tiles and health.
using System;
using System.Linq;
using UnityEngine;

public static class Program
{
    public static int Main()
    {
        var room = CombatRoom.Load();
        EngineHost.Step(); // the scene loads and wakes in the first frame
        foreach (var u in room.enemies.Prepend(room.hero))
        {
            u.OnTurnEnd.AddListener(() => Report(room, u.name + " ends its turn"));
            u.OnAttackImpact.AddListener(h => Console.WriteLine($"  {u.name} hits {Name(h.target)} for {h.totalDamage} damage{(h.isCrit ? " (crit)" : "")}"));
            u.OnAttackMiss.AddListener(h => Console.WriteLine($"  {u.name} attacks {Name(h.target)}: {h.result}"));
        }

        bool ok = Player.WaitForHeroTurn();
        Report(room, "The hero's first turn");

        var target = new Vector2Int(3, 2);
        Player.PointAt(target);
        Console.WriteLine($"> Move to {target}: path {string.Join(" ", room.hero.player.currentPath.Select(t => t.pos))}");
        Player.Click();
        ok &= Player.WaitForHeroTurn();

        var enemy = room.gunner;
        Player.PointAt(enemy.tile.pos);
        var hit = room.hero.attack?.entityHits.FirstOrDefault(e => e.target == (IDamageableEntity)enemy);
        Console.WriteLine($"> Shoot {enemy.name} at {enemy.tile.pos}: {hit?.result} for {hit?.totalDamage} damage (precision {room.hero.attack?.displayedPrecision}%)");
        Player.Click();
        ok &= Player.WaitForHeroTurn();

        for (int i = 0; i < 2; i++) // the enemies act every other phase: wait until they have acted again
        {
            Console.WriteLine("> Wait");
            Player.PressWait();
            ok &= Player.WaitForHeroTurn();
        }

        Report(room, ok ? "The turns played to their end" : "The turns did not play to their end");
        return ok ? 0 : 1;
    }

    static string Name(IDamageableEntity e) => (e as Component)?.name;

    static void Report(CombatRoom.Handles room, string title)
    {
        string State(Unit u) => u == null || u.isDead ? $"{u?.name}: dead" : $"{u.name} {u.tile?.pos} {u.currentHealth}/{u.GetMaxHealth()} HP";
        Console.WriteLine($"[phase {Managers.U.currentPhase}] {title}: {string.Join(" | ", room.enemies.Prepend(room.hero).Select(State))}");
    }
}
