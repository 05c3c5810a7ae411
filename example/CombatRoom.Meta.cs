// What every room holds for the meta jobs: the run-duration playtest tool, and in the room's UI the
// cheat menu with its controls (buttons, toggles and the speed slider wired as the scene wires them),
// the dev overlay, the bug reporter and the demo end screen. The time-to-kill test (a playtest tool
// with its own menu) is held by a work-in-progress room of its own.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Kit;

public static partial class CombatRoom
{
    public const string TTKScene = "W1_TTK_Test";

    // The time-to-kill test room: a work-in-progress level (no run picks it; the cheats reach it).
    public static RoomSpec TTKRoom() => new RoomSpec
    {
        scene = TTKScene,
        enemies = { ("Gunner", GameData.gunner, new Vector2Int(5, 5)), ("Brute", GameData.brute, new Vector2Int(5, 1)) },
        extras = h =>
        {
            var ttk = Root("TTKTest").AddComponent<TTKTest>();
            ttk.menu = Hidden("Menu", ttk.transform);
            ttk.description = Child("Note", ttk.menu.transform).gameObject.AddComponent<TMP_InputField>();
            ttk.sendButton = Button("Send", ttk.menu.transform, ttk.OnClickSend);
        },
    };

    static partial void AddMeta(Handles h) => Root("RunDurationTool").AddComponent<RunDurationTool>();

    static partial void AddMetaUI(UIManager ui)
    {
        var t = ui.transform;
        ui.dev = Child("DevOverlay", t).gameObject;
        var controls = ui.cheatControls = Child("CheatControls", t).gameObject.AddComponent<CheatControls>();

        // The cheat menu: its toggle opens the panel; the default panel's controls call the cheats.
        var menu = ui.cheatMenu = Child("CheatMenu", t).gameObject.AddComponent<CheatMenu>();
        var mt = menu.transform;
        menu.canvasGroup = menu.gameObject.AddComponent<CanvasGroup>();
        menu.cheatToggle = Child("CheatToggle", mt).gameObject.AddComponent<Toggle>();
        menu.cheatToggle.onValueChanged.AddListener(menu.ToggleCheatsPanel);
        menu.cheatButtonText = Text("Label", menu.cheatToggle.transform);
        menu.cheatsPanel = Hidden("CheatsPanel", mt);
        var panel = (menu.defaultCheatsPanel = Child("Default", menu.cheatsPanel.transform).gameObject).transform;
        menu.customCheatsPanel = Hidden("Custom", menu.cheatsPanel.transform);
        menu.cancelCustomCheatsButton = Button("Back", menu.cheatsPanel.transform, menu.CloseCustomCheats).gameObject;
        Button("Add coins", panel, () => controls.AddCoins(100));
        Button("Heal 1 HP", panel, controls.HealOneHp);
        Button("Take 1 damage", panel, controls.TakeOneDamage);
        Button("Kill all enemies", panel, controls.KillAllEnemies);
        Button("Open portal", panel, controls.OpenPortal);
        Button("Give minor power", panel, controls.GiveMinorPower);
        Button("Go to room", panel, controls.GoToRoom);
        Button("Go to WIP level", panel, controls.GoToWipLevel);
        Button("Erase achievements", panel, controls.EraseAchievement);
        var speed = Child("GameSpeed", panel).gameObject.AddComponent<Slider>();
        speed.wholeNumbers = true;
        speed.maxValue = 4;
        speed.onValueChanged.AddListener(controls.SetGameSpeed);
        speed.onValueChanged.AddListener(_ => menu.UpdateSpeedSlider());
        menu.speedSlider = Text("SpeedText", speed.transform);
        Toggle2 Toggle(string name, UnityEngine.Events.UnityAction<bool> onChange)
        {
            var toggle = Child(name, panel).gameObject.AddComponent<Toggle2>();
            toggle.onValueChanged.AddListener(onChange);
            return toggle;
        }
        menu.enemiesDontPlay = Toggle("Enemies don't play", controls.ToggleEnemiesDontPlay);
        menu.heroCantDrown = Toggle("Hero can't drown", controls.ToggleHeroCantDrown);
        menu.videoControls = Toggle("Video controls", controls.ToggleVideoControls);
        menu.dealOneDamage = Toggle("Deal one damage", controls.ToggleDealOneDamage);
        menu.dodgeEverything = Toggle("Dodge everything", controls.ToggleDodgeEverything);
        menu.moveEverywhere = Toggle("Move everywhere", controls.ToggleMoveEverywhere);
        menu.oneShotEveryone = Toggle("One-shot everyone", controls.ToggleOneShotEveryone);
        var flags = new List<Toggle2> { menu.dealOneDamage, menu.dodgeEverything, menu.moveEverywhere, menu.oneShotEveryone };
        menu.allOfTheAbove = Toggle("All of the above", on => controls.ToggleAllOfTheAbove(on, flags));
        var button = Prefab("CheatButton").AddComponent<Button2>();
        Text("Text", button.transform);
        Child("Icon", button.transform).gameObject.AddComponent<Image>();
        menu.cheatButtonPrefab = button;

        // The bug reporter: its open button, the form, and the thank-you line.
        var bug = ui.bugReporter = Child("BugReporter", t).gameObject.AddComponent<BugReporter>();
        var bt = bug.transform;
        bug.openButton = Button("ReportBug", t, () => bug.SetOpen(true)).gameObject;
        bug.canvasGroup = bug.gameObject.AddComponent<CanvasGroup>();
        bug.canvasGroup.alpha = 0;
        bug.feedbackType = Child("Type", bt).gameObject.AddComponent<TMP_Dropdown>();
        bug.feedbackType.options.AddRange(new[] { new TMP_Dropdown.OptionData("Bug"), new TMP_Dropdown.OptionData("Feedback"), new TMP_Dropdown.OptionData("Crash") });
        bug.description = Child("Description", bt).gameObject.AddComponent<TMP_InputField>();
        bug.contactInfo = Child("Contact", bt).gameObject.AddComponent<TMP_InputField>();
        bug.GDPRCheckbox = Child("GDPR", bt).gameObject.AddComponent<Toggle>();
        bug.sendButton = Button("Send", bt, bug.PressSendButton);
        bug.sendButtonText = Text("Label", bug.sendButton.transform);
        Button("Close", bt, () => bug.SetOpen(false));
        bug.thankYouMessage = Text("ThankYou", t);
        bug.thankYouMessage.alpha = 0;

        // The demo end screen: parked above the screen until a demo's run is over.
        var demo = ui.demoEndScreen = Child("DemoEndScreen", t).gameObject.AddComponent<DemoEndScreen>();
        demo.canvasGroup = demo.gameObject.AddComponent<CanvasGroup>();
        demo.holder = Hidden("Holder", demo.transform);
        demo.wishlistFX = Child("WishlistFX", demo.holder.transform).gameObject.AddComponent<RawImage>();
        Button("Wishlist", demo.holder.transform, demo.AddToWishlist);
        Button("Discord", demo.holder.transform, demo.OpenDiscordInvite);
        Button("Resume", demo.holder.transform, demo.Resume);
    }
}
