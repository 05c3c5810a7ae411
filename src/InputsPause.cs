using WelriNia.InputControl;
using Renrovio.CoolUtils;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputsPause : InputLayer
{

    /// <summary>
    /// This is null when the pause menu or its popup is missing, and Cancel and Menu dereference it
    /// without a check.
    /// </summary>
    public GameObject confirmPopup => Managers.UI?.pauseMenu?.confirmPopup?.gameObject;



    public override void OnLayerChange()
    {
        base.OnLayerChange();
        // Power and weapon icon navigation is enabled only while pause is the top layer, so
        // covering layers cannot focus them.
        SetPowerPreview(Managers.INPUT.IsTopLayer(this));
    }

    /// <summary>
    /// An open confirm popup is closed first, and only a later cancel closes the pause menu.
    /// </summary>
    public override void Cancel()
    {
        if (confirmPopup.activeInHierarchy)
        {
            confirmPopup.SetActive(false);
            return;
        }
        Managers.UI.pauseMenu.Close();
    }
    
    public override void Escape()
    {
        Cancel();
    }

    public override void Menu()
    {
        // Menu does nothing while the confirm popup is open, so the menu cannot close underneath
        // it.
        if (confirmPopup.activeInHierarchy)
        {
          return;
        }

        Managers.UI.pauseMenu.Close();
    }


    public override void ViewBuild()
    {
        if (Managers.UI == null)
        {
            return;
        }

        // If the build is already being viewed, pause closes and the selection is cleared.
        // Otherwise focus moves to the weapon card, but only when that card is active.
        if (IsViewingBuild())
        {
            Managers.UI.pauseMenu.Close();
            DeselectUI();
           return;
        }
        var weaponCard = Managers.UI.hUD.weaponIcon?.gameObject;
        if (weaponCard != null && weaponCard.activeSelf)
        {
            EventSystem.current.SetSelectedGameObject(weaponCard);
        }

    }

    public override CanvasGroup GetCanvasGroup()
    {
        return Managers.UI?.pauseMenu?.canvasGroup;
    }

    public override GameObject GetFirstSelected()
    {
        return Managers.UI?.pauseMenu?.firstSelected;
    }


    public void SetPowerPreview(bool active)
    {

        if (Managers.UI?.hUD?.powerIconHolder == null)
        {
            return;
        }

        // The weapon icon is appended so it follows the same navigation rule as the power icons.
        // Each child needs a Selectable component.
        Managers.UI.hUD.powerIconHolder.Children()
        .Append(Managers.UI.hUD.weaponIcon.transform)
        .Select(c =>
        c.GetComponent<Selectable>())
        .ForEach(s =>
        s.SetNavigation(active ? Navigation.Mode.Automatic : Navigation.Mode.None));

        // The info card is hidden on deactivation so it does not stay on screen with no focused
        // icon.
        if (!active) {
            Managers.UI.hUD.powerIconInfoCard.gameObject.SetActive(false);
        }

    }
}
