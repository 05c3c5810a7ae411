// The game's start as the engine does it: every scene's builder registered under its name, a clean
// engine, and the first scene loaded. Restart quits and starts the game again in the same process,
// keeping the persistent data folder, as a player who closes and reopens the game.
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Game
{
    public const string FirstScene = "SplashScreen";

    // Each area registers its scenes in its own file (Scenes.<Area>.cs).
    public static void RegisterScenes()
    {
        CombatRoom.Register(CombatRoom.FirstFight);
        RegisterTitle();
        RegisterFirstRun();
        RegisterHub();
        RegisterCombat();
        RegisterRunEnd();
        RegisterMeta();
    }

    static partial void RegisterTitle();
    static partial void RegisterFirstRun();
    static partial void RegisterHub();
    static partial void RegisterCombat();
    static partial void RegisterRunEnd();
    static partial void RegisterMeta();

    // A first boot: a fresh persistent data folder (no save yet), a seeded random generator.
    public static void Boot(int seed = 1, string firstScene = FirstScene)
    {
        var dir = Path.Combine(Path.GetTempPath(), "game-run", Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        EngineHost.persistentDataPath = dir;
        Random.InitState(seed);
        Start(firstScene);
    }

    // Quit, then start the game again: the same persistent data folder.
    public static void Restart(string firstScene = FirstScene) => Start(firstScene);

    static void Start(string firstScene)
    {
        EngineHost.Reset();
        SettingsControls.settingsApplied = false; // a new process: the game's statics start over
        RegisterScenes();
        SceneManager.LoadScene(firstScene);
        EngineHost.Step(); // the scene loads and wakes in the first frame
    }
}
