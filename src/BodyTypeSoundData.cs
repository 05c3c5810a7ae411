/*
 * Inspector-assigned asset holding the FMOD event references for one body type's movement sounds:
 * start, footsteps, reaching a new tile and finishing.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Body Type")]
public class BodyTypeSoundData : ScriptableObject {
    public EventReference startMovement = default;
    public EventReference footsteps = default;
    public EventReference reachNewTile = default;
    public EventReference finishMovement = default;
}
