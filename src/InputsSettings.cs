using WelriNia.InputControl;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class InputsSettings : InputLayer
{
    public GameObject confirmPopup => Managers.UI.settings.confirmPopup.gameObject;

    /// <summary>
    /// This is null when the dropdown itself is selected, meaning it is closed. It is non-null only
    /// when focus sits on an item inside an open dropdown's list.
    /// </summary>
    public TMP_Dropdown currentlyOpenDropdown
    {
        get
        {
            if (EventSystem.current?.currentSelectedGameObject
                ?.GetComponent<TMP_Dropdown>() != null)
            {
                return null;
            }
            return EventSystem.current?.currentSelectedGameObject?.GetComponentInParent<TMP_Dropdown>();
        }
    }

    /// <summary>
    /// Each cancel undoes one level: the popup first, then an open dropdown, then a sub-tab back to
    /// the main tab, and finally the panel itself.
    /// </summary>
    public override void Cancel()
    {
        if (confirmPopup.activeInHierarchy)
        {
            confirmPopup.SetActive(false);
            return;
        }
        if (currentlyOpenDropdown != null)
        {
            currentlyOpenDropdown.Hide();
            return;
        }

        //Top Layer we close
        if (Managers.UI.settings.currentTab != Managers.UI.settings.mainMenu)
        {
            Managers.UI.settings.DisableTab();
        }
        else
        {
            Managers.UI.settings.uiPanel.Close();
        }
    }

    public override void Escape()
    {
        Cancel();
    }


    public override void Menu()
    {
    }

    public override void ViewBuild()
    {
    }

    public override CanvasGroup GetCanvasGroup()
    {
        return Managers.UI?.settings?.uiPanel?.canvasGroup;
    }

    public override GameObject GetFirstSelected()
    {
        return Managers.UI?.settings?.currentTab?.firstSelected?.gameObject;
    }
    public override ScrollRect GetScrollRect()
    {
        return Managers.UI?.settings?.scrollView;
    }


}
