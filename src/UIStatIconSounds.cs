/*
 * Plays hover and unhover one-shots for stat icons from a UXUISoundData asset.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class UIStatIconSounds : MonoBehaviour
{
    public UXUISoundData UXUISounds;

    public void StatIconHoverSound()
    {
        SoundUtils.OneShot(UXUISounds?.statIconHoverSound);
    }

    public void StatIconUnhoverSound()
    {
        SoundUtils.OneShot(UXUISounds?.statIconUnhoverSound);
    }
}
