using System;
using System.Linq;
using DG.Tweening;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Steamworks;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Rendering;

public class SaveManager : SerializedMonoBehaviour
{
    //settings
    public string startupLanguage;
    
    //data
    public Save save;

    private ES3Settings settings = null;
    
    [HideInInspector] public string previousScene;
    
    //runtime informations sent from Launcher
    public BuildRuntimeSettings runtimeSettings;

    public RunSave currentRun
    {
        get
        {
            if (save.currentRun == null || !save.currentRun.isInitialized)
            {
                NewRun();
            }
            return save.currentRun;
        }
    }
    
    public CheatSave cheats
    {
        get => save?.cheats?.isInitialized == true ? save.cheats : save.cheats = new CheatSave();
    }

    private BuildData _buildData;
    public BuildData buildData
    {
        get
        {
            if(_buildData?.isInitialized != true)
                return _buildData = runtimeSettings?.currentBuildData;
            return _buildData;
        }
    }

    private SettingSave _settingSave;

    public SettingSave settingSave {
        get
        {
            return _settingSave?.isInitialized == true ? _settingSave : _settingSave = new SettingSave();
        }
    }
    
    //singleton
    private static SaveManager _instance;

    public static SaveManager instance => (_instance ?? (_instance = FindObjectOfType<SaveManager>()));

    public void Awake(){
        if (_instance == null)
            _instance = this;
        else if (_instance != this)
        {
            Destroy(gameObject);
        }
        
        // Debug Console disabled in release
        #if !UNITY_EDITOR
        DebugManager.instance.enableRuntimeUI = false;
        #endif
        
        transform.parent = null;
        DontDestroyOnLoad(this);
        
        settings = new ES3Settings(ES3.EncryptionType.AES, "ENCRYPTION_PASSWORD_PLACEHOLDER");
        
        LoadSettings();
    }

    public void LogHasSave()
    {
        Debug.Log(HasSave());
    }
    
    public bool HasSave()
    {
        return ES3.FileExists(GetSavePath()) && ES3.KeyExists(GetSaveKey(), GetSavePath(), settings);
    }

    public bool HasSettingSave()
    {
        return ES3.FileExists(GetSavePath()) && ES3.KeyExists("Settings", GetSavePath(), settings);
    }

    //check if folder exist
    public bool FileExists()
    {
        return ES3.FileExists(GetSavePath());
    }

    public string GetSaveKey()
    {
        switch (buildData.contentContext)
        {
            case BuildData.ContentContext.Full:
                if (buildData.storeData.context == StoreData.StoreContext.Steam && buildData.storeData.steam.appName == StoreData.SteamAppName.Playtest)
                    return "DOTSPlaytestSave";
                else
                    return "DOTSSave";
            case BuildData.ContentContext.Demo:
                return "DOTSDemoSave";
            default:
                throw new ArgumentOutOfRangeException("contentContext", buildData.contentContext, "Unsupported content context");
        }
    }

    public string GetSavePath()
    {
        if (SteamAPI.IsSteamRunning() && SteamManager.Initialized)
        {
            return "./" + SteamUser.GetSteamID().GetAccountID().ToString() + "/DOTSSave.es3";
        }
        
        return "./DOTSSave.es3";
    }

    private string GetSettingsPath()
    {
        
        return "";
    }

    //delete save file
    public void DeleteSave()
    {
        ES3.DeleteKey(GetSaveKey());
        save = new Save();
        Save();
    }
    
    //save file overwrite
    public void Save()
    {
        Managers.UI?.ShowSaveIcon();
        DelayUtils.Wait(this,0.1f, () =>
        {
            ES3.Save(GetSaveKey(), save, GetSavePath(),settings);
            DelayUtils.Wait(this,0.5f, () =>
            {
                Managers.UI?.HideSaveIcon();
            });
        });
    }

    //load file overwrite
    public void Load()
    {
        if (HasSave())
        {
            ES3.LoadInto(GetSaveKey(), GetSavePath(),save,settings);
        }
    }
    
    public void DeleteSettings()
    {
        ES3.DeleteKey("Settings");
        _settingSave = new SettingSave();
    }

    public void SaveSettings()
    {
        ES3.Save("Settings", settingSave,GetSavePath(),settings);
    }

    public void LoadSettings()
    {
        //1
        if (!buildData.eraseSettingsAtStart && ES3.FileExists(GetSavePath()) && ES3.KeyExists("Settings", GetSavePath(), settings))
        {
            ES3.LoadInto("Settings", GetSavePath(),settingSave,settings);
        }
        //2
        else
        {
            _settingSave = new SettingSave();
        }
        SettingsControls.ApplyAllSettings();
    }

    
    public void NewRun()
    {
        bool completedPreviousRun = save.currentRun == null || !save.currentRun.isInitialized || save.currentRun.currentRoom >= 2;
        // With no initialized run, an empty one stands in as the previous run, so the reads below
        // do not call NewRun again.
        if (save.currentRun?.isInitialized != true)
        {
            save.currentRun = new RunSave();
        }
        if (completedPreviousRun)
        {
            save.lastRunWeapon = Managers.HERO?.player?.currentWeapon?.weaponType ?? Power.WeaponType.None;
        }

        save.lastRunUnlockedWeapon = currentRun.unlockedWeapon;
        
        var _cachedPowerSelection = currentRun.cachedPowerSelection;
        save.currentRun = new RunSave();
        currentRun.cachedPowerSelection = _cachedPowerSelection;
        if (completedPreviousRun)
        {
            save.currentFavoriteWeapon = Managers.L.data.allWeapons
                .Where(e => e.CanActivate())
                .Select(p => p.weaponType)
                .Except(save.currentFavoriteWeapon)//always try to unlock a new weapon
                .Except(save.lastRunWeapon)//then avoid repeating on next run
                .Random();
        }
        
        Save();
    }
    
    bool AchievementConditionContains(LifetimeQuest a, Achievements.Type b)
    {
        if (a.complexValue)
        {
            return
                (AchievementConditionContains(a.valueA, b) || AchievementConditionContains(a.valueB, b))
                ;
        }
        return a.progressCondition == b;
    }
    
    //update achievements
    public void CheckAchievements(Achievements.Type conditionUpdated)
    {
        buildData.gameConfig.metaData.achievementData.achievements
            .Where(a => AchievementConditionContains(a.unlockCondition, conditionUpdated))
            .ForEach(a =>
            {
                if (a.useStatistics && SteamManager.Initialized)
                {
                    SteamUserStats.SetStat(a.statisticsName, AchievementUtils.Get(Managers.S.save.lifetimeAchievements, a.unlockCondition.progressCondition));
                }
            
                bool achieved;
                if (a.unlockCondition.IsFulfilled() &&
                    SteamManager.Initialized &&
                    SteamUserStats.GetAchievement(a.id, out achieved) &&
                    !achieved)
                {
                    if (SteamUserStats.SetAchievement(a.id))
                    {
                        Debug.Log("achievement set " + a.id);
                        SteamUserStats.StoreStats();
                    }
                }
            });
    }
    
    public void EraseAllAchievements()
    {
        buildData.gameConfig.metaData.achievementData.achievements
        .ForEach(a =>
        {
            if (SteamManager.Initialized)
            {
                SteamUserStats.ClearAchievement(a.id);
            }
        });
    }
}
