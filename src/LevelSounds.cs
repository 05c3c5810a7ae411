/*
 * Holds references to shared sound assets for level events, and plays the quest-complete sound on
 * the hero's game object.
 */
using UnityEngine;

public class LevelSounds : MonoBehaviour
{
    // Inspector
    public UXUISoundData UXUISounds;
    public GlobalSoundsData GlobalSounds;

    public void LevelStart(LevelManager.LevelData levelData)
    {
    }

    public void LevelEnd(LevelManager.LevelData levelData)
    {
    }

    public void QuestComplete()
    {
        // This one-shot is attached to the hero's game object rather than to this object.
        SoundUtils.OneShot(UXUISounds?.questComplete, Managers.HERO.gameObject);
    }
}
