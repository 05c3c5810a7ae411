// The title's part of the data: two locales with their names in their own string tables, the store
// and community links, and the tutorial that New game starts with.
using System.Collections.Generic;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public static partial class GameData
{
    public const string LocaleNameKey = "LOCALE_NAME", MainScreenKey = "MAIN_SCREEN";

    static partial void FillTitle()
    {
        var en = Locale.CreateLocale("en");
        var fr = Locale.CreateLocale("fr");
        metaData.locales = new List<Locale> { en, fr };
        metaData.discordServerUrl = "https://discord.gg/example-invite";
        buildData.storeData.context = StoreData.StoreContext.Steam;
        buildData.storeData.steam.appName = StoreData.SteamAppName.Main;
        buildData.storeData.steam.wishlistPath = "https://store.steampowered.com/app/0000000/";
        gameConfig.enableTutorial = true;

        foreach (var (locale, name, screen) in new[] { (en, "English", "Screen {0}"), (fr, "Français", "Écran {0}") })
        {
            var table = LocalizationSettings.StringDatabase.GetTable(default, locale);
            table.AddEntry(LocaleNameKey, name);
            table.AddEntry(MainScreenKey, screen);
        }
    }
}
