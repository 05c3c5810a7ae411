// The first run's data: the tutorial rooms (positions 1-3), the rewards and their prefabs, the powers.
using static Kit;

public static partial class GameData
{
    static partial void FillFirstRun()
    {
        boardData.freeMoveMaxMovement = 20; // once the room is clear, the hero walks freely to rewards and portals
    }
}
