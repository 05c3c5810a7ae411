 /*
  * Drives the title screen: loading the save, choosing the language, showing Continue or New Game,
  * and starting, resuming or leaving play through fade transitions. Awake fills the language
  * dropdown from the configured locales. Start then loads the save, applies any startup or stored
  * locale, and refills the dropdown so its selection matches the loaded setting. Both language
  * overloads store the chosen locale code in the settings save and write it out.
  */
 using System;
using Steamworks;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;
using TMPro;
using Object = UnityEngine.Object;
using RectTransform = UnityEngine.RectTransform;
using Screen = UnityEngine.Device.Screen;

public class MenuTitle : MonoBehaviour
{
  public UnityEvent OnStartNewPlaythrough;
  public RectTransform lines;
  public Transition transition;
  public TMP_Dropdown languageDropdown;
  public GameObject continueButton, newGameButton;
  public ConfirmPopup confirmPopup;
  public TMP_Text subtitle;
  public GameObject demoDisclaimer;
  public CanvasGroup canvasGroup;
  public SettingsVisuals settings;
  public GameObject buttonsHolder;
  
  private List<UnityEngine.Localization.Locale> configLocales;
  
  // event comes with ButtonMenuTitle component
  
    private static MenuTitle _instance;
  public static MenuTitle instance => _instance != null ? _instance : (_instance = FindObjectOfType<MenuTitle>() ?? _instance);
  public void Awake() {
    if (_instance == null) {
      _instance = this;
    }
    if (_instance != this) {
      Destroy(gameObject);
    }
    // configLocales must be set before InitLanguageDropDown, and both SelectLanguage overloads
    // match names and codes against it.
    configLocales = Managers.S.buildData?.gameConfig?.metaData?.locales;
    InitLanguageDropDown();
  }

  public void Start() {
    Managers.INPUT.SetLayerActive(InputManager.Layer.TitleScreen, true);
    transition.FadeOut();

    // first load!
    if (!Managers.S.buildData.eraseSaveAtStart) Managers.S.Load();
    
    // if you used a startup Language param, get it (a serialized string is empty, not null, when unset).
    if (!string.IsNullOrEmpty(Managers.S.startupLanguage)) {
      // A startup language overrides the stored locale and is saved at once, so the block below
      // applies it.
      Managers.S.settingSave.gameplay.locale = Managers.S.startupLanguage;
      Managers.S.SaveSettings();
    }
    
    // If you have a settings file, initialize language with what is stored there
    if (Managers.S.HasSettingSave() 
        && Managers.S.settingSave.gameplay.locale != null)
    {
      SelectLanguage(Managers.S.settingSave.gameplay.locale);
    }
    
    InitSubtitle();
    InitButtons();
    InitLanguageDropDown();
  }
  
  /// <summary>
  /// Only fills in a locale when none is stored: the Steam language name is mapped to a locale
  /// code, and a name not listed leaves the setting unchanged.
  /// </summary>
  public void InitLanguageWithSteamDefault() {
    if (Managers.S.settingSave.gameplay.locale == null 
        || Managers.S.settingSave.gameplay.locale.Equals("")) {
      var steamLanguage = SteamApps.GetCurrentGameLanguage();
      Debug.LogError("steam language is "+steamLanguage);
      switch (steamLanguage) {
        case "english":
          SelectLanguage("en");
          break;
        case "french":
          SelectLanguage("fr");
          break;
        case "spanish":
          SelectLanguage("es-ES");
          break;
        case "japanese":
          SelectLanguage("ja");
          break;
        case "koreana":
          SelectLanguage("ko");
          break;
        case "russian":
          SelectLanguage("ru");
          break;
        case "schinese":
          SelectLanguage("zh-CN");
          break;
        case "german":
          SelectLanguage("de");
          break;
        case "polish":
          SelectLanguage("pl");
          break;
      }
    }
  }

  public void InitButtons() {
    // A save only counts once lifetimeAchievements.initialized is above zero, which
    // DeleteSaveAndStartNewGame sets to 1.
    var hasSave = Managers.S.HasSave() && Managers.S.save.lifetimeAchievements.initialized > 0; // when pressing New Game, it sets it directly as initialized
    continueButton.SetActive(hasSave);
    newGameButton.SetActive(!hasSave);
    if (Managers.S.buildData.contentContext == BuildData.ContentContext.Demo) {
      demoDisclaimer.SetActive(!hasSave);
    }
  }
  
  public void InitLanguageDropDown() {
    // Options follow configLocales order, which lets SelectLanguage(int) map a dropdown index back
    // to a locale by native name.
    languageDropdown.options = configLocales.Select((l) => l.Identifier.CultureInfo.NativeName).Select((s) => new TMP_Dropdown.OptionData(s)).ToList();
    // IndexOf yields -1 when the stored code is not one of the configured locales.
    languageDropdown.value = configLocales.Select((l) => l.Identifier.Code).ToList().IndexOf(Managers.S.settingSave.gameplay.locale);
  }

