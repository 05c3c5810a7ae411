// The meta area's player helpers: typing into a text field, pressing a keyboard key (read by the
// game's legacy key polling), and the cheat menu's controls, found by their names in the room's UI.
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Player
{
    public static void Type(TMP_InputField field, string text)
    {
        field.text = text;
        EngineHost.Step();
    }

    // Runs frames until the forms service holds that many forms: its replies come in real time, so
    // each frame also gives it a millisecond.
    public static bool FormsReceived(int count) => WaitFor(() =>
    {
        if (GoogleForms.received.Count >= count) return true;
        Thread.Sleep(1);
        return false;
    });

    public static void PressKey(KeyCode key)
    {
        Input.PressKey(key);
        EngineHost.Step();
    }

    // A control by its name, in the room's UI or in a part of it (hidden ones too: ClickButton refuses them).
    public static T UI<T>(string name, Component under = null) where T : Component
        => (under ?? Managers.UI).gameObject.GetComponentsInChildren<T>(true).FirstOrDefault(c => c.name == name);

    public static bool ClickButton(string name, Component under = null) => ClickButton(UI<Button>(name, under));

    // The cheat menu's buttons and toggles, by their names.
    public static bool Cheat(string name) => ClickButton(name, Managers.UI.cheatMenu);

    public static Toggle CheatToggle(string name) => UI<Toggle>(name, Managers.UI.cheatMenu);

    // One of the buttons that the cheat menu lists (OpenCustomCheats), by its label.
    public static bool ClickCheatListed(string label) => ClickButton(Managers.UI.cheatMenu.customCheatsPanel.GetComponentsInChildren<Button>()
        .FirstOrDefault(b => b.GetComponentInChildren<TMP_Text>().text == label));
}
