// The run's end (RunEnd): its room scenes, and the world-end cutscenes whose end goes on with the run
// (LevelManager.OnWorldCutsceneEnd: World2's first room, or the hub after the last world); how the
// player plays its rooms.
using UnityEngine.UI;
using static Kit;
using EventSystem = UnityEngine.EventSystems.EventSystem;

public static partial class Game
{
    static partial void RegisterRunEnd()
    {
        CombatRoom.Register(CombatRoom.MerchantRoom);
        CombatRoom.Register(CombatRoom.ChallengeRoom);
        CombatRoom.Register(CombatRoom.W2FightRoom);
        CombatRoom.Register(CombatRoom.W2BossRoom);
        WorldEndCutscene("Narration_Cutscene_EndW1");
        WorldEndCutscene("Narration_Cutscene_EndW2");
        Chapters.roomPlays[GameData.MerchantLevel] = Chapters.MerchantRoom;
        Chapters.roomPlays[GameData.ChallengeLevel] = Chapters.ClearAndLeave;
        Chapters.roomPlays[GameData.W2FightLevel] = Chapters.ClearAndLeave;
        Chapters.roomPlays[GameData.W2BossLevel] = Chapters.ClearAndLeave;
    }

    // A cutscene scene: its LevelManager is a cutscene's (Start returns at once); holding skip fills
    // the slider, and the finish trigger hands on to OnWorldCutsceneEnd.
    static void WorldEndCutscene(string name) => Kit.Scene(name, () =>
    {
        Root("EventSystem").AddComponent<EventSystem>();
        var level = Root("LevelManager").AddComponent<LevelManager>();
        level.data = GameData.levelData;
        level.isCutscene = true;
        var ui = Root("UIManager").AddComponent<UIManager>();
        ui.transition = Hidden("Transition", ui.transform).AddComponent<Transition>();
        ui.transition.image = ui.transition.gameObject.AddComponent<Image>();
        var cutscene = Root("CutsceneManager").AddComponent<CutsceneManager>();
        cutscene.skipDuration = 1f;
        cutscene.skipSlider = Child("SkipSlider", cutscene.transform).gameObject.AddComponent<Slider>();
        cutscene.skipText = Text("SkipText", cutscene.transform);
        cutscene.finishCutsceneTrigger = Child("Finish", cutscene.transform).gameObject.AddComponent<EventTrigger>();
        cutscene.finishCutsceneTrigger.OnTrigger.AddListener(() => level.OnWorldCutsceneEnd(ui.transition));
    });
}
