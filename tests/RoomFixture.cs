// Starts the example's combat room afresh for a test: a clean engine, a fresh save folder, a seeded
// random generator; the room is loaded and its first frame run.
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)] // the engine is global state

public static class RoomFixture
{
    public static CombatRoom.Handles Start(int seed = 1)
    {
        EngineHost.Reset();
        var dir = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        EngineHost.persistentDataPath = dir;
        Random.InitState(seed);
        var room = CombatRoom.Load();
        EngineHost.Step();
        return room;
    }
}
