/*
 * A settings row that acts as a button, checkbox, dropdown or slider, depending on param. It turns
 * UI callbacks into its interact events and turns stored values back into control positions. Awake
 * chains each interact event to its sound event, so every interaction also fires the matching
 * sound. Dropdowns can map option indices to a list of int values. Sliders can map their
 * normalized position to a minAndMax range. Setters and interact handlers apply the same mapping
 * in opposite directions. Interact handlers do nothing while the item is inactive in the
 * hierarchy.
 */
using Renrovio.CoolUtils;
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using FMODUnity;

public class UIPanelItem : MonoBehaviour
{
    /// <summary>
    /// None makes the item a plain button. Bool, Int and Float match a toggle, a dropdown and a
    /// slider.
    /// </summary>
    public enum Param
    {
        None,
        Bool,
        Int,
        Float
    }
    public bool showAllEvents;
    public UnityEvent2 OnInteract;
    [ShowIf("@convertValueToInt && remapSlider")]
    public List<int> dropdownValues;
    [ShowIf("@IsButton()")]
    public Param param;

    public bool remapSlider;
    [ShowIf("@remapSlider")]
    public Vector2 minAndMax;
    [ShowIf("@IsButton()")]
    public bool askForConfirmation;
    [ShowIf("@displayPopupSubtitle && IsButton()")]
    public bool displayPopupSubtitle;
    [ShowIf("@IsDropdown()")]
    public bool convertValueToInt;
    [ShowIf("@showAllEvents")]
    public UnityEvent2 OnHoverEnter, OnHoverExit, OnInteractSfx;
    [ShowIf("@showAllEvents")]
    public UnityEvent2<bool> OnInteractBoolSfx;
    [ShowIf("@showAllEvents")]
    public UnityEvent2 OnOpenDropdownSfx, OnSelectDropdownItemSfx;
    [ShowIf("@showAllEvents")]
    public UnityEvent2<int> OnInteractIntSfx;
    [ShowIf("@showAllEvents")]
    public UnityEvent2<float> OnInteractFloatSfx;
    [ShowIf("@showAllEvents")]
    public UnityEvent2<bool> OnInteractBool;
    [ShowIf("@showAllEvents")]
    public UnityEvent2<int> OnInteractInt;
    [ShowIf("@showAllEvents")]
    public UnityEvent2<float> OnInteractFloat;
    [ShowIf("@editState")]
    public TMP_Text title;
    [ShowIf("@editState")]
    public TMP_Text subtitle;
    [ShowIf("@editState")]
    public ConfirmPopup confirmPopup;

    [ShowIf("@IsCheckBox()")]
    public Toggle toggle;
    [ShowIf("@IsDropdown()")]
    public TMP_Dropdown dropdown;
    [ShowIf("@IsSlider()")]
    public Slider slider;

    /// <summary>
    /// showAllEvents makes every Is check true, so the inspector shows all controls and events at
    /// once.
    /// </summary>
    public bool IsButton() => param == Param.None || showAllEvents;
    public bool IsCheckBox() => param == Param.Bool || showAllEvents;
    public bool IsDropdown() => param == Param.Int || showAllEvents;
    public bool IsSlider() => param == Param.Float || showAllEvents;

    public void AADebug(string s)
    {
        Debug.Log(s);
    }

    public void SetTitle(string newTitle, string newSubtitle, bool enableSubtitle = false)
    {
        // Renames the GameObject as well, so the hierarchy shows the row's title.
        name = newTitle;
        title.text = newTitle;
        
        // Rows without a subtitle text only get their title set.
        if (subtitle == null) return;

        if (enableSubtitle)
            subtitle.text = newSubtitle;
        subtitle.gameObject.SetActive(enableSubtitle);
    }

    public void SetValues(List<string> labels)
    {
        dropdown.options =
            labels.Select(
                s => new TMP_Dropdown.OptionData(s)).ToList();
    }

    /// <summary>
    /// Adds the sound events as listeners once, so calling Awake again would play each sound twice.
    /// </summary>
    public void Awake()
    {
        OnInteract.AddListener(OnInteractSfx.Invoke);
        OnInteractBool.AddListener(OnInteractBoolSfx.Invoke);
        OnInteractInt.AddListener(OnInteractIntSfx.Invoke);
        OnInteractFloat.AddListener(OnInteractFloatSfx.Invoke);
    }

    public void SetToggleValue(bool b) => toggle.isOn = b;

    public void SetSliderValue(float f)
    {
        // With remapping, f is a value inside minAndMax: a range of (0, 200) and f = 50 gives a
        // normalized 0.25. Without remapping, f is a fraction spread over the slider's own limits.
        if (remapSlider)
            slider.normalizedValue = f.Prel(minAndMax.x, minAndMax.y);
        else
            slider.value = f.Lerp(slider.minValue, slider.maxValue);
    }

    public void SetDropdownValue(int i)
    {
        // Converted dropdowns are driven by value, not index. A value missing from dropdownValues
        // gives IndexOf -1.
        dropdown.value = convertValueToInt ? dropdownValues.IndexOf(i) : i;
    }
    public void SetDropdownValue(Vector2Int v2i) => SetDropdownValue($"{v2i.x}x{v2i.y}");
    public void SetDropdownValue(string s)
    {
        // Selects the option whose text matches exactly. The Vector2Int overload builds text such
        // as "1920x1080" for this search, and no match gives -1.
        dropdown.value = dropdown.options.FindIndex(od => od.text == s);
    }

    public void HoverEnter()
    {
        OnHoverEnter.Invoke();
    }
    public void HoverExit()
    {
        OnHoverExit.Invoke();
    }

    public void Interact()
    {
        if (!gameObject.activeInHierarchy) return;
        // With confirmation, the confirm popup receives OnInteract to run later instead of
        // invoking it now.
        if (askForConfirmation)
            confirmPopup.SetAction(OnInteract);
        else
            OnInteract.Invoke();
        if (displayPopupSubtitle)
            confirmPopup.DisplaySubtitle(true);
    }

    public void InteractBool(bool b)
    {
        if (!gameObject.activeInHierarchy) return;
        OnInteractBool.Invoke(b);
    }
    public void OpenDropdown() => OnOpenDropdownSfx.Invoke();
    public void SelectDropdownItem() => OnSelectDropdownItemSfx.Invoke();

    public void InteractInt(int i)
    {
        if (!gameObject.activeInHierarchy) return;
        // Inverse of SetDropdownValue(int): the chosen index is turned back into its listed value,
        // so index 2 sends dropdownValues[2].
        OnInteractInt.Invoke(convertValueToInt ? dropdownValues[i] : i);
    }

    public void InteractFloat(float f)
    {
        if (!gameObject.activeInHierarchy) return;
        // With remapping, the slider's own position is read and spread back over minAndMax, and f
        // is ignored. A normalized 0.25 with a range of (0, 200) sends 50.
        OnInteractFloat.Invoke(remapSlider ? slider.normalizedValue.Lerp(minAndMax.x, minAndMax.y) : f);
    }
}
