using UnityEngine;
using FMODUnity;

/// <summary>
/// Portal sounds: an optional activation one-shot and a drone started on activation.
/// </summary>
public class PortalSounds : MonoBehaviour
{
    // ON ACTIVATE
    [SerializeField] bool onActivate = false;
    [SerializeField] EventReference onActivateEventRef;

    // DRONE LOOP
    [SerializeField] bool droneLoop = false;
    [SerializeField] EventReference droneLoopEventRef;
    FMOD.Studio.EventInstance droneLoopInstance;

    /// <summary>
    /// Stops only if the drone flag is set and an instance exists.
    /// </summary>
    void StopUpdateLoop() { if (droneLoop && droneLoopInstance.isValid()) { SoundUtils.StopLoop(droneLoopInstance); } }

    public void OnActivate()
    {
        if (onActivate) { SoundUtils.OneShot(onActivateEventRef, transform.position); }
        // Starts only with the flag on; each new activation overwrites the previous handle.
        if (droneLoop) { droneLoopInstance = SoundUtils.StartLoop(droneLoopEventRef, gameObject); }
    }

    public void OnDestroy() { StopUpdateLoop(); }
}
