/*
 * Inspector-assigned asset holding the turtle's two FMOD events, one for being petted and one for
 * celebrating.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Turtle")]
public class TurtleSoundData : ScriptableObject {
    public EventReference pet = default;
    public EventReference celebration = default;
}
