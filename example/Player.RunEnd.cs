// The run's end (RunEnd): walking the hero to a tile (a merchant, a portal), fighting a room to its
// clear, and waiting for the scene that an exit loads.
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Player
{
    // Shoots the nearest enemy when the hero's attack reaches it, else walks toward it; until the room's quest is done.
    public static bool FightToClear(int maxTurns = 30)
    {
        for (int turn = 0; turn < maxTurns; turn++)
        {
            if (Managers.L.mainQuest?.completed == true) return true;
            if (!WaitForHeroTurn()) return Managers.L.mainQuest?.completed == true;
            var hero = Managers.HERO;
            var enemy = Managers.U.enemies.Where(e => !e.isDead).OrderBy(e => Vector2Int.Distance(e.tile.pos, hero.tile.pos)).FirstOrDefault();
            if (enemy == null) continue;
            PointAt(enemy.tile.pos);
            if (hero.attack?.entityHits.Any(h => h.target == (IDamageableEntity)enemy) != true)
                PointAt(hero.tilesInWalkRange.OrderBy(t => Vector2Int.Distance(t.pos, enemy.tile.pos)).First().pos);
            Click();
        }
        return Managers.L.mainQuest?.completed == true;
    }

    // Runs frames until the scene that was active has gone and the next one has woken.
    public static bool WaitForNextScene(LevelManager left, int maxFrames = 30 * 30)
        => WaitFor(() => left == null && Object.FindObjectOfType<LevelManager>() != null, maxFrames);
}
