/*
 * A data asset holding a weapon's FMOD event references for the attack start, three
 * animation-event points, the try, impact and miss outcomes, and its depleted, reload and fall
 * moments.
 */
using UnityEngine;
using FMODUnity;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Weapon")]
public class WeaponSoundData : ScriptableObject
{
    public EventReference attackStart;
    public EventReference attackAnimEvent1;
    public EventReference attackAnimEvent2;
    public EventReference attackAnimEvent3;
    public EventReference attackTry;
    public EventReference attackImpact;
    public EventReference attackMiss;

    public EventReference depleted;
    public EventReference reload;
    public EventReference fall;
}
