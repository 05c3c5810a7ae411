// The combat area's chapters: a run's combat rooms played as a player would, printing what changes
// (J14 camera, targets and tooltips; J16 spawns, waves, bones and the boss intro; J17 hazards; J18
// the tide; J19 powers in combat). roomPlays tells how each of these rooms is played to its clear
// and left by its portal, for a run whose rooms the data chooses.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public static partial class Chapters
{
    static partial void AddCombat(List<(string, Func<bool>)> c)
    {
        c.Add(("A run's fight: camera, target cycling, tooltips", CameraAndTargets));
        c.Add(("A run's fight: hazards, a door, darkness", Hazards));
        foreach (var scene in new[] { CombatRoom.SceneName, CombatRoom.SpawnsScene, CombatRoom.HazardsScene, CombatRoom.TideScene, CombatRoom.BossScene })
            roomPlays[scene] = () => Player.FightUntilClear() && LeaveByPortal();
    }

    // Enters a room scene unless the run already stands in it (the shortcut until the hub's run
    // leads there).
    public static CombatRoom.Handles Enter(string scene)
    {
        if (SceneManager.GetActiveScene().name != scene)
        {
            SceneManager.LoadScene(scene);
            EngineHost.Step();
        }
        return CombatRoom.current;
    }

    public static bool LeaveByPortal()
    {
        var portal = Managers.PORTALS.singlePortal;
        return Player.WalkTo(portal.tile.pos);
    }

    public static string Camera()
    {
        var cam = Managers.CAM;
        return $"camera rig at ({cam.camHolder.position.x:0.0}, {cam.camHolder.position.z:0.0}), turned {cam.GetOrientation():0}°, {-cam.camRef.transform.localPosition.z:0.0} away";
    }

    static string Tooltips() => string.Join(" / ", Managers.UI.tooltipsHolder.GetComponentsInChildren<Tooltip>().Select(t => $"{t.title.text}: {t.description.text}"));

    // J14: the hovered enemy cycles, the camera pans, zooms and turns, a hovered enemy shows its
    // tooltip.
    public static bool CameraAndTargets()
    {
        var room = Enter(CombatRoom.SceneName);
        bool ok = Player.WaitForHeroTurn();
        Show(Camera());
        ok &= Player.WaitTurn(); // the enemies telegraph what they do next
        Report(room, "The enemies have shown their next move");

        var seen = new List<Unit>();
        for (int i = 0; i < 3; i++)
        {
            Do("Next enemy");
            Player.Press(Managers.INPUT.NextEnemy);
            var hovered = Managers.CONTROLS.hoveredEntity as Unit;
            var hit = Managers.HERO.attack?.entityHits.FirstOrDefault(h => h.target == (IDamageableEntity)hovered);
            Show($"hovered: {hovered?.name} at {hovered?.tile.pos}, previewed hit {hit?.result} for {hit?.totalDamage} at {Managers.HERO.attack?.displayedPrecision}%; tooltip: {Tooltips()}");
            Check(Tooltips().Contains("Attacks next turn") == hovered.tooltipTrigger.content.Any(), "a hovered enemy shows its tooltip");
            seen.Add(hovered);
        }
        Check(seen[0] != seen[1] && seen[2] == seen[0], "next enemy cycles through both enemies and comes back");
        Do("Previous enemy");
        Player.Press(Managers.INPUT.PreviousEnemy);
        Show($"hovered: {(Managers.CONTROLS.hoveredEntity as Unit)?.name}");
        Check(Managers.CONTROLS.hoveredEntity == (ITargetableEntity)seen[1], "previous enemy goes back one");
        Do("Reset to the hero");
        Player.Press(Managers.INPUT.ResetToHero);
        Show($"hovered tile {Managers.CONTROLS.hoveredPos}, tooltip: '{Tooltips()}'");
        Check(Managers.CONTROLS.hoveredPos == room.hero.tile.pos && Tooltips() == "", "reset puts the cursor back on the hero, the tooltip goes");

        var before = Managers.CAM.camHolder.position;
        Do("Pan the camera to the right");
        Player.Hold(Managers.INPUT.PanCamera, 20, new Vector2(1, 0));
        Show(Camera());
        Check(Managers.CAM.camHolder.position != before, "panning moves the rig");
        float distance = -Managers.CAM.camRef.transform.localPosition.z;
        Do("Zoom in: ten wheel notches, more than the camera allows");
        Player.Hold(Managers.INPUT.ZoomCamera, 10, new Vector2(0, 1));
        EngineHost.Step(20);
        Show(Camera() + $" (zoom {Managers.CAM.targetScroll} of at most {Managers.CAM.data.zoomInMax})");
        Check(-Managers.CAM.camRef.transform.localPosition.z < distance && Managers.CAM.targetScroll == Managers.CAM.data.zoomInMax, "zooming brings the camera closer, up to its limit");
        Do("Turn the camera a quarter turn");
        Player.Hold(Managers.INPUT.OrientCamera, 2, 1f);
        EngineHost.Step(30);
        Show(Camera());
        Check(Mathf.Abs(Mathf.RoundToInt(Mathf.DeltaAngle(0, Managers.CAM.GetOrientation()))) == 90, "the camera turned a quarter");
        return Check(ok, "the hero got its turn back after each action");
    }

    static string Hp(Unit u) => u == null || u.isDead ? "dead" : $"{u.currentHealth}/{u.GetMaxHealth()} HP";

    // J17: a delayed hazard turns dangerous a turn before it strikes the sentry in its area (and
    // the darkness there); embers burn the hero who starts a turn on them; a door blocks the way
    // until its plate is stepped on; the darkness lowers the previewed precision.
    public static bool Hazards()
    {
        var room = Enter(CombatRoom.HazardsScene);
        var (hero, sentry) = (room.hero, room.units["Sentry"]);
        var events = new List<string>();
        foreach (var hazard in Managers.B.hazards)
        {
            void Told(string what)
            {
                events.Add($"{hazard.name}: {what}");
                Show($"[phase {Managers.U.currentPhase}] {hazard.name} {what}; Hero {Hp(hero)}, {sentry.name} {Hp(sentry)}");
            }
            hazard.OnHazardBecomesDangerous.AddListener(() => Told("turns dangerous"));
            hazard.OnHazardStart.AddListener(() => Told("strikes"));
            hazard.OnElementTouch.AddListener(() => Told("touches"));
            hazard.OnElementDamage.AddListener(() => Told("damages"));
            hazard.OnElementMiss.AddListener(() => Told("is blocked"));
        }
        bool ok = Player.WaitForHeroTurn();
        Report(room, "The hero's first turn");

        Do($"Point at the embers at {CombatRoom.embersPos}");
        Player.PointAt(CombatRoom.embersPos);
        Show($"tooltip: {Tooltips()}");
        Check(Tooltips().StartsWith("Embers"), "the embers tile shows its tooltip");

        var door = CombatRoom.doorPos.ToTile();
        Do($"Click the closed door at {CombatRoom.doorPos}");
        Player.PointAt(CombatRoom.doorPos);
        Player.Click();
        EngineHost.Step(10);
        Show($"the hero stays at {hero.tile.pos}: the door is {(door.door.open ? "open" : "closed")}, free to walk: {door.IsFree()}");
        Check(hero.tile.pos == room.spec.heroPos && !door.IsFree(), "a closed door blocks the way");

        var dark = Player.AimAt(sentry);
        int darkPrecision = hero.attack.displayedPrecision;
        Show($"aiming at {sentry.name} in the darkness at {sentry.tile.pos}: {dark?.result}, precision {darkPrecision}%");

        ok &= Player.WalkTo(CombatRoom.platePos);
        Show($"the door is {(door.door.open ? "open" : "closed")}, free to walk: {door.IsFree()}");
        Check(door.door.open && door.IsFree(), "the pressure plate opened the door");

        ok &= Player.WalkTo(CombatRoom.embersPos);
        Report(room, "The hero's next turn, on the embers");
        Check(events.Contains("Embers: touches") && events.Contains("Embers: damages"), "the embers burn the hero who starts a turn on them");

        int sentryHp = sentry.currentHealth;
        ok &= Player.WalkTo(CombatRoom.doorPos);
        Show($"through the door: the hero stands at {hero.tile.pos}; {sentry.name}: {sentryHp} -> {Hp(sentry)}");
        Check(hero.tile.pos == CombatRoom.doorPos, "the open door lets the hero through");
        Check(events.IndexOf("Rockfall: turns dangerous") < events.IndexOf("Rockfall: strikes") && events.Contains("Rockfall: damages"), "the rockfall turns dangerous a turn before it strikes the sentry");
        Check(sentry.isDead || sentry.currentHealth == sentryHp - 2, "the rockfall took 2 HP");

        if (!sentry.isDead)
        {
            Player.AimAt(sentry);
            Show($"aiming at {sentry.name} after the rocks cleared the darkness: precision {hero.attack.displayedPrecision}%");
            Check(hero.attack.displayedPrecision > darkPrecision, "the darkness lowered the precision");
        }
        ok &= Player.FightUntilClear() && LeaveByPortal();
        return Check(ok, "the room was cleared and left");
    }
}
