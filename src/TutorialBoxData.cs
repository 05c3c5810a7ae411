/*
 * Holds the clip and localized text that TutorialBox.OpenTutorialBox loads into its popup.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Video;

[CreateAssetMenu(menuName = "Day of the Shell/Data/Tutorial Box Data", order = -100)]
public class TutorialBoxData : ScriptableObject
{
    public VideoClip video;
    public LocalizedString description;
}
