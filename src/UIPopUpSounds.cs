/*
 * Plays pop-up open, confirm and cancel sounds, along with generic button hover and unhover
 * sounds, as non-spatial one-shots from a shared UXUISoundData asset.
 */
using UnityEngine;

/// <summary>
/// Manage a few action related to UI sound management
/// </summary>
public class UIPopUpSounds : MonoBehaviour
{
    public UXUISoundData UXUISounds;

    public void PopUpOpen()
    {
        SoundUtils.OneShot(UXUISounds?.genericPopUpOpen);
    }

    public void PopUpConfirm()
    {
        SoundUtils.OneShot(UXUISounds?.genericPopUpConfirm);
    }

    public void PopUpCancel()
    {
        SoundUtils.OneShot(UXUISounds?.genericPopUpCancel);
    }

    public void GenericButtonHoverSound()
    {
        SoundUtils.OneShot(UXUISounds?.genericButtonHoverSound);
    }

    public void GenericButtonUnhoverSound()
    {
        SoundUtils.OneShot(UXUISounds?.genericButtonUnhoverSound);
    }
}
