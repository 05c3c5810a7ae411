/*
 * Shows a confirmation popup and passes on its answer. SetAction activates the popup; when it was
 * inactive, this runs OnEnable before OnOpen fires. OnEnable locks the settings canvas group and
 * moves UI selection to the cancel button, keeping the previous selection in formerSelected.
 * Interact runs the stored action and then hides the popup, while Cancel only hides it. Hiding
 * runs OnDisable, which undoes those steps before OnConfirm or OnCancel fires.
 */
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class ConfirmPopup : MonoBehaviour
{
    public UnityEvent OnOpen;
    public UnityEvent OnHoverButton;
    public UnityEvent OnUnhoverButton;
    public UnityEvent OnCancel;
    public UnityEvent OnConfirm;

    public bool editState;

    [FoldoutGroup("State")]
    public UnityEvent OnInteract;

    [FoldoutGroup("State")]
    public GameObject formerSelected;

    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public CanvasGroup canvasGroup;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public Selectable cancelButton;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public GameObject title;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public GameObject titlePlusSubtitle;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public CanvasGroup settingsCanvasGroup;

    public void OnEnable()
    {
        settingsCanvasGroup.interactable = false;
        canvasGroup.interactable = true;
        formerSelected = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(cancelButton.gameObject);
    }

    public void OnDisable()
    {
        settingsCanvasGroup.interactable = true;
        canvasGroup.interactable = false;
        EventSystem.current?.SetSelectedGameObject(formerSelected);
        // Each close falls back to the title-only layout.
        DisplaySubtitle(false);
    }

    public void SetAction(UnityAction action)
    {
        gameObject.SetActive(true);
        // RemoveAllListeners drops only listeners added from code, such as the actions of earlier
        // SetAction calls; listeners set in the inspector stay and also run.
        OnInteract.RemoveAllListeners();
        OnInteract.AddListener(action);
        OnOpen.Invoke();
    }

    public void SetAction(UnityEvent newEvent)
    {
        gameObject.SetActive(true);
        // The caller's event object is used as is, so a later SetAction(UnityAction) clears
        // listeners on that same object.
        OnInteract = newEvent;
        OnOpen.Invoke();
    }

    public void DisplaySubtitle(bool active)
    {
        title.SetActive(!active);
        titlePlusSubtitle.SetActive(active);
    }

    public void HoverButton()
    {
        OnHoverButton.Invoke();
    }

    public void UnhoverButton()
    {
        OnUnhoverButton.Invoke();
    }

    public void Interact()
    {
        OnInteract.Invoke();
        // The action may destroy or close the popup. this != null uses Unity's destroyed-object
        // check, so in that case SetActive is skipped.
        if (this != null && gameObject != null && gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
        }
        OnConfirm.Invoke();
    }

    public void Cancel()
    {
        gameObject.SetActive(false);
        OnCancel.Invoke();
    }
}
