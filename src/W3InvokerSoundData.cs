/*
 * A data asset holding FMOD event references for an invoker's charge and unleash animation
 * boundaries and the loop that holds while it is charged.
 */
using UnityEngine;
using FMODUnity;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Invoker W3")]
public class W3InvokerSoundData : ScriptableObject
{
    public EventReference invokeChargeAnimStart;
    public EventReference invokeChargeAnimEnd;
    public EventReference invokeChargedLoop;
    public EventReference invokeUnleashAnimStart;
    public EventReference invokeUnleashAnimEnd;
}
