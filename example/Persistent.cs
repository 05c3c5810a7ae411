// The objects that every scene holds: SaveManager, InputManager with its layers, SoundManager,
// MusicManager, RumbleManager. The first scene that loads builds them; their own Awake keeps one of
// each across scenes (DontDestroyOnLoad); the MusicManager, which has no such Awake, sits under the SoundManager.
using UnityEngine.InputSystem;
using static Kit;

public static class Persistent
{
    public static SaveManager builtInThisScene;

    public static void Build()
    {
        var save = builtInThisScene = Root("SaveManager").AddComponent<SaveManager>();
        save.runtimeSettings = GameData.runtimeSettings;
        save.save = new Save();

        var input = Root("InputManager").AddComponent<InputManager>();
        input.data = GameData.inputData;
        input.playerInput = input.gameObject.AddComponent<PlayerInput>();
        input.playerInput.currentControlScheme = "Mouse & Keyboard";
        var go = input.gameObject;
        input.combat = go.AddComponent<InputsCombat>();
        input.dialogue = go.AddComponent<InputsDialogue>();
        input.powerSelect = go.AddComponent<InputsPowerSelect>();
        input.pause = go.AddComponent<InputsPause>();
        input.settings = go.AddComponent<InputsSettings>();
        input.merchant = go.AddComponent<InputsMerchant>();
        input.cheats = go.AddComponent<InputsCheats>();
        input.titleScreen = go.AddComponent<InputsTitleScreen>();
        input.cutscene = go.AddComponent<InputsCutscene>();
        input.uiPrompt = go.AddComponent<InputsUIPrompt>();
        input.credits = go.AddComponent<InputsCredits>();

        var sound = Root("SoundManager").AddComponent<SoundManager>();
        Root("RumbleManager").AddComponent<RumbleManager>();
        // Under the SoundManager, which keeps it across scenes (MusicManager has no DontDestroyOnLoad of its own).
        Child("MusicManager", sound.transform).gameObject.AddComponent<MusicManager>().musicData = GameData.musicData;
    }
}
