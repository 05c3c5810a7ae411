using WelriNia.InputControl;
using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Submit and cancel act only while the ascension menu is active; any other prompt ignores them.
/// </summary>
public class InputsUIPrompt : InputLayer
{
    public override void Submit()
    {
        if (Managers.UI?.ascensionMenu?.activeInHierarchy == true)
        {
            Managers.UI.ValidateAscension();
        }
    }

    public override void Cancel()
    {
        if (Managers.UI?.ascensionMenu?.activeInHierarchy == true)
        {
            Managers.UI.CloseCalamityMenu();
        }
    }

    public override void Escape()
    {
        Cancel();
    }


    /// <summary>
    /// The tutorial box takes priority over the ascension menu, and null is returned when neither
    /// is showing.
    /// </summary>
    public override CanvasGroup GetCanvasGroup()
    {

        if (Managers.UI?.tutorialBox?.open == true)
        {
            return Managers.UI?.tutorialBox?.holder?.GetComponent<CanvasGroup>();
        }

        if (Managers.UI?.ascensionMenu != null && Managers.UI?.ascensionMenu?.activeInHierarchy == true)
        {
            return Managers.UI?.ascensionCanvasGroup;
        }

        return null;
    }


    /// <summary>
    /// The priority is the tutorial box, then the ascension menu, then the unlock popup.
    /// </summary>
    public override GameObject GetFirstSelected()
    {
        if (Managers.UI?.tutorialBox?.open == true)
        {
            return Managers.UI?.tutorialBox?.okButton;
        }
        if (Managers.UI?.ascensionMenu?.activeInHierarchy == true)
        {
            return Managers.UI?.ascensionSlider?.gameObject;
        }

        if (Managers.UI?.unlockPopup?.uiPanel?.isActiveAndEnabled == true)
        {
            return Managers.UI?.unlockPopup?.uiPanel?.firstSelected;
        }
        return null;
    }
}
