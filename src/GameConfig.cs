/*
 * Feature toggles stored as an asset. AnalyticsManager reads enableAnalytics to decide whether
 * forms are sent at all, and logAnalytics to decide whether results are logged.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameConfigData", menuName = "Day of the Shell/ConfigData/Game Config")]
public class GameConfig : ScriptableObject
{
    /// <summary>
    /// Not serialized, so it resets to false whenever the asset is loaded.
    /// </summary>
    [System.NonSerialized] public bool edit = false;

    public bool enableCheats = false;
    public bool hideCheats = false;
    
    public bool enableTutorial = false;
    public bool enableWipWeapons = false;
    
    [Tooltip("Deprecated? not tested recently")]
    public bool enableResistances = false;

    public bool enableBugReporterBackend = false;
    public bool enableBugReporter = false;
    public bool enableAnalytics = false;
    public bool logAnalytics = false;

    [Header("Cursor & Controls")]
    public bool lockCursor = true;

    public MetaData metaData;
}
