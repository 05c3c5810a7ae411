// The player's moves in a run's combat rooms: aiming at and shooting an enemy, walking to a tile,
// and fighting a room to its clear by shooting the nearest enemy it sees, or waiting.
using System.Linq;
using UnityEngine;

public static partial class Player
{
    public static Unit NearestEnemy() => Managers.U.enemies.Where(e => e != null && !e.isDead && e.isVisible && !e.unTargetable && e.tile != null)
        .OrderBy(e => e.GetDistanceToHero()).FirstOrDefault();

    // Aims at an enemy: the hit that the hero would make, as the precision cursor previews it.
    public static Attack.EntityHit AimAt(Unit enemy)
    {
        PointAt(enemy.tile.pos);
        EngineHost.Step(2);
        return Managers.HERO.attack?.entityHits.FirstOrDefault(h => h.target == (IDamageableEntity)enemy);
    }

    public static bool Shoot(Unit enemy)
    {
        var hit = AimAt(enemy);
        int hp = enemy.currentHealth;
        var parts = hit?.damages.Count > 1 ? $" ({string.Join(" + ", hit.damages.Select(d => $"{d.amount} {d.damageType}"))})" : "";
        Chapters.Do($"Shoot {enemy.name} at {enemy.tile.pos}: {hit?.result} for {hit?.totalDamage}{parts} (precision {Managers.HERO.attack?.displayedPrecision}%)");
        Click();
        bool ok = WaitForHeroTurn();
        Chapters.Show($"{enemy.name}: {hp} -> {(enemy == null || enemy.isDead ? "dead" : enemy.currentHealth + " HP")}");
        return ok;
    }

    public static bool WaitTurn()
    {
        Chapters.Do("Wait");
        PressWait();
        return WaitForHeroTurn();
    }

    // Shoots the nearest enemy in sight each turn, or waits for the next wave (or, out of ammo, for the
    // reload that a turn without an attack brings), until the room's quest is done (the board's free move).
    public static bool FightThroughWaves(int maxTurns = 30)
    {
        bool ok = true;
        for (int turn = 0; turn < maxTurns && ok && !Managers.B.freeMove; turn++)
        {
            var enemy = NearestEnemy();
            ok = enemy != null && !Managers.HERO.player.OutOfAmmo() ? Shoot(enemy) : WaitTurn();
            Chapters.Show($"[phase {Managers.U.currentPhase}] {Chapters.Board()}; {Managers.L.mainQuest.remainingProgress} to go");
        }
        return Managers.B.freeMove;
    }
}
