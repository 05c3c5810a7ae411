// The player's playthrough, in chapters, in the game's own order. Each chapter prints its heading,
// what the player does (> ...) and what the game shows or keeps, and whether it reached its end.
// Each area adds its chapters in its own file (Chapters.<Area>.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Chapters
{
    public static List<(string title, Func<bool> play)> All()
    {
        var c = new List<(string, Func<bool>)>();
        AddTitle(c);
        AddFirstRun(c);
        AddHub(c);
        AddCombat(c);
        AddRunEnd(c);
        AddMeta(c);
        c.Add(("A combat room: move, shoot, wait", FirstFight));
        c.Add(("A run's fight with its powers: the turret's owls come with the hero's attacks", Owls));
        c.Add(("A run's fight with its powers: consecutive attacks hit harder, until a move", Combo));
        return c;
    }

    static partial void AddTitle(List<(string, Func<bool>)> c);
    static partial void AddFirstRun(List<(string, Func<bool>)> c);
    static partial void AddHub(List<(string, Func<bool>)> c);
    static partial void AddCombat(List<(string, Func<bool>)> c);
    static partial void AddRunEnd(List<(string, Func<bool>)> c);
    static partial void AddMeta(List<(string, Func<bool>)> c);

    // How the player plays each room scene of a run, to its clear and its exit, by scene name: a
    // run's rooms are chosen by data, so a run's chapter plays whichever room has loaded.
    public static readonly Dictionary<string, Func<bool>> roomPlays = new Dictionary<string, Func<bool>>();

    static List<string> failures;

    // Plays one chapter; it reached its end when it returned true and no check failed.
    public static bool Run(string title, Func<bool> play)
    {
        Console.WriteLine();
        Console.WriteLine("== " + title);
        failures = new List<string>();
        bool ok;
        try { ok = play(); }
        catch (Exception e)
        {
            failures.Add(e.GetType().Name + ": " + e.Message);
            Console.WriteLine(e);
            ok = false;
        }
        ok &= failures.Count == 0;
        Console.WriteLine(ok ? "-- reached its end" : "-- FAILED: " + (failures.Count > 0 ? string.Join("; ", failures) : "did not reach its end"));
        return ok;
    }

    public static void Do(string what) => Console.WriteLine("> " + what);
    public static void Show(string what) => Console.WriteLine("  " + what);

    // A check the chapter rests on: a failed one is said, and fails the chapter.
    public static bool Check(bool condition, string what)
    {
        if (!condition)
        {
            failures?.Add(what);
            Console.WriteLine("  ! not so: " + what);
        }
        return condition;
    }

    // ---------------------------------------------------------------- the example's first fight
    public static bool FirstFight()
    {
        Game.Boot(1, CombatRoom.SceneName); // a fresh start straight into the room, as the run's first room
        var room = CombatRoom.current;
        foreach (var u in room.enemies.Prepend(room.hero))
        {
            u.OnTurnEnd.AddListener(() => Report(room, u.name + " ends its turn"));
            u.OnAttackImpact.AddListener(hit => Show($"{u.name} hits {Name(hit.target)} for {hit.totalDamage} damage{(hit.isCrit ? " (crit)" : "")}"));
            u.OnAttackMiss.AddListener(hit => Show($"{u.name} attacks {Name(hit.target)}: {hit.result}"));
        }

        bool ok = Player.WaitForHeroTurn();
        Report(room, "The hero's first turn");

        var target = new Vector2Int(3, 2);
        Player.PointAt(target);
        Do($"Move to {target}: path {string.Join(" ", room.hero.player.currentPath.Select(t => t.pos))}");
        Player.Click();
        ok &= Player.WaitForHeroTurn();

        var enemy = room.gunner;
        Player.PointAt(enemy.tile.pos);
        var hit = room.hero.attack?.entityHits.FirstOrDefault(e => e.target == (IDamageableEntity)enemy);
        Do($"Shoot {enemy.name} at {enemy.tile.pos}: {hit?.result} for {hit?.totalDamage} damage (precision {room.hero.attack?.displayedPrecision}%)");
        Player.Click();
        ok &= Player.WaitForHeroTurn();

        for (int i = 0; i < 2; i++) // the enemies act every other phase: wait until they have acted again
        {
            Do("Wait");
            Player.PressWait();
            ok &= Player.WaitForHeroTurn();
        }
        Report(room, "After the turns");
        return Check(ok, "the hero got its turn back after each action");
    }

    public static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

    // A lifetime counter that the save keeps.
    public static int Lifetime(Achievements.Type type) => Managers.S.save.lifetimeAchievements.Get(type);

    public static string Name(IDamageableEntity e) => (e as Component)?.name;

    public static void Report(CombatRoom.Handles room, string title)
    {
        string State(Unit u) => u == null || u.isDead ? $"{u?.name}: dead" : $"{u.name} {u.tile?.pos} {u.currentHealth}/{u.GetMaxHealth()} HP";
        Show($"[phase {Managers.U.currentPhase}] {title}: {string.Join(" | ", room.enemies.Prepend(room.hero).Select(State))}");
    }
}
