// The combat area's room scenes of a run (their specs: CombatRoom.Combat.cs), and how the player
// plays each to its clear and leaves by its portal.
public static partial class Game
{
    static partial void RegisterCombat()
    {
        CombatRoom.Register(CombatRoom.SpawnsRoom);
        CombatRoom.Register(CombatRoom.HazardsRoom);
        CombatRoom.Register(CombatRoom.TideRoom);
        CombatRoom.Register(CombatRoom.BossRoom);
        foreach (var scene in new[] { CombatRoom.SceneName, CombatRoom.HazardsScene })
            Chapters.roomPlays[scene] = Chapters.FightAndLeave;
        Chapters.roomPlays[CombatRoom.TideScene] = Chapters.LeaveByPortal; // open from the start: out before the tide
        Chapters.roomPlays[CombatRoom.SpawnsScene] = () => Player.FightThroughWaves() && Chapters.LeaveByPortal();
        Chapters.roomPlays[CombatRoom.BossScene] = () => Chapters.BossIntroLines().Count > 0 & Chapters.FightAndLeave();
    }
}
