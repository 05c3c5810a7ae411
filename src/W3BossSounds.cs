/*
 * Plays the boss's sounds: one-shots at its position and two independent held loops attached to
 * the object, one for the invoke charge and one for the lifted sword. Each loop starts at the end
 * of its wind-up animation or on its VFX start event. It stops on its release animation, its VFX
 * stop event, real death or destroy. Each start stops its own loop first, so repeated starts leave
 * at most one instance per loop.
 */
using FMOD.Studio;
using UnityEngine;

public class W3BossSounds : MonoBehaviour
{
    public W3BossSoundData w3BossSounds;
    /// <summary>
    /// Held from the end of the invoke charge until the unleash, VFX stop, real death or destroy.
    /// </summary>
    private EventInstance invokeChargedLoopInstance;
    /// <summary>
    /// Held from the end of the sword lift until the throw, VFX stop, real death or destroy.
    /// </summary>
    private EventInstance swordLiftedLoopInstance;

    void StartInvokeChargedLoop()
    {
        // Stopping first means a start from both the animation end and the VFX event leaves a
        // single instance.
        StopInvokeChargedLoop();
        invokeChargedLoopInstance = SoundUtils.StartLoop(w3BossSounds?.invokeChargedLoop, gameObject);
    }

    void StopInvokeChargedLoop()
    {
        SoundUtils.StopLoop(invokeChargedLoopInstance);
    }

    void StartSwordLiftedLoop()
    {
        StopSwordLiftedLoop();
        swordLiftedLoopInstance = SoundUtils.StartLoop(w3BossSounds?.swordLiftedLoop, gameObject);
    }

    void StopSwordLiftedLoop()
    {
        SoundUtils.StopLoop(swordLiftedLoopInstance);
    }

    public void InvokeChargeAnimStart()
    {
        SoundUtils.OneShot(w3BossSounds?.invokeChargeAnimStart, transform.position);
    }

    public void InvokeChargeAnimEnd()
    {
        SoundUtils.OneShot(w3BossSounds?.invokeChargeAnimEnd, transform.position);
        StartInvokeChargedLoop();
    }

    public void InvokeUnleashAnimStart()
    {
        StopInvokeChargedLoop();
        SoundUtils.OneShot(w3BossSounds?.invokeUnleashAnimStart, transform.position);
    }

    public void InvokeUnleashAnimEnd()
    {
        SoundUtils.OneShot(w3BossSounds?.invokeUnleashAnimEnd, transform.position);
    }

    public void SwordLiftAnimStart()
    {
        SoundUtils.OneShot(w3BossSounds?.swordLiftAnimStart, transform.position);
    }

    public void SwordLiftAnimEnd()
    {
        SoundUtils.OneShot(w3BossSounds?.swordLiftAnimEnd, transform.position);
        StartSwordLiftedLoop();
    }

    public void SwordThrowAnimStart()
    {
        StopSwordLiftedLoop();
        SoundUtils.OneShot(w3BossSounds?.swordThrowAnimStart, transform.position);
    }

    public void SwordThrowAnimEnd()
    {
        SoundUtils.OneShot(w3BossSounds?.swordThrowAnimEnd, transform.position);
    }

    public void InvokeChargeVFXStart()
    {
        StartInvokeChargedLoop();
    }

    public void InvokeChargeVFXStop()
    {
        StopInvokeChargedLoop();
    }

    public void SwordLiftedVFXStart()
    {
        StartSwordLiftedLoop();
    }

    public void SwordLiftedVFXStop()
    {
        StopSwordLiftedLoop();
    }

    /// <summary>
    /// Fake death only plays its one-shot; the held loops still end on the VFX stop events. Real
    /// death stops both held loops, then plays its one-shot.
    /// </summary>
    public void FakeDeath()
    {
        SoundUtils.OneShot(w3BossSounds?.fakeDeath, transform.position);
    }

    public void RealDeath()
    {
        StopInvokeChargedLoop();
        StopSwordLiftedLoop();
        SoundUtils.OneShot(w3BossSounds?.realDeath, transform.position);
    }

    /// <summary>
    /// Both loops are stopped here so neither held instance keeps playing after the boss object is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        StopInvokeChargedLoop();
        StopSwordLiftedLoop();
    }

    public void IntroAnimStart()
    {
        SoundUtils.OneShot(w3BossSounds?.introAnimStart, transform.position);
    }
}
