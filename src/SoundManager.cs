/*
 * Keeps one persistent sound object that pushes game state into FMOD Studio global parameters and
 * owns the player-facing volume VCAs. Awake keeps the first instance and makes it survive scene
 * loads. Start subscribes to sceneLoaded and schedules PopulateVCAs one second later. Until that
 * delayed call fills SettingsVolumes and sets VCAsLoaded, the Set*Volume methods wait through
 * DelayUtils.When instead of reading the dictionary. Update sends the camera's normalized zoom
 * every frame, and all FMOD writes go through SoundUtils helpers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using FMODUnity;
using FMOD.Studio;
using Renrovio.CoolUtils;
using Unity.VisualScripting;
using UnityEngine.SceneManagement;

public class SoundManager : MonoBehaviour
{

    // Non inspector values
    public Dictionary<string, VCA> SettingsVolumes = new Dictionary<string, VCA>();
    /// <summary>
    /// Set only by PopulateVCAs. The volume setters read it to choose between applying at once and
    /// waiting.
    /// </summary>
    private bool VCAsLoaded = false;

    // Inspector values

    [SerializeField] public List<WorldAmbiance> ambiances;

    [SerializeField] private EventReference menuDroneEventRef;
    private FMOD.Studio.EventInstance menuDroneEventInstance;
    
    [SerializeField] private EventReference debugEvent;
    [SerializeField] private EventReference test1Event;
    [SerializeField] private EventReference test2Event;
    [SerializeField] private EventReference test3Event;

    // Global Parameters

    [SerializeField, ParamRef] private string MENU_IS_OPEN = "";
    /// <summary>
    /// These inspector-picked names, like MENU_IS_OPEN above, are passed unchanged to
    /// setParameterByName as global parameter names.
    /// </summary>
    [SerializeField, ParamRef] private string GAME_IS_PAUSED = "";
    [SerializeField, ParamRef] private string BULLET_TIME = "";
    [SerializeField, ParamRef] private string TIME_OF_DAY = "";
    [SerializeField, ParamRef] private string PLAYER_HEALTH = "";
    [SerializeField, ParamRef] private string POWER_UP_1 = "";
    [SerializeField, ParamRef] private string POWER_UP_2 = "";

    /// <summary>
    /// True when the input layer on top is any of these five menu-style layers. It is evaluated on
    /// every read rather than cached, and TopLayer() is called once per comparison.
    /// </summary>
    public bool menuEnabled => 
        Managers.INPUT.TopLayer() == Managers.INPUT.pause ||
        Managers.INPUT.TopLayer() == Managers.INPUT.settings ||
        Managers.INPUT.TopLayer() == Managers.INPUT.powerSelect ||
        Managers.INPUT.TopLayer() == Managers.INPUT.merchant ||
        Managers.INPUT.TopLayer() == Managers.INPUT.uiPrompt; 

    private static SoundManager _instance;
    /// <summary>
    /// If Awake has not set _instance yet, the first access searches the scene. The ?? repeats that
    /// search on every access while no SoundManager exists.
    /// </summary>
    public static SoundManager instance { get { return _instance ?? (_instance = FindObjectOfType<SoundManager>()); } }

    public float normalizedZoom
    {
        get 
        { 
            // Returns 1 when Managers.CAM is null, so Update always has a zoom value to send.
            if (Managers.CAM == null) return 1;
            return Managers.CAM.normalizedZoom; 
        }
    }

    public void Awake() 
    {
        // The first instance to wake claims the singleton, and any later one destroys its
        // GameObject.
        if (_instance == null)
            _instance = this;

        if (_instance != this)
        {
            Destroy(gameObject);
        }
        // DontDestroyOnLoad only applies to root objects, so the parent is cleared first.
        transform.parent = null;
        DontDestroyOnLoad(this);
    }

    public void FMODUpdateMenuIsOpen()
    {
        // SoundUtils.ConvertParamValue turns menuEnabled into 1 when a menu layer is on top and 0
        // otherwise.
        RuntimeManager.StudioSystem.setParameterByName(MENU_IS_OPEN, SoundUtils.ConvertParamValue(menuEnabled));
    }

    public void FMODUpdateGameIsPaused()
    {
        RuntimeManager.StudioSystem.setParameterByName(GAME_IS_PAUSED, SoundUtils.ConvertParamValue(menuEnabled));
    }

    public void FMODUpdateBulletTime()
    {
        float bulletTime = UnityEngine.Random.Range(0f,100f);
        RuntimeManager.StudioSystem.setParameterByName(BULLET_TIME, SoundUtils.ConvertParamValue(bulletTime));
    }

    public void FMODUpdateTimeOfDay()
    {
        int timeOfDay = UnityEngine.Random.Range(0,5);
        RuntimeManager.StudioSystem.setParameterByName(TIME_OF_DAY, SoundUtils.ConvertParamValue(timeOfDay));
    }

    public void FMODUpdatePlayerHealth()
    {
        float playerHealth = UnityEngine.Random.Range(0f,1000f);
        RuntimeManager.StudioSystem.setParameterByName(PLAYER_HEALTH, SoundUtils.ConvertParamValue(playerHealth));
    }

    public void FMODUpdatePowerUps()
    {
        bool powerUp1 = UnityEngine.Random.value > 0.5f;
        bool powerUp2 = UnityEngine.Random.value > 0.5f;
        RuntimeManager.StudioSystem.setParameterByName(POWER_UP_1, SoundUtils.ConvertParamValue(powerUp1));
        RuntimeManager.StudioSystem.setParameterByName(POWER_UP_2, SoundUtils.ConvertParamValue(powerUp2));
    }

    /// <summary>
    /// Hooked to SceneManager.sceneLoaded in Start. It re-sends the menu-derived parameters after
    /// each load so FMOD does not keep the previous scene's value. The scene and mode arguments are
    /// not used.
    /// </summary>
    public void ResetOnSceneLoad(Scene scene, LoadSceneMode loadSceneMode)
    {
        FMODUpdateMenuIsOpen();
        FMODUpdateGameIsPaused();
    }

    public void Start()
    {
        // Subscribing here means ResetOnSceneLoad runs for every later scene load, single or
        // additive.
        SceneManager.sceneLoaded += ResetOnSceneLoad;

        // Populate settings VCAs
        Invoke("PopulateVCAs", 1);
    }

    /// <summary>
    /// Called by name through Invoke one second after Start, so renaming this method breaks that
    /// call. Dictionary.Add throws if this runs a second time, because the keys already exist.
    /// </summary>
    public void PopulateVCAs()
    {
        SettingsVolumes.Add("Master", SoundUtils.InitiateVCA("vca:/SETTINGS_MASTER"));
        SettingsVolumes.Add("Music", SoundUtils.InitiateVCA("vca:/SETTINGS_MUSIC"));
        SettingsVolumes.Add("SFX", SoundUtils.InitiateVCA("vca:/SETTINGS_SFX"));
        SettingsVolumes.Add("Dialogue", SoundUtils.InitiateVCA("vca:/SETTINGS_DIALOGUE"));
        SettingsVolumes.Add("Ambience", SoundUtils.InitiateVCA("vca:/SETTINGS_AMBIENCE"));
        SettingsVolumes.Add("UI", SoundUtils.InitiateVCA("vca:/SETTINGS_UI"));
        // The flag is set last, so deferred setters only see it once every key is present.
        VCAsLoaded = true;
    }

    /// <summary>
    /// Groups a biome's ambience events with an FMOD bank, serialized so the ambiances list can be
    /// edited in the inspector.
    /// </summary>
    [Serializable, SerializeField]
    public class WorldAmbiance 
    {
        [SerializeField] public List<EventReference> ambiances;
        [SerializeField] public Bank bank;
        [SerializeField] public LevelManager.Biome biome;
    }

    public void Update()
    {
        // Runs every frame, so the zoom parameter follows the camera continuously.
        SoundUtils.UpdateGlobalParameters(
            ("parameter:/CAMERA/CAMERA_ZOOM_NORMALIZED", normalizedZoom)
        );
    }

    /// <summary>
    /// When the VCAs are ready, the volume applies at once. Otherwise DelayUtils.When gets the
    /// readiness check, the same update and 0.1, so a volume set during the first second is applied
    /// later instead of throwing. The setters below follow the same pattern with their own key.
    /// </summary>
    public void SetGeneralVolume(float f) 
    {
        if (VCAsLoaded) 
            SoundUtils.UpdateVCAVolume(SettingsVolumes["Master"], f);
        else 
            DelayUtils.When(this, () => VCAsLoaded, () => SoundUtils.UpdateVCAVolume(SettingsVolumes["Master"], f), 0.1f);

    }
    public void SetMusicVolume(float f) 
    {
        if (VCAsLoaded) 
            SoundUtils.UpdateVCAVolume(SettingsVolumes["Music"], f);
        else 
            DelayUtils.When(this, () => VCAsLoaded, () => SoundUtils.UpdateVCAVolume(SettingsVolumes["Music"], f), 0.1f);

    }
    public void SetSFXVolume(float f) 
    {
        if (VCAsLoaded) 
            SoundUtils.UpdateVCAVolume(SettingsVolumes["SFX"], f);
        else 
            DelayUtils.When(this, () => VCAsLoaded, () => SoundUtils.UpdateVCAVolume(SettingsVolumes["SFX"], f), 0.1f);

    }
    public void SetDialogueVolume(float f) 
    {
        if (VCAsLoaded) 
            SoundUtils.UpdateVCAVolume(SettingsVolumes["Dialogue"], f);
        else 
            DelayUtils.When(this, () => VCAsLoaded, () => SoundUtils.UpdateVCAVolume(SettingsVolumes["Dialogue"], f), 0.1f);

    }
    public void SetAmbientVolume(float f) 
    {
        if (VCAsLoaded) 
            SoundUtils.UpdateVCAVolume(SettingsVolumes["Ambience"], f);
        else 
            DelayUtils.When(this, () => VCAsLoaded, () => SoundUtils.UpdateVCAVolume(SettingsVolumes["Ambience"], f), 0.1f);

    }
    public void SetInterfaceVolume(float f) 
    {
        if (VCAsLoaded) 
            SoundUtils.UpdateVCAVolume(SettingsVolumes["UI"], f);
        else 
            DelayUtils.When(this, () => VCAsLoaded, () => SoundUtils.UpdateVCAVolume(SettingsVolumes["UI"], f), 0.1f);
    }

    /// <summary>
    /// The mapping is inverted: true (stereo) writes 0 to FORCE_MONO, and false writes 1.
    /// </summary>
    public void SetStereo(bool b)
    {
        SoundUtils.UpdateGlobalParameters(("FORCE_MONO", b ? 0 : 1));
    }


}
