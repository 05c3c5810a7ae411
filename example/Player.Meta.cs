// The meta area's player helpers: typing into a text field, pressing a keyboard key (read by the
// game's legacy key polling), and the cheat menu's controls, found by their names in the room's UI.
using System.Linq;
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

    public static void PressKey(KeyCode key)
    {
        Input.PressKey(key);
        EngineHost.Step();
    }

    // A control of the UI by its name (hidden ones too: ClickButton refuses them).
    public static T UI<T>(string name) where T : Component
        => Managers.UI.gameObject.GetComponentsInChildren<T>(true).FirstOrDefault(c => c.name == name);

    public static bool ClickButton(string name) => ClickButton(UI<Button>(name));

    // One of the buttons that the cheat menu lists (OpenCustomCheats), by its label.
    public static bool ClickCheatListed(string label) => ClickButton(Managers.UI.cheatMenu.customCheatsPanel.GetComponentsInChildren<Button>()
        .FirstOrDefault(b => b.GetComponentInChildren<TMP_Text>().text == label));
}
