// Starts the example's first fight afresh for a test: the game's start with a fresh save folder and
// a seeded random generator, straight into the room's scene, its first frame run.
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)] // the engine is global state

public static class RoomFixture
{
    public static CombatRoom.Handles Start(int seed = 1, string scene = CombatRoom.SceneName)
    {
        Game.Boot(seed, scene);
        return CombatRoom.current;
    }
}
