/*
 * Groups player settings into visuals, audio, gameplay and controls sections, each created with
 * its defaults so that a new instance is usable at once. SaveManager stores and loads this object
 * under its own key in the same save file.
 */
using System;
using UnityEngine;

[Serializable]
public class SettingSave
{
    [ES3NonSerializable]
    public bool editSettings;
    /// <summary>
    /// SaveManager's settingSave getter replaces any instance whose flag is not true with a fresh
    /// default one. The flag therefore starts true.
    /// </summary>
    [HideInInspector]
    public bool isInitialized = true;

    public Visuals visuals = new Visuals();
    public Audio audio = new Audio();
    public Gameplay gameplay = new Gameplay();
    public Controls controls = new Controls();

    [Serializable]
    public class Visuals
    {
        public bool fullscreen;
        public int mainScreen;
        public bool vSync;
        public int maxFramerate = 120;
        public float screenshake = 1f;
        public Vector2Int resolution = new Vector2Int(1920, 1080);
        public int quality = 2;
    }

    [Serializable]
    public class Audio
    {
        public bool mono;
        public float generalVolume = 0.7f;
        public float musicVolume = 0.7f;
        public float sfxVolume = 0.7f;
        public float dialogueVolume = 0.7f;
        public float ambientVolume = 0.7f;
        public float interfaceVolume = 0.7f;
    }

    [Serializable]
    public class Gameplay
    {
        public string locale;
        public bool easyMode;
        public bool assistedAim = true;
        public float rumble = 1f;
        public int camOrientReset = 2;
        public bool lockCursor = true;
        public bool keepMovingOnHoldDirection = true;
    }

    [Serializable]
    public class Controls
    {
    }
}
