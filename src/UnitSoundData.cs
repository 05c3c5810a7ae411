/*
 * A data asset for a unit's sounds. It combines nested assets for body type, weapon and grunts
 * with FMOD event references for the unit's own turn, hover, freeze and drown moments.
 */
using UnityEngine;
using FMODUnity;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Unit")]
public class UnitSoundData : ScriptableObject
{
    public BodyTypeSoundData bodyType;
    /// <summary>
    /// WeaponSoundData holds the attack, reload and fall references.
    /// </summary>
    public WeaponSoundData weapon;
    public GruntsSoundData grunts;

    public EventReference hover;
    public EventReference attackNextTurn;
    public EventReference playNextTurn;
    public EventReference idleBreakAnim;
    public EventReference turnStart;
    public EventReference turnEnd;
    public EventReference attackStart;
    public EventReference freezeStart;
    public EventReference freezeStop;
    public EventReference drown;
}
