/*
 * Plays non-spatial one-shots from a shared UXUISoundData asset for generic input fields,
 * checkboxes, dropdowns and sliders. Each method picks exactly one event reference.
 */
using UnityEngine;

/// <summary>
/// Manage a few action related to UI sound management
/// </summary>
public class UIInputFieldSounds : MonoBehaviour
{
    public UXUISoundData UXUISounds;

    public void GenericInputHoverSound()
    {
        SoundUtils.OneShot(UXUISounds?.genericInputHoverSound);
    }

    public void GenericInputUnhoverSound()
    {
        SoundUtils.OneShot(UXUISounds?.genericInputUnhoverSound);
    }

    /// <summary>
    /// A field click uses the genericTextButtonClick reference.
    /// </summary>
    public void GenericFieldClick()
    {
        SoundUtils.OneShot(UXUISounds?.genericTextButtonClick);
    }
    /// <summary>
    /// The checkbox state chooses the sound: true plays genericCheckboxCheck and false plays
    /// genericCheckboxUncheck.
    /// </summary>
    public void GenericCheckboxInteract(bool value)
    {
        SoundUtils.OneShot(value? UXUISounds?.genericCheckboxCheck : UXUISounds?.genericCheckboxUncheck);
    }
    public void GenericDropdownOpen()
    {
        SoundUtils.OneShot(UXUISounds?.genericDropdownOpen);
    }
    public void GenericDropdownClose()
    {
        SoundUtils.OneShot(UXUISounds?.genericDropdownClose);
    }
    /// <summary>
    /// The slider value is ignored, so every change plays the same sound.
    /// </summary>
    public void GenericSliderInteract(float value)
    {
        SoundUtils.OneShot(UXUISounds?.genericSliderInteract);
    }
}
