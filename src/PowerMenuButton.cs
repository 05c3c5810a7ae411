/*
 * Shows a menu button only when its count is positive, fills the localized label with that count,
 * and makes the button clickable.
 */
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

public class PowerMenuButton : MonoBehaviour
{
    public LocalizedString textLabel;
    public TMP_Text text;
    public Button button;

    public void Init(int variable)
    {
        gameObject.SetActive(variable > 0);
        text.text = Utils.Format(textLabel.GetLocalizedString(), variable);
        button.interactable = true;
    }
}
