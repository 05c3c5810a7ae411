/*
 * Records one play session per room and posts it to two web form endpoints: a level form when a
 * room ends, and optionally a run form when the run ends. Start calls InitLevel, which resets the
 * Level struct and subscribes hero events that keep counting into that shared field. FinishLevel
 * later reads the counters and global state through the Get* methods, which turn each value into a
 * string for a form field. Both forms are sent as coroutines. Because GetSceneName appends to the
 * run's level list, the level form has to be built before the run form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class AnalyticsManager : MonoBehaviour
{
    public bool editState;

    private static AnalyticsManager _instance;
    /// <summary>
    /// Returns the cached instance, or else finds one in the scene and caches it. Awake normally
    /// fills the cache first.
    /// </summary>
    public static AnalyticsManager instance => _instance != null ? _instance : (_instance = FindObjectOfType<AnalyticsManager>() ?? _instance);

    /// <summary>
    /// The first instance to wake claims the static slot. Any later one destroys its whole game
    /// object, so only one copy survives a scene reload.
    /// </summary>
    public void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }

        if (_instance != this)
        {
            Destroy(gameObject);
        }
    }

    public Level level;

    /// <summary>
    /// Without an active and enabled Managers.B, the game object is switched off, so InitLevel
    /// never runs and no listeners are added.
    /// </summary>
    public void Start()
    {
        if (Managers.B == null || !Managers.B.isActiveAndEnabled)
        {
            gameObject.SetActive(false);
            return;
        }
        
        InitLevel();
    }
    
    /// <summary>
    /// Per-room counters. InitLevel replaces the whole struct, so every counter restarts at zero or
    /// at its default for each room.
    /// </summary>
    [Serializable]
    public struct Level
    {
        public string roomType;
        public int targetDifficulty;
        public string variant;
        public int runDurationAtStart;
        
        public int startingHp;
        
        public int hpLost;
        public int hpRegained;
        
        public int turns;
        public int playerTurns;
        public int playerAttacks;
        public int playerMoves;
        
        public string deathCoords;
        
        public bool isRunVictory;
        public bool isGiveUp;
    }
    
    /// <summary>
    /// Must run before FinishLevel. The listeners below write into the level field through this, so
    /// they keep updating the live struct even after later InitLevel calls replace it.
    /// </summary>
    public void InitLevel()
    {
        level = new Level();
        if (Managers.B == null)
        {
            return;
        }

        // A room index of 0 maps to "Hub". Indexes 1 to Count map to the room one slot lower, so
        // currentRoom 3 reads GetRooms()[2]. Anything above Count is labelled as invalid.
        level.roomType = Managers.S.currentRun.currentRoom <= Managers.L.GetRooms().Count
            ? Managers.S.currentRun.currentRoom == 0
                ? "Hub"
                : $"{Managers.L.GetRooms()[Managers.S.currentRun.currentRoom - 1].type}"
            : "invalid room index";
        level.variant = "none";
        // The run's elapsed milliseconds when the room starts, kept so GetDuration can subtract
        // it. It is -1 when there is no run.
        level.runDurationAtStart = Managers.S?.currentRun?.achievements.Get(Achievements.Type.SPEND_MILLISECONDS) ?? -1;

        // Health left at entry. For example, maxHealth 10 minus lostHp 3 gives 7. It is -1 if the
        // hero, save or run is missing.
        level.startingHp = Managers.HERO == null || Managers.S == null || Managers.S.currentRun == null ? -1 : Managers.HERO.maxHealth - Managers.S.currentRun.lostHp;
        
        // Adds one per damage event whatever the amount, so hpLost counts hits. The other three
        // counters skip events while Managers.B.freeMove is true.
        Managers.HERO.OnTakeDamageImpact.AddListener(_ => level.hpLost += 1);
        Managers.HERO.OnTurnStart.AddListener(() => { if (Managers.B.freeMove == false) level.playerTurns += 1; });
        Managers.HERO.OnAttackStart.AddListener(_ => { if (Managers.B.freeMove == false) level.playerAttacks += 1; });
        Managers.HERO.OnStartMovement.AddListener(() => { if (Managers.B.freeMove == false) level.playerMoves += 1; });
        
        level.deathCoords = "none";
    }
    
    /// <summary>
    /// Sends nothing unless enableAnalytics is exactly true. A null anywhere in the config chain
    /// counts as off.
    /// </summary>
    public void FinishLevel(bool alsoFinishRun)
    {
        if (Managers.S?.buildData?.gameConfig?.enableAnalytics != true)
            return;
        
        SendLevelForm();

        if (alsoFinishRun)
        {
            SendRunForm();
        }
    }
    
    /// <summary>
    /// Target of the level form. Each getter below returns the entry key of one field. Shared
    /// fields such as player id use different keys on the level and run forms.
    /// </summary>
    public string GetLevelFormUrl() => "https://docs.google.com/forms/u/0/d/e/LEVEL_FORM_ID/formResponse";
    
    public string GetPlayerIdFieldName_Level() => "entry.1353615199";
    public string GetPlatformFieldName_Level() => "entry.1847628098";
    public string GetVersionFieldName_Level() => "entry.1952076178";
    public string GetRunIndexFieldName_Level() => "entry.1800753951";
    public string GetPlaytimeFieldName_Level() => "entry.1838943952";
    public string GetCalamityFieldName_Level() => "entry.942292345";
    
    
    public string GetLevelIdFieldName() => "entry.2114778880";
    public string GetRoomIndexFieldName() => "entry.441310013";
    public string GetRoomTypeFieldName() => "entry.487714013";
    public string GetTargetDifficultyFieldName() => "entry.1584451495";
    public string GetSceneNameFieldName() => "entry.906540098";
    public string GetVariantFieldName() => "entry.1080651250";
    public string GetDurationFieldName() => "entry.1545506535";
    
    public string GetStartingHpFieldName() => "entry.1905207778";
    
    public string GetLostHpFieldName() => "entry.935829410";
    public string GetRegainedHpFieldName() => "entry.1998766105";
    
    public string GetDeathCoordsFieldName() => "entry.27293335";
    
    public string GetAmountOfTurnsFieldName() => "entry.828613309";
    public string GetAmountOfPlayerTurnsFieldName() => "entry.1091587842";
    public string GetAmountOfAttacksFieldName() => "entry.1289659052";
    public string GetAmountOfMovesFieldName() => "entry.63713495";

    public string GetGoldAtTheEndFieldName() => "entry.465844986";
    public string GetCrystalsAtTheEndFieldName() => "entry.121217033";
    
    public void SendLevelForm()
    {
        StartCoroutine(_SendLevelForm());
    }
    
    /// <summary>
    /// Builds all fields synchronously when StartCoroutine is called, then waits for the POST. Only
    /// the logging happens after the request completes.
    /// </summary>
    public IEnumerator _SendLevelForm()
    {
        WWWForm form = new WWWForm();
        form.AddField(GetPlayerIdFieldName_Level(), GetPlayerId());
        form.AddField(GetPlatformFieldName_Level(), GetPlatform());
        form.AddField(GetVersionFieldName_Level(), GetVersion());
        form.AddField(GetRunIndexFieldName_Level(), GetRunIndex());
        form.AddField(GetPlaytimeFieldName_Level(), GetPlaytime());
        form.AddField(GetCalamityFieldName_Level(), GetCalamity());
        form.AddField(GetRoomIndexFieldName(), GetRoomIndex());
        form.AddField(GetRoomTypeFieldName(), GetRoomType());
        form.AddField(GetTargetDifficultyFieldName(), GetTargetDifficulty());
        // Also appends the active scene name to the run's level list, which the run form later
        // reports.
        form.AddField(GetSceneNameFieldName(), GetSceneName());
        form.AddField(GetVariantFieldName(), GetVariant());
        form.AddField(GetDurationFieldName(), GetDuration());
        form.AddField(GetStartingHpFieldName(), GetStartingHp());
        form.AddField(GetLostHpFieldName(), GetLostHp());
        form.AddField(GetRegainedHpFieldName(), GetRegainedHp());
        form.AddField(GetDeathCoordsFieldName(), GetDeathCoords());
        form.AddField(GetAmountOfTurnsFieldName(), GetAmountOfTurns());
        form.AddField(GetAmountOfPlayerTurnsFieldName(), GetAmountOfPlayerTurns());
        form.AddField(GetAmountOfAttacksFieldName(), GetAmountOfAttacks());
        form.AddField(GetAmountOfMovesFieldName(), GetAmountOfMoves());
        form.AddField(GetGoldAtTheEndFieldName(), GetGoldAtTheEnd());
        form.AddField(GetCrystalsAtTheEndFieldName(), GetCrystalsAtTheEnd());

        var request = UnityWebRequest.Post(GetLevelFormUrl(), form);
        yield return request.SendWebRequest();

        
        // The request has already gone out at this point. This flag only controls the console log
        // line.
        if (Managers.S?.buildData?.gameConfig?.logAnalytics != true)
            yield break;
        
        var result = request.result == UnityWebRequest.Result.Success ? "" : $" ({request.error}))";
        
        Debug.Log($"Analytics : sending level data. Result : {request.result}{result}");
    }

    
    public string GetRunFormUrl() => "https://docs.google.com/forms/u/0/d/e/RUN_FORM_ID/formResponse";
    
    
    public string GetPlayerIdFieldName_Run() => "entry.1792658332";
    public string GetPlatformFieldName_Run() => "entry.148586703";
    public string GetVersionFieldName_Run() => "entry.1287228093";
    public string GetRunIndexFieldName_Run() => "entry.1285435937";
    public string GetPlaytimeFieldName_Run() => "entry.1398246986";
    public string GetCalamityFieldName_Run() => "entry.772272827";
    
    
    public string GetLevelNamesFieldName() => "entry.1750979289";
    public string GetSessionEndLevelsFieldName() => "entry.523338754";
    public string GetRunDurationFieldName() => "entry.893285137";
    public string GetTagsFieldName() => "entry.1200898082";
    public string GetPowersFieldName() => "entry.567779119";
    public string GetHubUpgradesFieldName() => "entry.419137640";

    public void SendRunForm()
    {
        StartCoroutine(_SendRunForm());
    }
    
    /// <summary>
    /// When FinishLevel sends both forms, the level coroutine has already run up to its first
    /// yield. By the time this one starts, the level list therefore holds the current scene.
    /// </summary>
    public IEnumerator _SendRunForm()
    {
        WWWForm form = new WWWForm();
        form.AddField(GetPlayerIdFieldName_Run(), GetPlayerId());
        form.AddField(GetPlatformFieldName_Run(), GetPlatform());
        form.AddField(GetVersionFieldName_Run(), GetVersion());
        form.AddField(GetRunIndexFieldName_Run(), GetRunIndex());
        form.AddField(GetPlaytimeFieldName_Run(), GetPlaytime());
        form.AddField(GetCalamityFieldName_Run(), GetCalamity());
        form.AddField(GetLevelNamesFieldName(), GetLevelNames());
        form.AddField(GetSessionEndLevelsFieldName(), GetSessionEndLevels());
        form.AddField(GetRunDurationFieldName(), GetRunDuration());
        form.AddField(GetTagsFieldName(), GetTags());
        form.AddField(GetPowersFieldName(), GetPowers());
        form.AddField(GetHubUpgradesFieldName(), GetHubUpgrades());

        var request = UnityWebRequest.Post(GetRunFormUrl(), form);
        yield return request.SendWebRequest();

        if (Managers.S?.buildData?.gameConfig?.logAnalytics != true)
            yield break;

        var result = request.result == UnityWebRequest.Result.Success ? "" : $" ({request.error}))";
        
        Debug.Log($"Analytics : sending run data. Result : {request.result}{result}");
    }
    
    
    public string GetPlayerId()
    {
        return Managers.S?.save?.playerId;
    }
    
    /// <summary>
    /// Maps the runtime platform to a comma-separated category path. Platforms not listed fall back
    /// to the enum name.
    /// </summary>
    public string GetPlatform()
    {
        var platform = Application.platform switch
        {
            RuntimePlatform.OSXEditor => "Editor, Mac",
            RuntimePlatform.WindowsEditor => "Editor, Windows",
            RuntimePlatform.LinuxEditor => "Editor, Linux",
            RuntimePlatform.PS4 => "Console, Playstation, PS4",
            RuntimePlatform.PS5 => "Console, Playstation, PS5",
            RuntimePlatform.Switch => "Console, Switch",
            RuntimePlatform.XboxOne => "Console, Xbox, Xbox One",
            RuntimePlatform.GameCoreXboxOne => "Console, Xbox, Xbox One",
            RuntimePlatform.GameCoreXboxSeries => "Console, Xbox, Xbox Series",
            RuntimePlatform.IPhonePlayer => "Mobile, Iphone",
            RuntimePlatform.Android => "Mobile, Android",
            RuntimePlatform.OSXPlayer => "PC, Mac",
            RuntimePlatform.WindowsPlayer => "PC, Windows",
            RuntimePlatform.LinuxPlayer => "PC, Linux",
            _ => Application.platform.ToString(),
        };
        // The ", Steam" text is passed to Append for every platform, regardless of the store
        // context.
        return platform.Append(", Steam");
    }
    
    public string GetVersion()
    {
        return Managers.S?.buildData?.CreateBuildID();
    }
    
    /// <summary>
    /// The lifetime played-run count plus one, so 4 finished runs report "5". If any link is null
    /// the sum is null and the string is empty.
    /// </summary>
    public string GetRunIndex()
    {
        return $"{Managers.S?.save?.lifetimeAchievements?.Get(Achievements.Type.PLAYED_RUNS) + 1}";
    }

    public string GetPlaytime()
    {
        return ToMinutes(Managers.S?.save?.lifetimeAchievements?.Get(Achievements.Type.SPEND_MILLISECONDS) ?? -1);
    }

    /// <summary>
    /// An empty string when there is no current run.
    /// </summary>
    public string GetCalamity()
    {
        return $"{Managers.S?.currentRun?.ascensionLevel}";
    }
    
    public string GetRoomIndex()
    {
        return $"{Managers.S?.currentRun?.currentRoom}";
    }
    
    public string GetRoomType()
    {
        return level.roomType;
    }

    public string GetTargetDifficulty() => $"{level.targetDifficulty}";
    
    
    /// <summary>
    /// Not a pure getter: each call adds one more entry to the run's level list, so calling it
    /// twice records the scene twice.
    /// </summary>
    public string GetSceneName()
    {
        var sceneName = SceneManager.GetActiveScene().name;
        var levels = Managers.S?.currentRun?.analytics?.levels;
        levels?.Add(sceneName);
        
        return sceneName;
    }
    
    public string GetVariant()
    {
        return level.variant;
    }
    
    /// <summary>
    /// Time spent in this room. For example, 300000 ms now minus 120000 at start gives 180000 ms,
    /// reported as "3".
    /// </summary>
    public string GetDuration()
    {
        return ToMinutes((Managers.S?.currentRun?.achievements?.Get(Achievements.Type.SPEND_MILLISECONDS) ?? -1) - level.runDurationAtStart);
    }
    
    public string GetStartingHp()
    {
        return $"{level.startingHp}";
    }
    
    public string GetLostHp()
    {
        return $"{level.hpLost}";
    }
    
    public string GetRegainedHp()
    {
        return $"{level.hpRegained}";
    }
    
    public string GetDeathCoords()
    {
        return level.deathCoords ?? "";
    }

    public string GetAmountOfTurns() => $"{level.turns}";
    public string GetAmountOfPlayerTurns() => $"{level.playerTurns}";
    public string GetAmountOfAttacks() => $"{level.playerAttacks}";
    public string GetAmountOfMoves() => $"{level.playerMoves}";

    /// <summary>
    /// The gold and crystal values are read at send time, not at room start, and are empty if their
    /// owners are null.
    /// </summary>
    public string GetGoldAtTheEnd() => $"{Managers.S?.currentRun?.coins}";
    public string GetCrystalsAtTheEnd() => $"{Managers.S?.save?.moonShards}";

    public string GetLevelNames()
    {
        return Managers.S?.currentRun?.analytics?.levels?.Join(", ");
    }

    /// <summary>
    /// Returns "none" when the list is empty and also when any link in the chain is null, because
    /// null != false is true.
    /// </summary>
    public string GetSessionEndLevels()
    {
        if (Managers.S?.currentRun?.analytics?.sessionEndingLevels?.IsEmpty() != false)
        {
            return "none";
        }
        
        return Managers.S?.currentRun?.analytics?.sessionEndingLevels?.Join(", ");
    }
    
    public string GetRunDuration()
    {
        return ToMinutes(Managers.S?.currentRun?.achievements?.Get(Achievements.Type.SPEND_MILLISECONDS) ?? -1);
    }

    /// <summary>
    /// Flags are added in a fixed order, so a tutorial victory gives "victory, tutorial". A death
    /// coordinate other than "none", including null, adds "defeat".
    /// </summary>
    public string GetTags()
    {
        List<string> tags = new List<string>();

        if (level.isRunVictory) tags.Add("victory");
        if (Managers.S?.currentRun?.isTutorialRun == true) tags.Add("tutorial");
        if (level.isGiveUp) tags.Add("give up");
        if (level.deathCoords != "none") tags.Add("defeat");

        // Keeps the field from being blank when no flag applies.
        if (tags.IsEmpty()) tags.Add("none");

        return tags.Join(", ");
    }

    public string GetPowers()
    {
        return Managers.S?.currentRun?.analytics?.powers?.Join(", ");
    }

    /// <summary>
    /// Returns an empty string if either upgrade list or its owners are missing.
    /// </summary>
    public string GetHubUpgrades()
    {
        if (Managers.L == null || Managers.L.data == null || Managers.L.data.allUpgrades == null || Managers.L.data.allWeaponUpgrades == null)
        {
            return "";
        }

        // Both lists are sorted by name, then unioned, which keeps the upgrades first and drops
        // duplicates. Entries with a null save, or with a level of 0 or lower, are filtered out.
        var hubUpgrade = Managers.L.data.allUpgrades
            .OrderBy(u => u.name)
            .Union(Managers.L.data.allWeaponUpgrades.OrderBy(wu => wu.name))
            .Where(p => p?.save?.level > 0);
        
        return hubUpgrade
            .Select(p => p?.name)
            .Join(", ");
    }

    /// <summary>
    /// Uses float division, so 90000 ms gives "1.5". The invariant culture keeps the dot as the
    /// decimal separator. An input of -1 yields a tiny negative number.
    /// </summary>
    public string ToMinutes(int timeMilliseconds) => (timeMilliseconds / 1000f / 60).ToString(CultureInfo.InvariantCulture);
}
