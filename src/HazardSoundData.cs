/*
 * Inspector-assigned asset holding a hazard's FMOD events: a drone, turning dangerous, starting,
 * per-element outcomes, hover feedback and activation toggling.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Hazard")]
public class HazardSoundData : ScriptableObject {
    public EventReference hazardDrone = default;
    public EventReference hazardBecomesDangerous = default;

    public EventReference hazardStart = default;

    /// <summary>
    /// Each hazard element can report a touch, damage, a miss or creating cover as separate events.
    /// </summary>
    public EventReference hazardElementTouch = default;
    public EventReference hazardElementDamage = default;
    public EventReference hazardElementMiss = default;
    public EventReference hazardElementCreateCover = default;

    public EventReference hazardHover = default;
    public EventReference hazardUnhover = default;

    public EventReference activate = default;
    public EventReference deactivate = default;
}
