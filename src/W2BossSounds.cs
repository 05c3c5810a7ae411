/*
 * Plays the boss's spell sounds: one-shots at its position and one held charge loop attached to
 * the object. The loop starts when the charge animation ends or the charge VFX starts. It stops on
 * unleash, VFX stop, death, disable or destroy.
 */
using FMOD.Studio;
using UnityEngine;

public class W2BossSounds : MonoBehaviour
{
    public W2BossSoundData w2BossSounds;
    private EventInstance spellChargedLoopInstance;

    void StartSpellChargeLoop()
    {
        // Stopping first means that when both the animation end and the VFX start fire, the second
        // start replaces the loop rather than leaving an older instance playing.
        StopSpellChargeLoop();
        spellChargedLoopInstance = SoundUtils.StartLoop(w2BossSounds?.spellChargeLoop, gameObject);
    }

    void StopSpellChargeLoop()
    {
        SoundUtils.StopLoop(spellChargedLoopInstance);
    }

    public void SpellChargeAnimStart()
    {
        SoundUtils.OneShot(w2BossSounds?.spellChargeAnimStart, transform.position);
    }

    public void SpellChargeAnimEnd()
    {
        SoundUtils.OneShot(w2BossSounds?.spellChargeAnimEnd, transform.position);
        StartSpellChargeLoop();
    }

    public void SpellUnleashAnimStart()
    {
        StopSpellChargeLoop();
        SoundUtils.OneShot(w2BossSounds?.spellUnleashAnimStart, transform.position);
    }

    public void SpellUnleashAnimEnd()
    {
        SoundUtils.OneShot(w2BossSounds?.spellUnleashAnimEnd, transform.position);
    }

    public void IntroAnimStart()
    {
        SoundUtils.OneShot(w2BossSounds?.introAnimStart, transform.position);
    }

    public void SpellChargeVFXStart()
    {
        StartSpellChargeLoop();
    }

    public void SpellChargeVFXStop()
    {
        StopSpellChargeLoop();
    }

    public void Death()
    {
        StopSpellChargeLoop();
    }

    public void OnDisable()
    {
        StopSpellChargeLoop();
    }

    public void OnDestroy()
    {
        StopSpellChargeLoop();
    }
}
