// The combat area's rooms of a run, each one RoomSpec of the shared room builder: waves that
// spawners fill (with a skeleton whose bones rise again), hazards with a door and darkness, the
// tide, and the World1 boss with its intro. What the scene wires (a squad's last death to the next
// wave, a pressure plate to its door, a hazard's events to its sounds, the boss intro to the room's
// start) is wired here, once. Every room's UI gets the tooltip box.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Kit;

public static partial class CombatRoom
{
    public const string SpawnsScene = "W1_Fight_Spawns", HazardsScene = "W1_Fight_Hazards", TideScene = "W1_Fight_Tide", BossScene = "W1_Boss_01";

    public static Tile TileAt(Handles h, Vector2Int p) => h.board.grid.columns[p.x].tiles[p.y];

    // Three waves: a raider and a sentry side by side on the board, then a skeleton, then a raider,
    // each brought by a spawner the turn after the wave before it is dead.
    public static RoomSpec SpawnsRoom() => new RoomSpec
    {
        scene = SpawnsScene,
        quest = GameData.waves,
        enemies = { ("Raider", GameData.raider, new Vector2Int(4, 3)), ("Sentry", GameData.sentry, new Vector2Int(5, 3)) },
        extras = h =>
        {
            var first = Squad("Wave 1");
            h.units["Raider"].transform.SetParent(first.transform, true);
            h.units["Sentry"].transform.SetParent(first.transform, true);
            var second = Squad("Wave 2", Spawner("Skeleton", GameData.skeleton, new Vector2Int(4, 4)));
            var third = Squad("Wave 3", Spawner("Raider 2", GameData.raider, new Vector2Int(5, 2)));
            first.OnLastEnemyDeath.AddListener(second.SpawnAllNextTurn);
            second.OnLastEnemyDeath.AddListener(third.SpawnAllNextTurn);
        },
    };

    static UnitSquad Squad(string name, EnemySpawner spawner = null)
    {
        var squad = Root(name).AddComponent<UnitSquad>();
        squad.isWave = true;
        spawner?.transform.SetParent(squad.transform, true);
        return squad;
    }

    static EnemySpawner Spawner(string unitName, UnitData data, Vector2Int pos)
    {
        var spawner = Root(unitName + " Spawner").AddComponent<EnemySpawner>();
        spawner.transform.position = new Vector3(pos.x, 0, pos.y);
        spawner.visuals = Child("Visuals", spawner.transform).gameObject;
        spawner.UnitPrefab = UnitPrefab(unitName, data);
        spawner.destroyAfterSpawn = true;
        return spawner;
    }

    // A unit kept as a prefab of the scene: built like the others, under the inactive prefabs root.
    static Unit UnitPrefab(string name, UnitData data)
    {
        var unit = BuildUnit(name, data, Vector2Int.zero, ai: true);
        unit.transform.SetParent(Prefab(name + " Prefab").transform, false);
        return unit;
    }

    // A sentry in darkness; rocks fall on it two turns in; embers burn whoever starts a turn on
    // them; a door opens when the hero steps on its pressure plate.
    public static readonly Vector2Int rockfallPos = new Vector2Int(4, 4), embersPos = new Vector2Int(2, 3), doorPos = new Vector2Int(1, 4), platePos = new Vector2Int(3, 1);

    public static RoomSpec HazardsRoom() => new RoomSpec
    {
        scene = HazardsScene,
        enemies = { ("Sentry", GameData.sentry, rockfallPos) },
        extras = h =>
        {
            var rockfall = Hazard("Rockfall", rockfallPos, HazardTriggerType.DelayedTrigger, damage: 2, radius: 1);
            rockfall.turnDelays = 3;
            rockfall.startActive = true;
            rockfall.hazardStartPrefabOnlyInCenterTile = true;
            var embers = Hazard("Embers", embersPos, HazardTriggerType.TriggerOnStartTurnInside, damage: 1, radius: 0);
            embers.startDangerous = true;
            TileAt(h, embersPos).tooltipTrigger.content = new List<Tooltip.Content>
                { new Tooltip.Content { title = "Embers", description = "Burns whoever starts a turn here." } };

            var darkness = Root("Darkness").AddComponent<DarknessArea>();
            darkness.transform.position = new Vector3(rockfallPos.x, 0, rockfallPos.y);
            darkness.darknessPrecisionLoss = 30;
            darkness.dissipatedDuration = 3;
            darkness.darknessVisualsPrefab = Prefab("DarknessVisuals");
            darkness.visuals = new List<GameObject>();

            var door = Root("Door").AddComponent<Door>();
            door.transform.position = new Vector3(doorPos.x, 0, doorPos.y);
            door.animator = new List<Animator> { Child("Leaf", door.transform).gameObject.AddComponent<Animator>() };
            var plate = Root("Pressure Plate").AddComponent<EventTrigger>();
            plate.transform.position = plate.tileArea.oldPosition = new Vector3(platePos.x, 0, platePos.y); // baked footprint
            plate.OnTrigger.AddListener(door.Open);
        },
    };

