/*
 * Inspector-assigned asset holding an interactible object's FMOD events: interaction, hover and
 * unhover, a drone, and activate or deactivate.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Interactible")]
public class InteractibleSoundData : ScriptableObject {
    public EventReference interact = default;
    public EventReference hover = default;
    public EventReference unhover = default;

    public EventReference drone = default;
    
    public EventReference activate = default;
    public EventReference deactivate = default;
}
