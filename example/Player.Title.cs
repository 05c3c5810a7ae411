// The player in the menus: clicks a menu entry as the EventSystem sends a pointer click (to every
// handler on it), picks a dropdown option, and starts a new game from the title screen.
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public static partial class Player
{
    public static bool ClickMenu(Component entry)
    {
        if (entry == null || !entry.gameObject.activeInHierarchy) return false;
        var click = new PointerEventData(EventSystem.current);
        foreach (var handler in entry.GetComponents<IPointerClickHandler>())
            if (!(handler is Behaviour b) || b.enabled) handler.OnPointerClick(click);
        EngineHost.Step();
        return true;
    }

    public static void PickOption(TMP_Dropdown dropdown, int index)
    {
        dropdown.value = index;
        EngineHost.Step();
    }

    // New game on the title screen; over a save, the game asks first and the player confirms.
    // True once the game has asked for the next scene.
    public static bool StartNewGame()
    {
        bool ok = ClickMenu(TitleScenes.NewGameEntry);
        if (TitleScenes.menu.confirmPopup.gameObject.activeSelf) ok &= ClickButton(TitleScenes.titleConfirm);
        return ok && TitleScenes.menu.transition.gameObject.activeSelf;
    }
}
