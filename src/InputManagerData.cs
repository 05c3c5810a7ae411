/*
 * Tuning asset for InputManager: pointer wake-up time, hold-to-repeat delays, cursor delay, and
 * which way the snapped up direction leans. The repeat flags require both this asset's switch and
 * the player's saved gameplay setting.
 */
using Renrovio;
using Renrovio.CoolUtils;
using UnityEngine;

[CreateAssetMenu(menuName = "Day of the Shell/Managers/InputManagerData", order = -100)]
public class InputManagerData : ScriptableObject
{
    public enum UpRoundsTo
    {
        UpLeft,
        UpRight
    }
    
    public float pointerWakingUpDuration;
    public bool keepMovingOnHoldMove;
    public bool keepMovingOnChangeDirection;
    public float firstMoveDelay;
    public float heldMoveDelay;
    public float cursorMoveDelay;
    public bool cursorCanHoverCovers;
    public UpRoundsTo upDirectionRoundsTo;
    
    public bool moveOnHoldDirection => keepMovingOnHoldMove && Managers.S.settingSave.gameplay.keepMovingOnHoldDirection;
    /// <summary>
    /// Ignoring direction changes only applies when hold-repeat is on.
    /// </summary>
    public bool ignoreDirectionChange => moveOnHoldDirection && keepMovingOnChangeDirection;

    /// <summary>
    /// Feeds GetCameraOrientOffset. The sign picks which side an exact midpoint falls on.
    /// </summary>
    public float secretOffset => upDirectionRoundsTo == UpRoundsTo.UpLeft ? .1f : -.1f;

    public float GetCursorMoveDelay(float distance)
    {
        // Steps longer than about 1 take the base delay times 1.414, roughly √2, which fits a
        // diagonal step.
        if(distance.IsAboutOrLowerThan(1)) return cursorMoveDelay;
        return cursorMoveDelay * 1.414f;
    }
}
