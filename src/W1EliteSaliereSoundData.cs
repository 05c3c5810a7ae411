/*
 * Inspector-assigned asset holding a single FMOD event for the first-world elite Saliere's
 * backflip.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Elite Saliere")]
public class W1EliteSaliereSoundData : ScriptableObject {
    public EventReference backflip = default;
}
