using WelriNia.InputControl;
using Renrovio.CoolUtils;
using SRXD;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Menu, view build and cheat do nothing on the title screen.
/// </summary>
public class InputsTitleScreen : InputLayer
{
    public override void Menu() {}


    public override void ViewBuild() {}
    #region Cheat

    public override void Cheat()
    {
        
    }
    #endregion Cheat

    public override CanvasGroup GetCanvasGroup()
    {
        return Managers.TITLE != null
            ? Managers.TITLE.canvasGroup
            : null;
    }

    public override GameObject GetFirstSelected()
    {
        // With no title manager, focus goes to the last interactable active Selectable in the
        // scene. This throws if there is none.
        if (Managers.TITLE == null)
        {
            return UnityEngine.Object.FindObjectsOfType<Selectable>().LastOrDefault(s => s.interactable && s.gameObject.activeInHierarchy).gameObject;
        }


        // While the confirm popup is open, focus starts on cancel.
        if (Managers.TITLE.confirmPopup.isActiveAndEnabled)
        {
            return Managers.TITLE.confirmPopup.cancelButton.gameObject;
        }

        // Otherwise focus starts on the first active button under the holder, or null if none is
        // active.
        return Managers.TITLE.buttonsHolder.Children().Select(c =>
        c.gameObject).FirstOrDefault(c =>
        c.gameObject.activeSelf);


    }

    /// <summary>
    /// Cancel does nothing unless the confirm popup is showing.
    /// </summary>
    public override void Cancel()
    {
        if (Managers.TITLE.confirmPopup.isActiveAndEnabled)
        {
            Managers.TITLE.confirmPopup.Cancel();
        }
    }

    public override void Escape()
    {
        Cancel();
    }
}