    static Hazard Hazard(string name, Vector2Int pos, HazardTriggerType type, int damage, int radius)
    {
        var hazard = Root(name).AddComponent<Hazard>();
        hazard.transform.position = new Vector3(pos.x, 0, pos.y);
        hazard.triggerType = type;
        hazard.doesDamage = true;
        hazard.damage = damage;
        hazard.aoeShape = AIBehavior.AOEShape.Diamond;
        hazard.aoeRadius = radius;
        hazard.oneTriggerAtATime = true;
        var sounds = hazard.gameObject.AddComponent<HazardSounds>();
        hazard.OnHazardBecomesDangerous.AddListener(sounds.OnHazardBecomesDangerous);
        hazard.OnHazardStart.AddListener(sounds.OnHazardStart);
        hazard.OnElementTouch.AddListener(sounds.OnElementTouch);
        hazard.OnElementDamage.AddListener(sounds.OnElementDamage);
        hazard.OnElementMiss.AddListener(sounds.OnElementMiss);
        return hazard;
    }

    // The portal is open from the start and the tide rises toward it each phase end; a sentry comes
    // ashore in the third phase, on a tile that sinks soon after.
    public static RoomSpec TideRoom() => new RoomSpec
    {
        scene = TideScene,
        heroPos = new Vector2Int(2, 4),
        quest = GameData.tideQuest,
        extras = h =>
        {
            h.board.survivalDuration = 5;
            var spawner = Spawner("Sentry", GameData.sentry, new Vector2Int(4, 3));
            var landing = Root("Landing").AddComponent<EventTrigger>();
            landing.transform.position = landing.tileArea.oldPosition = new Vector3(0, 0, 6); // on the portal's tile, which stays
            landing.triggerType = EventTrigger.TriggerType.Turn;
            landing.startDelay = 2;
            landing.OnTrigger.AddListener(spawner.SpawnEnemyNextTurn);
            if (h.portals.rewardSpawner == null)
            {
                h.portals.rewardSpawner = Child("RewardSpawner", h.portals.transform, new Vector3(1, 0, 4)).gameObject.AddComponent<RewardSpawner>();
            }
        },
    };

    // The boss waits for its intro, which the room's start plays.
    public static RoomSpec BossRoom() => new RoomSpec
    {
        scene = BossScene,
        quest = GameData.killBoss,
        enemies = { ("Boss", GameData.boss, new Vector2Int(5, 5)) },
        extras = h =>
        {
            h.board.bossData = GameData.bossData;
            var intro = Root("BossIntro").AddComponent<BossIntro>();
            intro.holder = intro.gameObject.AddComponent<CanvasGroup>();
            intro.bossPortrait = Child("Portrait", intro.transform).gameObject.AddComponent<Image>();
            intro.bossPortrait2 = Child("Portrait2", intro.transform).gameObject.AddComponent<Image>();
            intro.title = Child("Title", intro.transform).gameObject.AddComponent<CanvasGroup>();
            intro.nameText = Text("Name", intro.title.transform);
            intro.titleText = Text("TitleText", intro.title.transform);
            var start = Root("RoomStart").AddComponent<EventTrigger>();
            start.triggerType = EventTrigger.TriggerType.Start;
            start.OnTrigger.AddListener(intro.PlayIntro);
        },
    };

    static partial void AddCombatUI(UIManager ui)
    {
        ui.powers ??= Hidden("Powers", ui.transform);
        ui.tooltipsHolder = Child("Tooltips", ui.transform);
        var tooltip = Prefab("Tooltip").AddComponent<Tooltip>();
        tooltip.title = Text("Title", tooltip.transform);
        tooltip.description = Text("Description", tooltip.transform);
        ui.tooltipPrefab = tooltip;
    }
}
