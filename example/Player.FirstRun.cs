// The fight-play helpers that every room's play reuses: fight until the room is clear (or the hero
// falls), and step on a tile (a pickup, a portal), as a player does with the mouse.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public static partial class Player
{
    public static bool HeroDead => Managers.HERO == null || Managers.HERO.isDead || Managers.HERO.currentHealth <= 0;
    public static bool RoomClear => Managers.B.freeMove; // the room's quest is done: the board lets the hero walk freely

    // Each hero turn: points at an enemy it can hit and clicks; else moves toward the nearest one
    // (or waits, as between waves); a tutorial box that opens is read and closed with OK. Ends when
    // the room's quest is done or the hero dies; true when it came to that end.
    public static bool FightUntilClear(int maxTurns = 60)
    {
        for (int turn = 0; turn < maxTurns; turn++)
        {
            if (!WaitFor(() => HeroAwaitsInput || RoomClear || HeroDead || Managers.UI.tutorialBox?.open == true, 30 * 120)) return false;
            if (Managers.UI.tutorialBox?.open == true) ClickButton(Managers.UI.tutorialBox.okButton.GetComponent<UnityEngine.UI.Button>()); // read, then OK
            if (RoomClear || HeroDead) return true;
            EngineHost.Step(15);
            var hero = Managers.HERO;
            var targets = Managers.U.visibleEnemies.Where(e => !e.isDead).OrderBy(e => hero.DistanceTo(e.tile)).ToList();
            var target = targets.FirstOrDefault(CanHit);
            if (target != null) Click();
            else
            {
                var goal = targets.FirstOrDefault() ?? Managers.U.enemies.OrderBy(e => hero.DistanceTo(e.tile)).FirstOrDefault();
                var step = goal == null ? null : StepToward(goal.tile.pos);
                if (step == null) PressWait();
                else
                {
                    PointAt(step.pos);
                    Click();
                }
            }
            if (HeroAwaitsInput && !RoomClear) PressWait(); // the click did not take: pass the turn
        }
        return RoomClear || HeroDead;
    }

    // Points at the enemy; true when the hero's aim there would hit it (not blocked, some precision).
    static bool CanHit(Unit enemy)
    {
        if (Managers.CONTROLS.hoveredPos == enemy.tile.pos) PointAt(Managers.HERO.tile.pos); // hover again: aim anew
        PointAt(enemy.tile.pos);
        var attack = Managers.HERO.attack;
        return attack != null && attack.displayedPrecision > 0
            && attack.entityHits.Any(h => h.target == (IDamageableEntity)enemy && h.result != Attack.HitResult.Blocked);
    }

    // The free tile in the hero's walk range closest to the goal, if it is closer than the hero is.
    static Tile StepToward(Vector2Int goal)
    {
        var hero = Managers.HERO;
        var best = hero.tilesInWalkRange?.Where(t => t.IsInRange()).OrderBy(t => Vector2Int.Distance(t.pos, goal)).FirstOrDefault();
        return best != null && Vector2Int.Distance(best.pos, goal) < Vector2Int.Distance(hero.tile.pos, goal) ? best : null;
    }

    static bool CanMove => !HeroDead && Managers.INPUT.TopLayer() == Managers.INPUT.combat && Managers.HERO.cachedPath.Count == 0
        && (HeroAwaitsInput || Managers.B.freeMove);

    // Walks the hero onto the tile (pointing and clicking, several moves if it is far); true once it
    // stands there.
    public static bool StepOn(Vector2Int tile, int maxMoves = 6)
    {
        var hero = Managers.HERO; // the room's hero, even once a portal it stepped on has left the room
        for (int i = 0; i < maxMoves && hero.tile.pos != tile; i++)
        {
            if (!WaitFor(() => CanMove)) return false;
            EngineHost.Step(15);
            var step = tile.ToTile().IsInRange() ? tile.ToTile() : StepToward(tile);
            if (step == null) return false;
            if (Managers.CONTROLS.hoveredPos == step.pos) PointAt(Managers.HERO.tile.pos);
            PointAt(step.pos);
            Click();
            WaitFor(() => hero.cachedPath.Count == 0);
        }
        EngineHost.Step(15);
        return hero.tile.pos == tile;
    }

    // The pointer moves onto a UI element: what the EventSystem tells it (pointer enter) and the
    // mouse-enter message that Unity sends to what is under the mouse.
    public static void PointAtUI(Component target)
    {
        foreach (var h in target.GetComponentsInChildren<IPointerEnterHandler>()) h.OnPointerEnter(new PointerEventData(EventSystem.current));
        target.gameObject.SendMessage("OnMouseEnter", null, SendMessageOptions.DontRequireReceiver);
        EngineHost.Step();
    }

    // Every pickup lying on the board (landed: its step trigger is on its tile), nearest first.
    public static List<EventTrigger> Pickups() => Object.FindObjectsOfType<EventTrigger>()
        .Where(t => t.active && t.tiles.FirstOrDefault()?.triggers.Contains(t) == true
            && (t.GetComponent<CoinReward>() || t.GetComponent<HealthPackReward>() || t.GetComponent<MoonShardReward>() || t.GetComponent<PowerReward>()))
        .OrderBy(t => Managers.HERO.DistanceTo(t.tiles.FirstOrDefault())).ToList();
}
