/*
 * Holds one boss's presentation assets as an editor-created asset: localized name and title, two
 * portraits, FMOD events for pop-up, name slide and grunt, and its dialogue.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Boss Data", fileName = "New Boss Data")]
public class BossData : ScriptableObject
{
    public LocalizedString bossName;
    public LocalizedString bossTitle;
    public Sprite bossDisplayedPortrait;
    public Sprite bossDisplayedPortrait2;
    public EventReference bossPopUpSound;
    public EventReference bossNameSlideInSound;
    public EventReference bossNameSlideOutSound;
    public EventReference bossGruntSound;
    public NPCDialogueData bossDialogue;
    
    public bool portraitIsBlackDuringDialogue;
}