  public void InitSubtitle() {
    subtitle.gameObject.SetActive(Managers.S.buildData.contentContext != BuildData.ContentContext.None);
    // The subtitle text is replaced only for the Playtest and Demo app names; for any other it
    // keeps its scene text.
    if (Managers.S.buildData.storeData.steam.appName == StoreData.SteamAppName.Playtest) subtitle.text = "Playtest";
    if (Managers.S.buildData.storeData.steam.appName == StoreData.SteamAppName.Demo) subtitle.text = "Demo";
  }

  public void NewGame() {
    // An active Continue button is the sign, set by InitButtons, that a save exists, so only then
    // is deletion confirmed through the popup.
    if (continueButton.activeSelf) {
      confirmPopup.SetAction(DeleteSaveAndStartNewGame);
    } else {
      DeleteSaveAndStartNewGame();
    }
  }

  public void DeleteSaveAndStartNewGame() {
    Managers.S.DeleteSave();
    // Set after DeleteSave, so the new playthrough starts on Medium and later InitButtons calls
    // treat the save as existing.
    Managers.S.save.currentDifficulty = ProcDifRoom.DifficultyValue.Medium;
    Managers.S.save.lifetimeAchievements.initialized = 1; // so that it doesnt reset anymore
    OnStartNewPlaythrough.Invoke();
    if (Managers.S.buildData.gameConfig.enableTutorial) {
      transition.FadeIn("Narration_Cutscene_Intro_1", false);
    } else {
      Managers.L.TransitionNewRun(transition, false, true);
    }
  }

  public void Continue() {
    Managers.MUSIC.KillMusic();
    transition.FadeIn(GetCurrentLevel(), false);
  }

  /// <summary>
  /// Resolves the scene to resume: no run, a lost level or an empty level name all fall back to
  /// Hub. A won level advances currentRoom and asks for the next procedural level, so each call on
  /// a won run moves the room forward by one.
  /// </summary>
  public string GetCurrentLevel() {
    if (Managers.S.currentRun == null) {
      return "Hub";
    }
    if (Managers.S.currentRun.currentLevelIsLose) {
      return "Hub";
    }
    if (Managers.S.currentRun.currentLevelIsWin) {
      Managers.S.currentRun.currentRoom += 1;
      return Managers.L.GetProceduralDifficultyLevel(false);
    }
    if (string.IsNullOrEmpty(Managers.S.currentRun.currentLevel)) {
      return "Hub";
    }
    return Managers.S.currentRun.currentLevel;
  }

  public void ReplayTutorial() {
    Managers.S.NewRun();
    Managers.S.currentRun.currentRoom = 0;
    transition.FadeIn("Narration_Cutscene_Intro_1", false);
  }
  public void Credits() => transition.FadeIn("Credit_Scene", false);
  public void Quit() {
    // The level the player quits on is added to the run's analytics before the application exits.
    Managers.S.currentRun.analytics.sessionEndingLevels.AddUnique(Managers.S.currentRun.currentLevel);
    Application.Quit();
  }
  public void OpenDiscordInvite() {
    Application.OpenURL(Managers.S.buildData.gameConfig.metaData.discordServerUrl);
  }

  public void AddToWishlist() {
    Managers.UI.AddToWishlist();
  }

  public void SelectLanguage(int nativeNameIndex) {
    // The dropdown index becomes a native name and then a locale; two locales sharing a native
    // name would resolve to the first one.
    string nativeName = languageDropdown.options[nativeNameIndex].text;
    LocalizationSettings.SelectedLocale = configLocales.FirstOrDefault((l) => l.Identifier.CultureInfo.NativeName == nativeName);
    Managers.S.settingSave.gameplay.locale = LocalizationSettings.SelectedLocale.Identifier.Code;
    Managers.S.SaveSettings();
  }

  public void SelectLanguage(string localeIndicator) {
    // A code not in the configured locales keeps the selected locale, whose code is then stored.
    LocalizationSettings.SelectedLocale = configLocales.Find(l => l.Identifier.Code == localeIndicator) ?? LocalizationSettings.SelectedLocale;
    Managers.S.settingSave.gameplay.locale = LocalizationSettings.SelectedLocale.Identifier.Code;
    // Keeps the dropdown on the locale actually stored, which is the previous one when the code
    // was not found.
    languageDropdown.value = configLocales.Select((l) => l.Identifier.Code).ToList().IndexOf(Managers.S.settingSave.gameplay.locale);
    Managers.S.SaveSettings();
  }

  public void SetLinesAtRectTransform(RectTransform rt) {
    // Placed at the button's world position; ButtonMenuTitle hides the lines again on deselect.
    lines.position = rt.position;
    lines.gameObject.SetActive(true);
  }
}
