/*
 * Binds the settings panel's controls to Managers.S.settingSave and to the engine. Each setting
 * has a Save method, which the control calls with the new value; it writes the value into the save
 * object and at once calls the matching Apply. Each also has a Load method that puts the saved
 * value back into its UIPanelItem, and a static Apply that reads only the save object, so
 * ApplyAllSettings can run without an instance. InitAllSettings builds the resolution and display
 * option lists and should run before LoadAllSettings picks indices in them. Save methods change
 * the object in memory only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Localization;

public class SettingsControls : MonoBehaviour
{
    /// <summary>
    /// Preview sound requested when the SFX slider changes.
    /// </summary>
    public EventReference sfxExample;
    [HorizontalGroup("Main Screen")]
    public LocalizedString mainScreenDropdownLabel;

    public bool editState;


    #region Visuals
    [FoldoutGroup("References/Panels/Visuals"), Required, ChildGameObjectsOnly]
    public SettingsVisuals visuals;

    [FoldoutGroup("References/Panels/Visuals/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem fullscreen;
    [FoldoutGroup("References/Panels/Visuals/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem maxFramerate;
    [FoldoutGroup("References/Panels/Visuals/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem screenshake;
    [FoldoutGroup("References/Panels/Visuals/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem resolution;
    [FoldoutGroup("References/Panels/Visuals/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem quality;
    [FoldoutGroup("References/Panels/Visuals/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem mainScreen;
    [FoldoutGroup("References/Panels/Visuals/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem vSync;
    /// <summary>
    /// Reads the live engine value, which can differ from the saved vSync flag until ApplyVSync has
    /// run.
    /// </summary>
    public int vsyncCount => QualitySettings.vSyncCount;
    #endregion

    #region Audio
    [FoldoutGroup("References/Panels/Audio/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem generalVolume;
    [FoldoutGroup("References/Panels/Audio/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem musicVolume;
    [FoldoutGroup("References/Panels/Audio/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem sfxVolume;
    [FoldoutGroup("References/Panels/Audio/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem dialogueVolume;
    [FoldoutGroup("References/Panels/Audio/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem ambientVolume;
    [FoldoutGroup("References/Panels/Audio/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem interfaceVolume;
    [FoldoutGroup("References/Panels/Audio/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem mono;

    [FoldoutGroup("State")]
    public EventReference currentVolumeExample;
    [FoldoutGroup("State")]
    public float volumeExampleCooldown = -1;
    #endregion

    #region Controls
    [FoldoutGroup("References/Panels/Controls/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem easyMode;
    [FoldoutGroup("References/Panels/Controls/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem assistedAim;
    [FoldoutGroup("References/Panels/Controls/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem camOrientReset;
    [FoldoutGroup("References/Panels/Controls/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem lockCursor;
    [FoldoutGroup("References/Panels/Controls/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem keepMovingOnHoldDirection;
    [FoldoutGroup("References/Panels/Controls/Panel"), Required, ChildGameObjectsOnly]
    public UIPanelItem rumble;
    #endregion

    public void Update()
    {
        // Runs every frame so the preview timer counts down even while no slider moves.
        UpdateVolumeExample();
    }

    #region General
    /// <summary>
    /// Static, so it is shared by every instance; ApplyAllSettings sets it when it finishes.
    /// </summary>
    public static bool settingsApplied;

    public void PersistSettingsSave()
    {
        Managers.S.SaveSettings();
    }

    public void InitAllSettings()
    {
        // Both option lists depend on the current hardware, so they are built here before any
        // saved index is selected.
        InitResolution();
        InitMainScreen();
    }

    /// <summary>
    /// Only updates the controls from the save; nothing here calls an Apply method.
    /// </summary>
    public void LoadAllSettings()
    {
        //VISUALS
        LoadFullscreen();
        LoadMaxFramerate();
        LoadScreenshake();
        LoadResolution();
        LoadQuality();
        LoadMainScreen();
        LoadVSync();

        //AUDIO
        LoadGeneralVolume();
        LoadMusicVolume();
        LoadSFXVolume();
        LoadDialogueVolume();
        LoadAmbientVolume();
        LoadInterfaceVolume();
        LoadMono();

        //CONTROLS
        LoadEasyMode();
        LoadAssistedAim();
        LoadRumble();
        LoadCamOrientReset();
        LoadLockCursor();
        LoadKeepMovingOnHoldDirection();
    }

    public static void ApplyAllSettings()
    {
        // After the first full apply, later calls return at once unless settingsApplied is set
        // back to false.
        if (settingsApplied)
        {
            return;
        }

        //VISUALS
        ApplyFullscreen();
        ApplyMaxFramerate();
        ApplyScreenshake();
        ApplyResolution();
        ApplyQuality();
        ApplyMainScreen();
        ApplyVSync();

        //AUDIO
        ApplyGeneralVolume();
        ApplyMusicVolume();
        ApplySFXVolume();
        ApplyDialogueVolume();
        ApplyAmbientVolume();
        ApplyInterfaceVolume();
        ApplyMono();

        //CONTROLS
        ApplyEasyMode();
        ApplyAssistedAim();
        ApplyRumble();
        ApplyCamOrientReset();
        ApplyLockCursor();
        ApplyKeepMovingOnHoldDirection();

        settingsApplied = true;
    }

    public void ResetAllSettings()
    {
        // The controls are then refreshed from whatever Managers.S.settingSave holds after
        // DeleteSettings.
        Managers.S.DeleteSettings();
        LoadAllSettings();
    }

    public void ResetVisuals()
    {
        // Replaces one section with a default-constructed object and refreshes every control from
        // the save. These reset methods call no Apply method and no SaveSettings.
        Managers.S.settingSave.visuals = new();
        LoadAllSettings();
    }

    public void ResetAudio()
    {
        Managers.S.settingSave.audio = new();
        LoadAllSettings();
    }

    public void ResetGameplay()
    {
        Managers.S.settingSave.gameplay = new();
        LoadAllSettings();
    }

    public void ResetControls()
    {
        Managers.S.settingSave.controls = new();
        LoadAllSettings();
    }

    public void DeleteAllData()
    {
        Managers.S.DeleteSave();
        // The true argument lets FindObjectOfType find an inactive Transition; if none exists, the
        // fade is skipped.
        FindObjectOfType<Transition>(true)?.FadeIn("MenuTitle");
    }
    #endregion

    #region Visuals

    #region Fullscreen
    public void SaveFullscreen(bool b)
    {
        Managers.S.settingSave.visuals.fullscreen = b;
        // The new flag takes effect through Screen.SetResolution, together with the saved
        // resolution.
        ApplyFullscreen();
    }

    public void LoadFullscreen()
    {
        fullscreen.SetToggleValue(Managers.S.settingSave.visuals.fullscreen);
    }

    public static void ApplyFullscreen()
    {
        // ApplyResolution makes the same call, so applying either one sets both the saved
        // resolution and the fullscreen flag.
        Screen.SetResolution(Managers.S.settingSave.visuals.resolution.x, Managers.S.settingSave.visuals.resolution.y, Managers.S.settingSave.visuals.fullscreen);
    }
    #endregion

    #region Max Framerate
    public void SaveMaxFramerate(int i)
    {
        Managers.S.settingSave.visuals.maxFramerate = i;
        ApplyMaxFramerate();
    }

    public void LoadMaxFramerate()
    {
        maxFramerate.SetDropdownValue(Managers.S.settingSave.visuals.maxFramerate);
    }

    public static void ApplyMaxFramerate()
    {
        // The saved value is the rate itself: the maxFramerate dropdown converts its index to
        // the listed value (UIPanelItem.convertValueToInt).
        Application.targetFrameRate = Managers.S.settingSave.visuals.maxFramerate;
    }
    #endregion

    #region Screenshake
    public void SaveScreenshake(float f)
    {
        Managers.S.settingSave.visuals.screenshake = f;
        ApplyScreenshake();
    }

    public void LoadScreenshake()
    {
        screenshake.SetSliderValue(Managers.S.settingSave.visuals.screenshake);
    }

    public static void ApplyScreenshake()
    {

    }
    #endregion

    #region Resolution
    /// <summary>
    /// Each read builds a new list, kept to sizes no wider and no taller than the main display. On
    /// a 1920x1080 monitor it holds the first four entries, because 1920x1200 is too tall. Dropdown
    /// indices refer to this filtered list.
    /// </summary>
    public static List<Vector2Int> resolutions => new List<Vector2Int>() {
        new (1366, 768),
        new (1440, 900),
        new (1600, 900),
        new (1920, 1080),
        new (1920, 1200),
        new (2560, 1080),
        new (2560, 1440),
        new (2560, 1600),
        new (3440, 1440),
        new (3840, 2160),
    }.Where(v2i => v2i.x <= Display.main.systemWidth && v2i.y <= Display.main.systemHeight).ToList();

    public void InitResolution()
    {
        // Labels follow the list order, for example "1920x1080", so dropdown index i matches
        // resolutions[i].
        resolution.SetValues(resolutions.Select<Vector2Int, string>(v2i => $"{v2i.x}x{v2i.y}").ToList());
    }

    public void SaveResolution(int i)
    {
        // The list is rebuilt here, so the index must come from labels made for the same display
        // size.
        Managers.S.settingSave.visuals.resolution = resolutions[i];
        ApplyResolution();
    }

    public void LoadResolution()
    {
        // Vector2Int compares by value, so IndexOf finds the saved size by its width and height.
        resolution.SetDropdownValue(resolutions.IndexOf(Managers.S.settingSave.visuals.resolution));
    }

    public static void ApplyResolution()
    {
        Screen.SetResolution(Managers.S.settingSave.visuals.resolution.x, Managers.S.settingSave.visuals.resolution.y, Managers.S.settingSave.visuals.fullscreen);
    }
    #endregion

    #region Quality
    public void SaveQuality(int i)
    {
        Managers.S.settingSave.visuals.quality = i;
        ApplyQuality();
    }

    public void LoadQuality()
    {
        quality.SetDropdownValue(Managers.S.settingSave.visuals.quality);
    }

    public static void ApplyQuality()
    {
        // The saved value is an index into the quality levels in the project's Quality settings.
        QualitySettings.SetQualityLevel(Managers.S.settingSave.visuals.quality);
    }
    #endregion

    #region Main Screen
    /// <summary>
    /// Filled by GetDisplayLayout, either in InitMainScreen or in ApplyMainScreen when the list is
    /// empty. It is static so ApplyMainScreen can use it without an instance.
    /// </summary>
    public static List<DisplayInfo> screens = new List<DisplayInfo>();

    public void InitMainScreen()
    {
        Screen.GetDisplayLayout(screens);
        // Each number is shown as i+1 through the localized label.
        mainScreen.SetValues(this.Numbers(screens.Count).Select<int, string>(i => mainScreenDropdownLabel.GetLocalizedString().Format(i+1)).ToList());
    }

    public void SaveMainScreen(int i)
    {
        Managers.S.settingSave.visuals.mainScreen = i;
        // Moves the window at once to the newly chosen display.
        ApplyMainScreen();
    }

    public void LoadMainScreen()
    {
        mainScreen.SetDropdownValue(Managers.S.settingSave.visuals.mainScreen);
    }

    public static void ApplyMainScreen()
    {
        // Covers a static call made before InitMainScreen has filled the list.
        if (screens == null || screens.Count == 0)
        {
            Screen.GetDisplayLayout(screens);
        }

        // The saved value is the dropdown index, used directly as an index into screens.
        DisplayInfo display = screens[Managers.S.settingSave.visuals.mainScreen];
        // The window is placed at the centre of the chosen display: its top-left is offset by half
        // the leftover space.
        Vector2Int position = new Vector2Int((display.width - Screen.width) / 2, (display.height - Screen.height) / 2);
        // With a 2560x1440 display and a 1920x1080 window, the window goes to (320, 180) on that
        // display.
        Screen.MoveMainWindowTo(ref display, position);
    }
    #endregion

    #region vSync
    public void SaveVSync(bool b)
    {
        Managers.S.settingSave.visuals.vSync = b;
        ApplyVSync();
    }

    public void LoadVSync()
    {
        vSync.SetToggleValue(Managers.S.settingSave.visuals.vSync);
    }

    public static void ApplyVSync()
    {
        // Unity ignores targetFrameRate while vSyncCount is above 0, so the max framerate only
        // applies with vSync off.
        QualitySettings.vSyncCount = Managers.S.settingSave.visuals.vSync ? 1 : 0;
    }
    #endregion
    #endregion

    #region Audio
    #region General
    public void SaveGeneralVolume(float f)
    {
        Managers.S.settingSave.audio.generalVolume = f;
        ApplyGeneralVolume();
    }

    public void LoadGeneralVolume()
    {
        generalVolume.SetSliderValue(Managers.S.settingSave.audio.generalVolume);
    }

    public static void ApplyGeneralVolume()
    {
        // The saved slider value is passed on unchanged; each audio Apply below does the same for
        // its own channel.
        SoundUtils.SetGeneralVolume(Managers.S.settingSave.audio.generalVolume);
    }
    #endregion

    #region Music
    public void SaveMusicVolume(float f)
    {
        Managers.S.settingSave.audio.musicVolume = f;
        ApplyMusicVolume();
    }

    public void LoadMusicVolume()
    {
        musicVolume.SetSliderValue(Managers.S.settingSave.audio.musicVolume);
    }

    public static void ApplyMusicVolume()
    {
        SoundUtils.SetMusicVolume(Managers.S.settingSave.audio.musicVolume);
    }
    #endregion

    #region SFX
    public void SaveSFXVolume(float f)
    {
        Managers.S.settingSave.audio.sfxVolume = f;
        ApplySFXVolume();
        // SFX is the only volume that requests a preview; UpdateVolumeExample plays the request
        // later.
        RequestVolumeExample(sfxExample);
    }

    public void LoadSFXVolume()
    {
        sfxVolume.SetSliderValue(Managers.S.settingSave.audio.sfxVolume);
    }

    public static void ApplySFXVolume()
    {
        SoundUtils.SetSFXVolume(Managers.S.settingSave.audio.sfxVolume);
    }
    #endregion

    #region Dialogue
    public void SaveDialogueVolume(float f)
    {
        Managers.S.settingSave.audio.dialogueVolume = f;
        ApplyDialogueVolume();
    }

    public void LoadDialogueVolume()
    {
        dialogueVolume.SetSliderValue(Managers.S.settingSave.audio.dialogueVolume);
    }

    public static void ApplyDialogueVolume()
    {
        SoundUtils.SetDialogueVolume(Managers.S.settingSave.audio.dialogueVolume);
    }
    #endregion

    #region Ambient
    public void SaveAmbientVolume(float f)
    {
        Managers.S.settingSave.audio.ambientVolume = f;
        ApplyAmbientVolume();
    }

    public void LoadAmbientVolume()
    {
        ambientVolume.SetSliderValue(Managers.S.settingSave.audio.ambientVolume);
    }

    public static void ApplyAmbientVolume()
    {
        SoundUtils.SetAmbientVolume(Managers.S.settingSave.audio.ambientVolume);
    }
    #endregion

    #region Interface
    public void SaveInterfaceVolume(float f)
    {
        Managers.S.settingSave.audio.interfaceVolume = f;
        ApplyInterfaceVolume();
    }

    public void LoadInterfaceVolume()
    {
        interfaceVolume.SetSliderValue(Managers.S.settingSave.audio.interfaceVolume);
    }

    public static void ApplyInterfaceVolume()
    {
        SoundUtils.SetInterfaceVolume(Managers.S.settingSave.audio.interfaceVolume);
    }
    #endregion

    #region Mono
    public void SaveMono(bool b)
    {
        Managers.S.settingSave.audio.mono = b;
        ApplyMono();
    }

    public void LoadMono()
    {
        mono.SetToggleValue(Managers.S.settingSave.audio.mono);
    }

    public static void ApplyMono()
    {
        SoundUtils.SetMono(Managers.S.settingSave.audio.mono);
    }
    #endregion

    public void RequestVolumeExample(EventReference example)
    {
        // Each call restarts the 0.1 s timer, so a slider being dragged keeps postponing the
        // preview.
        volumeExampleCooldown = 0.1f;
        currentVolumeExample = example;
    }

    public void UpdateVolumeExample()
    {
        if (volumeExampleCooldown < 0)
        {
            return;
        }

        // At 60 fps the timer runs out after about six frames. Once it is below zero, the early
        // return above stops further counting, so each request plays at most once.
        volumeExampleCooldown -= Time.deltaTime;

        // If the visuals panel's state is Open when the timer runs out, the pending preview is
        // dropped, not retried.
        if (volumeExampleCooldown < 0 && visuals.uiPanel.state != UIPanel.State.Open)
        {
            SoundUtils.OneShot(currentVolumeExample);
        }
    }
    #endregion

    #region Controls
    public void GoToLanguageSelectScene()
    {
        // SaveSettings runs before Application.Quit, so the cleared locale is part of that save.
        // DisableInputs blocks the panel for 0.25 s meanwhile.
        Managers.S.settingSave.gameplay.locale = null;
        visuals.uiPanel.DisableInputs(0.25f);
        Managers.S.SaveSettings();
        Application.Quit();
    }
    #region Easy Mode
    public void SaveEasyMode(bool b)
    {
        // Gameplay options are stored in settingSave.gameplay even though the panel groups them
        // under Controls.
        Managers.S.settingSave.gameplay.easyMode = b;
        ApplyEasyMode();
    }

    public void LoadEasyMode()
    {
        easyMode.SetToggleValue(Managers.S.settingSave.gameplay.easyMode);
    }

    public static void ApplyEasyMode()
    {
    }
    #endregion

    #region Assisted Aiming
    public void SaveAssistedAim(bool b)
    {
        Managers.S.settingSave.gameplay.assistedAim = b;
        ApplyAssistedAim();
    }

    public void LoadAssistedAim()
    {
        assistedAim.SetToggleValue(Managers.S.settingSave.gameplay.assistedAim);
    }

    public static void ApplyAssistedAim()
    {

    }
    #endregion

    #region Rumble
    public void SaveRumble(float f)
    {
        // The rumble value comes from a slider and is kept as a float.
        Managers.S.settingSave.gameplay.rumble = f;
        ApplyRumble();
    }

    public void LoadRumble()
    {
        rumble.SetSliderValue(Managers.S.settingSave.gameplay.rumble);
    }

    public static void ApplyRumble()
    {

    }
    #endregion

    #region Cam Orient Reset
    public void SaveCamOrientReset(int i)
    {
        // The dropdown index is stored as the setting itself.
        Managers.S.settingSave.gameplay.camOrientReset = i;
        ApplyCamOrientReset();
    }

    public void LoadCamOrientReset()
    {
        camOrientReset.SetDropdownValue(Managers.S.settingSave.gameplay.camOrientReset);
    }

    public static void ApplyCamOrientReset()
    {

    }
    #endregion

    #region Lock Cursor
    public void SaveLockCursor(bool b)
    {
        Managers.S.settingSave.gameplay.lockCursor = b;
        ApplyLockCursor();
    }

    public void LoadLockCursor()
    {
        lockCursor.SetToggleValue(Managers.S.settingSave.gameplay.lockCursor);
    }

    public static void ApplyLockCursor()
    {

    }
    #endregion

    #region Keep Moving On Hold Direction
    public void SaveKeepMovingOnHoldDirection(bool b)
    {
        // Like the other gameplay options, the value is stored in memory and then passed to its
        // Apply method.
        Managers.S.settingSave.gameplay.keepMovingOnHoldDirection = b;
        ApplyKeepMovingOnHoldDirection();
    }

    public void LoadKeepMovingOnHoldDirection()
    {
        keepMovingOnHoldDirection.SetToggleValue(Managers.S.settingSave.gameplay.keepMovingOnHoldDirection);
    }

    public static void ApplyKeepMovingOnHoldDirection()
    {

    }
    #endregion

    #endregion
}
