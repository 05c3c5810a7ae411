/*
 * Shows or hides its GameObject whenever the input control scheme changes, and applies the current
 * scheme right away in Awake.
 */
using UnityEngine;
using static InputManager;
public class EnableWithControlScheme : MonoBehaviour
{
    public enum SetActive
    {
        Nothing,
        Enable,
        Disable
    }
    public ControlScheme controlScheme;
    public SetActive visibility;

    public void Awake()
    {
        Managers.INPUT.OnChangeControlScheme.AddListener(UpdateVisibility);
        UpdateVisibility(Managers.INPUT.controlScheme);
    }
    public void OnDestroy()
    {
        Managers.INPUT.OnChangeControlScheme.RemoveListener(UpdateVisibility);
    }
    public void UpdateVisibility(ControlScheme scheme)
    {
        if (visibility == SetActive.Nothing)
            return;
        // Enable makes the object active only for the matching scheme, and Disable makes it
        // inactive only for that scheme.
        gameObject.SetActive((visibility == SetActive.Enable) == (scheme == controlScheme));
    }
}
