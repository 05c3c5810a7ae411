/*
 * A data asset holding one boss's FMOD event references: invoke charge and unleash animation
 * boundaries, a loop that holds while the invoke is charged, sword lift and throw boundaries with
 * a loop while the sword is lifted, separate fake and real deaths, and an intro.
 */
using UnityEngine;
using FMODUnity;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/BOSS W3")]
public class W3BossSoundData : ScriptableObject
{
    public EventReference invokeChargeAnimStart;
    public EventReference invokeChargeAnimEnd;
    public EventReference invokeChargedLoop;
    public EventReference invokeUnleashAnimStart;
    public EventReference invokeUnleashAnimEnd;
    public EventReference swordLiftAnimStart;
    public EventReference swordLiftAnimEnd;
    public EventReference swordLiftedLoop;
    public EventReference swordThrowAnimStart;
    public EventReference swordThrowAnimEnd;
    public EventReference fakeDeath;
    public EventReference realDeath;
    public EventReference introAnimStart;
}
