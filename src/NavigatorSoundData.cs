/*
 * Inspector-assigned asset with FMOD events for the first-world boss Navigator: falling, landing,
 * starting and looping flight, a protect spell and reloading.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/BOSS W1 Navigator")]
public class NavigatorSoundData : ScriptableObject {
    public EventReference fallDown = default;
    public EventReference land = default;
    public EventReference flyStart = default;
    public EventReference flyLoop = default;
    public EventReference protectSpell = default;
    public EventReference reload = default;
}
