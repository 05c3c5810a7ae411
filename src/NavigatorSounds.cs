/*
 * Handles a navigator's sounds: one-shots at its position for falling, landing, protecting and
 * reloading, plus a fly loop. The fly loop is started by FlyStart and stopped by Protect, Reload,
 * disable or destroy.
 */
using UnityEngine;
using FMODUnity;

public class NavigatorSounds : MonoBehaviour
{
    public NavigatorSoundData navigatorSounds;

    FMOD.Studio.EventInstance flyLoopInstance;

    void StopFlyLoop() { SoundUtils.StopLoop(flyLoopInstance); }
    
    public void Fall() { SoundUtils.OneShot(navigatorSounds?.fallDown, this.transform.position); }
    public void Land() { SoundUtils.OneShot(navigatorSounds?.land, this.transform.position); }
    public void FlyStart()
    {
        SoundUtils.OneShot(navigatorSounds?.flyStart, this.transform.position);
        // The previous fly loop is stopped before the handle is replaced, so repeated FlyStart
        // calls keep only the newest handle.
        StopFlyLoop();
        flyLoopInstance = SoundUtils.StartLoop(navigatorSounds?.flyLoop, this.gameObject);
    }
    public void Protect() 
    { 
        // Protect ends flight, so the loop stops before the spell sound plays.
        StopFlyLoop();
        SoundUtils.OneShot(navigatorSounds?.protectSpell, this.transform.position);
    }
    public void OnDisable() { StopFlyLoop(); }
    public void OnDestroy() { StopFlyLoop(); }

    public void Reload()
    {
        StopFlyLoop();
        SoundUtils.OneShot(navigatorSounds?.reload, this.transform.position);
    }
}
