/*
 * Plays the language-button hover-enter, hover-exit and click sounds from a shared UXUISoundData
 * asset as non-spatial one-shots.
 */
using UnityEngine;

public class LanguageButtonSounds : MonoBehaviour
{
    // Inspector
    public UXUISoundData UXUISounds;

    public void LanguageButtonHoverEnter()
    {
        SoundUtils.OneShot(UXUISounds?.languageSelectHoverEnter);
    }

    public void LanguageButtonHoverExit()
    {
        SoundUtils.OneShot(UXUISounds?.languageSelectHoverExit);
    }

    public void LanguageButtonClick()
    {
        SoundUtils.OneShot(UXUISounds?.languageSelectClick);
    }
}
