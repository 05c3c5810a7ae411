/*
 * Plays an invoker's invoke sounds: one-shots at its position and one held charge loop attached to
 * the object. The component remembers whether the loop was playing when it was disabled and
 * restarts it on the next enable. Start and stop keep invokeLoopActive in step with the loop.
 */
using FMOD.Studio;
using UnityEngine;

public class W3InvokerSounds : MonoBehaviour
{
    public W3InvokerSoundData w3InvokerSounds;
    private EventInstance aboutToInvokeLoopInstance;
    /// <summary>
    /// True between a start and the next stop of the charge loop.
    /// </summary>
    private bool invokeLoopActive;
    /// <summary>
    /// Set on disable and consumed on the next enable.
    /// </summary>
    private bool resumeLoopOnEnable;

    void OnDisable()
    {
        // Captured before stopping, because StopInvokeChargedLoop clears invokeLoopActive.
        resumeLoopOnEnable = invokeLoopActive;
        StopInvokeChargedLoop();
    }

    void OnEnable()
    {
        // On the first enable the flag is still false, so nothing starts; it is cleared before
        // restarting so a later enable does not restart the loop again.
        if (!resumeLoopOnEnable) return;
        resumeLoopOnEnable = false;
        StartInvokeChargedLoop();
    }

    void StartInvokeChargedLoop()
    {
        StopInvokeChargedLoop();
        aboutToInvokeLoopInstance = SoundUtils.StartLoop(w3InvokerSounds?.invokeChargedLoop, gameObject);
        invokeLoopActive = true;
    }

    void StopInvokeChargedLoop()
    {
        SoundUtils.StopLoop(aboutToInvokeLoopInstance);
        invokeLoopActive = false;
    }

    public void InvokeChargeAnimStart()
    {
        SoundUtils.OneShot(w3InvokerSounds?.invokeChargeAnimStart, transform.position);
    }

    public void InvokeChargeAnimEnd()
    {
        SoundUtils.OneShot(w3InvokerSounds?.invokeChargeAnimEnd, transform.position);
        StartInvokeChargedLoop();
    }

    public void InvokeUnleashAnimStart()
    {
        StopInvokeChargedLoop();
        SoundUtils.OneShot(w3InvokerSounds?.invokeUnleashAnimStart, transform.position);
    }

    public void InvokeUnleashAnimEnd()
    {
        SoundUtils.OneShot(w3InvokerSounds?.invokeUnleashAnimEnd, transform.position);
    }

    public void InvokeChargeVFXStart()
    {
        StartInvokeChargedLoop();
    }

    public void InvokeChargeVFXStop()
    {
        StopInvokeChargedLoop();
    }

}
