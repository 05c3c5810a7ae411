/*
 * Static shortcuts to the game's singleton managers. B, CAM and L also work in the editor outside
 * play mode by searching the scene. The other shortcuts return each type's static instance
 * directly. HERO is null when no UnitManager instance is set.
 */
using UnityEngine;

public static class Managers
{
    public static BoardManager B
    {
        get
        {
            // Outside play mode the scene is searched on every access, and the result is null if
            // no such object exists in the open scene.
            if (!Application.isPlaying)
                return Object.FindObjectOfType<BoardManager>();
            return BoardManager.instance;
        }
    }

    public static CameraManager CAM
    {
        get
        {
            if (!Application.isPlaying)
                return Object.FindObjectOfType<CameraManager>();
            return CameraManager.instance;
        }
    }

    public static LevelManager L
    {
        get
        {
            if (!Application.isPlaying)
                return Object.FindObjectOfType<LevelManager>();
            return LevelManager.instance;
        }
    }

    /// <summary>
    /// Unlike B, CAM and L, this and the shortcuts below never search the scene, so they depend on
    /// the instance already being set.
    /// </summary>
    public static SaveManager S => SaveManager.instance;

    public static UnitManager U => UnitManager.instance;

    public static UIManager UI => UIManager.instance;

    public static Unit HERO => U?.hero;

    public static SoundManager SOUND => SoundManager.instance;
    public static MusicManager MUSIC => MusicManager.instance;
    
    public static PortalManager PORTALS => PortalManager.instance;
    public static InputManager INPUT => InputManager.instance;
    public static RumbleManager RUMBLE => RumbleManager.instance;
    public static ControlsManager CONTROLS => ControlsManager.instance;
    public static MenuTitle TITLE => MenuTitle.instance;
    public static CutsceneManager CUTSCENE => CutsceneManager.instance;
    
    public static CreditScroll CREDITS => CreditScroll.instance;
    public static AnalyticsManager ANALYTICS => AnalyticsManager.instance;

}
