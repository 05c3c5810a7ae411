// The first run's scenes: the narration cutscenes (one builder, varied by what ends the cutscene),
// the tutorial rooms 1-3 and the normal PowerReward level (the room builder, varied by data), and a
// minimal Hub that the Hub area's own registration replaces.
using System;
using Febucci.UI;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using static Kit;

// A cutscene scene: LevelManager (isCutscene), CutsceneManager with its skip bar, Cinematics with two
// cameras and typewriter lines, the UI's transition; the finish trigger wired to what ends it.
public static class Cutscene
{
    public class Handles
    {
        public CutsceneManager manager;
        public Cinematics cinematics;
        public Transition transition;
    }

    public static Handles current;

    public static void Register(string scene, Action<Transition> end, params string[] lines) => Kit.Scene(scene, () => Build(end, lines));

    static void Build(Action<Transition> end, string[] lines)
    {
        var h = current = new Handles();
        Root("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        var level = Root("LevelManager").AddComponent<LevelManager>();
        level.data = GameData.levelData;
        level.isCutscene = true;

        var ui = Root("UIManager").AddComponent<UIManager>();
        ui.data = GameData.feedbackData;
        h.transition = ui.transition = Hidden("Transition", ui.transform).AddComponent<Transition>();
        ui.transition.image = ui.transition.gameObject.AddComponent<Image>();
        var cursor = ui.cursorHolder = Child("Cursor", ui.transform).gameObject.AddComponent<CursorManager>();
        cursor.cursorHolder = cursor.transform;
        cursor.inCutscene = true;
        cursor.defaultCursor = Hidden("Default", cursor.transform);

        var cm = h.manager = Root("CutsceneManager").AddComponent<CutsceneManager>();
        cm.skipDuration = 2f;
        cm.skipSlider = Child("SkipSlider", cm.transform).gameObject.AddComponent<Slider>();
        cm.skipText = Text("SkipText", cm.transform);
        cm.skipText.text = "Hold to skip";
        cm.finishCutsceneTrigger = Child("FinishCutscene", cm.transform).gameObject.AddComponent<EventTrigger>();
        // A step trigger with no board under it: only the skip (or the cinematic's end) fires it.
        var transition = h.transition;
        cm.finishCutsceneTrigger.OnTrigger.AddListener(() => end(transition));

        var cin = h.cinematics = Root("Cinematics").AddComponent<Cinematics>();
        cin.canvasFades = Hidden("CanvasFades", cin.transform);
        cin.dialoguesParent = Child("Dialogues", cin.transform);
        cin.camerasParent = Child("Cameras", cin.transform);
        foreach (var line in lines)
        {
            var text = Text("Line", cin.dialoguesParent);
            text.text = line;
            text.gameObject.AddComponent<TypewriterByWord>();
        }
        for (int i = 0; i < 2; i++) Child("Camera" + i, cin.camerasParent).gameObject.AddComponent<CinemachineCamera>();
        // The last line, once shown, ends the cutscene as the skip does.
        cin.dialoguesParent.GetChild(lines.Length - 1).GetComponent<TypewriterByWord>().onTextShowed.AddListener(cm.Skip);
    }
}

public static partial class Game
{
    static partial void RegisterFirstRun()
    {
        Cutscene.Register("Narration_Cutscene_Intro_1", t => Managers.L.TransitionNewRun(t, true),
            "intro_1_the_sea_rose", "intro_2_the_shell_awoke", "intro_3_go_forth");
        Cutscene.Register("Narration_Cutscene_FirstDeath", t => t.FadeIn("Hub"),
            "first_death_1_the_shell_fell", "first_death_2_but_the_tide_returns");
        CombatRoom.Register(() => TutoFight());
        CombatRoom.Register(() => PowerRoom("Tuto_Power"));
        CombatRoom.Register(() => PowerRoom("W1_PowerReward_01"));
        CombatRoom.Register(() => new RoomSpec
        {
            scene = "Tuto_Fight_Death",
            heroPos = new Vector2Int(3, 1),
            enemies = { ("Crusher", GameData.crusher, new Vector2Int(1, 4)), ("Crusher2", GameData.crusher, new Vector2Int(5, 4)) },
        });
        Chapters.roomPlays["W1_PowerReward_01"] = () => Chapters.PowerRoom() & Chapters.LeaveByPortal(null);
        RegisterMinimalHub();
    }

    // Room 1 of the tutorial: a gunner and a tough melee shellback, the reward spawner's own list (coins, health pack,
    // moon shards), and the tutorial box queued as the room starts.
    static RoomSpec TutoFight() => new RoomSpec
    {
        scene = "Tuto_Fight_1",
        enemies = { ("Gunner", GameData.gunner, new Vector2Int(4, 4)), ("Shellback", GameData.shellback, new Vector2Int(5, 1)) },
        extras = h =>
        {
            var spawner = CombatRoom.Spawner(h);
            spawner.overrideRewards = true;
            spawner.overriddenRewards = new() { RewardSpawner.Reward.Coins, RewardSpawner.Reward.HealthPack, RewardSpawner.Reward.MoonShards };
            spawner.overriddenRewardCount = 3;
            var tuto = Root("TutorialTrigger");
            var trigger = tuto.AddComponent<EventTrigger>();
            trigger.triggerType = EventTrigger.TriggerType.Start;
            var box = tuto.AddComponent<TutorialTrigger>();
            box.data = GameData.tutoMoveAndShoot;
            trigger.OnTrigger.AddListener(box.Trigger);
        },
    };

    // A PowerReward room: no enemies; the board starts with the quest done and the power pickup spawns.
    static RoomSpec PowerRoom(string scene) => new RoomSpec { scene = scene, heroPos = new Vector2Int(3, 1), quest = GameData.noFight };

    // Only so that the first death shows the hub loaded: the board (isHub, no fight), the hero, the
    // LevelManager. The Hub area's registration replaces it.
    static void RegisterMinimalHub() => CombatRoom.Register(() => new RoomSpec
    {
        scene = "Hub",
        heroPos = new Vector2Int(3, 3),
        extras = h => (h.board.isHub, h.board.enableFight) = (true, false),
    });
}
