// The combat area's room scenes of a run (their specs: CombatRoom.Combat.cs).
public static partial class Game
{
    static partial void RegisterCombat()
    {
        CombatRoom.Register(CombatRoom.SpawnsRoom);
        CombatRoom.Register(CombatRoom.HazardsRoom);
        CombatRoom.Register(CombatRoom.TideRoom);
        CombatRoom.Register(CombatRoom.BossRoom);
    }
}
