using UnityEngine;

/// <summary>
/// Manage a few action related to UI sound management
/// </summary>
public class UIPowerIconSounds : MonoBehaviour
{
    public UXUISoundData UXUISounds;

    public void PowerIconHoverSound()
    {
        SoundUtils.OneShot(UXUISounds?.powerIconHoverSound);
    }

    public void PowerIconUnhoverSound()
    {
        SoundUtils.OneShot(UXUISounds?.powerIconUnhoverSound);
    }
}
