/*
 * Describes one build target: content set, store, development flag and game config. It also
 * derives the build ID string sent with analytics and the scripting define symbols a build needs
 * for its store and content context.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

[CreateAssetMenu(fileName = "Build Data", order = -100, menuName = "Day of the Shell/ConfigData/Build Data")]
public class BuildData : ScriptableObject
{
    [Header("Build Identity")] 
    public ContentContext contentContext; // desired set of assets

    public enum ContentContext { Full, Demo, None }

    public bool isDevelopmentBuild;

    public StoreData storeData;

    [Header("Save Data")]
    public bool eraseSaveAtStart;
    public bool eraseSettingsAtStart;

    [SerializeField] public GameConfig gameConfig;

    [HideInInspector] public bool isInitialized = true;

    /// <summary>
    /// True only for the Demo context, not for None.
    /// </summary>
    public bool onlyUseDemoContent()
    {
        return contentContext == ContentContext.Demo;
    }

    /// <summary>
    /// Reads the Steam app id regardless of the store context.
    /// </summary>
    public uint GetCurrentAppId()
    {
        return storeData.steam.appId;
    }

    public string CreateBuildID()
    {
        // Takes the first word character after each word boundary in the product name, so "Alpha
        // Beta" gives "AB".
        string companyName = string.Concat(Regex.Matches(Application.productName, @"\b(\w)").Select(m => m.Groups[1].Value));
        string version = Application.version;
        string storeName = storeData?.context == StoreData.StoreContext.EGS ? $"_{storeData?.egs?.sandbox}" : "";
        string storeName2 = storeData?.context == StoreData.StoreContext.Steam ? $"_{storeData?.steam?.appName}" : "";
        string dev = isDevelopmentBuild ? "QA" : "Release";

        // Joins its parts with underscores. A Steam release of the full game reads
        // initials_v{version}_Full_Steam_{appName}_Release. The EGS and Steam suffixes apply only
        // to their own context.
        return $"{companyName}_v{version}_{contentContext}_{storeData?.context}{storeName}{storeName2}_{dev}";
    }

    /// <summary>
    /// Lazy iterator: storeData and gameConfig are read only when it is enumerated. Store contexts
    /// without a case add no store symbols, but cheats and demo symbols are still added.
    /// </summary>
    public IEnumerable<string> GetRequestedScriptingDefineSymbols()
    {
        switch (storeData.context)
        {
            case StoreData.StoreContext.Steam:
                yield return "STEAM";
                yield return "EOS_DISABLE";
                break;
            case StoreData.StoreContext.GOG:
                yield return "STEAM"; // GOG can use Steamworks
                yield return "EOS_DISABLE";
                yield return "GOG";
                break;
            case StoreData.StoreContext.EGS:
                yield return "EPICGAMESTORE";
                yield return "DISABLESTEAMWORKS";
                break;
        }

        if (gameConfig.enableCheats)
            yield return "CHEATS";

        if (contentContext == ContentContext.Demo)
            yield return "DEMO_BUILD";
    }
}
