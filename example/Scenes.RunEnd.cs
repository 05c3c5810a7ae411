// The run's end (RunEnd): its room scenes, and the world-end cutscenes whose end goes on with the run
// (LevelManager.OnWorldCutsceneEnd: World2's first room, or the hub after the last world); how the
// player plays its rooms.

public static partial class Game
{
    static partial void RegisterRunEnd()
    {
        CombatRoom.Register(CombatRoom.MerchantRoom);
        CombatRoom.Register(CombatRoom.ChallengeRoom);
        CombatRoom.Register(CombatRoom.W2FightRoom);
        CombatRoom.Register(CombatRoom.W2BossRoom);
        Cutscene.Register("Narration_Cutscene_EndW1", t => Managers.L.OnWorldCutsceneEnd(t), "end_w1_1_the_reef_falls_silent", "end_w1_2_the_tide_carries_on");
        Cutscene.Register("Narration_Cutscene_EndW2", t => Managers.L.OnWorldCutsceneEnd(t), "end_w2_1_the_deep_is_quiet", "end_w2_2_the_shell_sails_home");
        Chapters.roomPlays[GameData.MerchantLevel] = Chapters.MerchantRoom;
        Chapters.roomPlays[GameData.ChallengeLevel] = Chapters.ClearAndLeave;
        Chapters.roomPlays[GameData.W2FightLevel] = Chapters.ClearAndLeave;
        Chapters.roomPlays[GameData.W2BossLevel] = Chapters.ClearAndLeave;
    }
}
