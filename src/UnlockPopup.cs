/*
 * Shows a popup for a newly gained power. It sets the power's name and big icon, then fills the
 * title and prompt with localized text looked up from the power's type.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Localization.Settings;
using static Power;
using UnityEngine.Localization;
using Sirenix.Serialization;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;

public class UnlockPopup : SerializedMonoBehaviour
{
    [Serializable]
    public class PowerType 
    {
        public string titlePrev => title.EditorPreview();
        public LocalizedString title;
        public string promptPrev => prompt.EditorPreview();
        public LocalizedString prompt;
    }

    /// <summary>
    /// Types missing from this map get no title or prompt update, so those fields keep their
    /// previous text.
    /// </summary>
    public Dictionary<Power.Type, PowerType> powerTypes;

    public UIPanel uiPanel;
    public TMP_Text title;
    public TMP_Text powerName;
    public TMP_Text prompt;
    public Image image;

    public void Open(Power newPower)
    {
        uiPanel.Open();

        powerName.text = newPower.displayName;
        image.sprite = newPower.bigIcon;

        // On a miss, TryGetValue leaves type null, and the method returns after setting only the
        // name and image.
        powerTypes.TryGetValue(newPower.type, out var type);
        if (type == null) { return; }
        title.text = type.title.GetLocalizedString();
        prompt.text = type.prompt.GetLocalizedString();
    }
}
