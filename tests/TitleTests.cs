// The start of the game through the program's own chapters: first boot and language, the title
// screen and Replay tutorial, the save over a restart, the settings over restarts,
// Change language and Delete all data, the credits.
using UnityEngine;
using UnityEngine.Localization.Settings;
using Xunit;

public class TitleTests
{
    // A first boot, the splash and the language picked: the title screen in French.
    static void FirstBoot()
    {
        Game.Boot(3);
        Assert.True(Chapters.Run("first boot", Chapters.FirstBoot));
    }

    [Fact]
    public void TheFirstBootAsksTheLanguageAndTheTitleKeepsIt()
    {
        FirstBoot();
        Assert.Equal("fr", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("fr", Managers.S.settingSave.gameplay.locale);
    }

    [Fact]
    public void NewGameWithoutASaveStartsAtOnceAndMarksTheSaveStarted()
    {
        FirstBoot();
        Assert.True(Chapters.Run("title screen", Chapters.TitleScreen));
        Assert.Equal(1, Managers.S.save.lifetimeAchievements.initialized);
        Assert.Contains("Narration_Cutscene_Intro_1", Managers.S.currentRun.seenLevels);
    }

    [Fact]
    public void AfterARestartTheSavedLocaleSkipsThePickerAndContinueShows()
    {
        FirstBoot();
        Chapters.Run("title screen", Chapters.TitleScreen);
        Assert.True(Chapters.Run("save kept", Chapters.SaveKept));
        Assert.True(TitleScenes.continueGame.gameObject.activeInHierarchy);
        Assert.False(TitleScenes.newGame.gameObject.activeInHierarchy);
    }

    [Fact]
    public void SettingsLastOverARestartAndResetBringsTheDefaultsBack()
    {
        FirstBoot();
        Assert.True(Chapters.Run("settings", Chapters.SettingsLast));
        var defaults = new SettingSave().visuals;
        Assert.Equal(defaults.maxFramerate, Application.targetFrameRate);
        Assert.Equal(defaults.fullscreen, Screen.fullScreen);
    }

    [Fact]
    public void TheCreditsGoBackToTheTitleAtTheirEndOrOnCancel()
    {
        FirstBoot();
        Assert.True(Chapters.Run("credits", Chapters.Credits));
        Assert.Equal("MenuTitle", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ADisabledTitleEntryDoesNothingWhenClicked()
    {
        FirstBoot();
        TitleScenes.credits.Disable();
        Assert.True(Player.ClickMenu(TitleScenes.credits));
        Assert.False(Player.WaitFor(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "MenuTitle", 30 * 5));
    }

    // The title over a started save: New game, then a restart onto Continue.
    static void TitleWithASave()
    {
        FirstBoot();
        Chapters.Run("title screen", Chapters.TitleScreen);
        Chapters.Run("save kept", Chapters.SaveKept);
    }

    [Fact]
    public void ReplayTutorialStartsATutorialRunAndKeepsTheSave()
    {
        TitleWithASave();
        Assert.True(Chapters.Run("replay tutorial", Chapters.ReplayTutorial));
        Assert.True(Managers.S.currentRun.isTutorialRun);
        Assert.Equal(1, Managers.S.save.lifetimeAchievements.initialized);
    }

    [Fact]
    public void ChangeLanguageClearsTheLocaleAndQuits_ThePickerAsksAgain()
    {
        FirstBoot();
        Assert.True(Chapters.Run("change language", Chapters.ChangeLanguage));
        Assert.Equal("en", LocalizationSettings.SelectedLocale.Identifier.Code);
        Assert.Equal("en", Managers.S.settingSave.gameplay.locale);
    }

    // A stored locale that the build doesn't list keeps the selected one, and the title screen still
    // sets up its entries.
    [Fact]
    public void AStoredLocaleNotInTheBuildKeepsTheSelectedOne()
    {
        FirstBoot();
        Managers.S.settingSave.gameplay.locale = "xx";
        Managers.S.SaveSettings();
        Game.Restart();
        Assert.True(Player.WaitFor(() => TitleScenes.menu.newGameButton.activeSelf && !TitleScenes.menu.continueButton.activeSelf, 30 * 5));
        Assert.Equal(LocalizationSettings.SelectedLocale.Identifier.Code, Managers.S.settingSave.gameplay.locale);
    }

    [Fact]
    public void DeleteAllDataAsksFirst_ThenWipesTheSaveAndKeepsTheSettings()
    {
        TitleWithASave();
        Assert.True(Chapters.Run("delete all data", Chapters.DeleteAllData));
        Assert.Equal(0, Managers.S.save.lifetimeAchievements.initialized);
        Assert.True(TitleScenes.newGame.gameObject.activeInHierarchy);
        Assert.Equal("en", Managers.S.settingSave.gameplay.locale);
    }
}
