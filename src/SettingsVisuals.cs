/*
 * Switches between settings tabs, one at a time, with mainMenu as the home tab. Every switch
 * blocks panel input for the slide duration and slides the old tab out and the new one in. It then
 * retitles the panel, points the scroll view at the new tab and shows the back button only away
 * from the main menu.
 */
using FMODUnity;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SettingsVisuals : MonoBehaviour
{
    public UnityEvent OnSwitchTab;

    public bool editState;

    [FoldoutGroup("State")]
    public SettingsTab currentTab;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public SettingsTab mainMenu;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public UIPanel uiPanel;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public TMP_Text title;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public GameObject backButton;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public ConfirmPopup confirmPopup;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public ScrollRect scrollView;

    public void EnableTab(SettingsTab newTab) // ENABLE
    {
        SwitchTab(newTab);
    }

    public void DisableTab() // DISABLE
    {
        SwitchTab(mainMenu);
    }

    public void DisableTabInstant() // instant disable
    {
        SwitchTab(mainMenu, 0);
    }

    public void SwitchTab(SettingsTab newTab, float duration = 0.25f)
    {
        // Switching to the current tab does nothing and does not fire OnSwitchTab.
        if (newTab == currentTab)
        {
            return;
        }
        uiPanel.DisableInputs(duration);

        // currentTab is null before the first switch, so no tab slides out then.
        currentTab?.Disable(duration);
        currentTab = newTab;
        currentTab?.Enable(duration);

        title.text = currentTab.title.GetLocalizedString().Format();
        scrollView.content = currentTab.rectTransform;
        backButton.SetActive(currentTab != mainMenu);
        OnSwitchTab.Invoke();
    }
}
