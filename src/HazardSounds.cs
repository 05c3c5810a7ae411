/*
 * Plays a hazard's sounds from a HazardSoundData asset: a drone loop tied to this object's
 * lifecycle, plus one-shots at the object's position when hazard events happen. Hover and unhover
 * also set the drone's "Hover" parameter, so the loop itself can react. A `?.` on an unassigned
 * asset gives null rather than an event reference.
 */
using UnityEngine;
using FMODUnity;

public class HazardSounds : MonoBehaviour
{
    public HazardSoundData hazardSounds;

    /// <summary>
    /// This is the single drone handle. It is replaced on Start and OnEnable, and it is stopped on
    /// disable and destroy.
    /// </summary>
    FMOD.Studio.EventInstance droneLoopInstance;

    public void Start()
    {
        // Unity calls OnEnable before Start, so on first activation this stops the loop that
        // OnEnable has just begun. The stop runs before the handle is overwritten, so the earlier
        // loop is not left without a reference.
        SoundUtils.StopLoop(droneLoopInstance);
        droneLoopInstance = SoundUtils.StartLoop(hazardSounds?.hazardDrone, this.gameObject);
    }

    public void OnHazardBecomesDangerous()
    {
        SoundUtils.OneShot(hazardSounds?.hazardBecomesDangerous, this.transform.position);
    }

    public void OnHazardStart()
    {
        SoundUtils.OneShot(hazardSounds?.hazardStart, this.transform.position);
    }

    public void OnElementTouch()
    {
        SoundUtils.OneShot(hazardSounds?.hazardElementTouch, this.transform.position);
    }

    public void OnElementDamage()
    {
        SoundUtils.OneShot(hazardSounds?.hazardElementDamage, this.transform.position);
    }

    public void OnElementMiss()
    {
        SoundUtils.OneShot(hazardSounds?.hazardElementMiss, this.transform.position);
    }

    public void OnCreateCover()
    {
        SoundUtils.OneShot(hazardSounds?.hazardElementCreateCover, this.transform.position);
    }

    public void OnHover()
    {
        SoundUtils.OneShot(hazardSounds?.hazardHover, this.transform.position);
        // The drone's "Hover" parameter is set to 1 here and back to 0 in OnUnhover.
        SoundUtils.UpdateInstanceParameters(droneLoopInstance, ("Hover", 1));
        Debug.Log("hover");
    }

    public void OnUnhover()
    {
        SoundUtils.OneShot(hazardSounds?.hazardUnhover, this.transform.position);
        SoundUtils.UpdateInstanceParameters(droneLoopInstance, ("Hover", 0));
        Debug.Log("unhover");
    }

    public void OnEnable()
    {
        // Stopping first means that re-enabling replaces the handle rather than leaving the
        // previous loop without a reference.
        SoundUtils.StopLoop(droneLoopInstance);
        droneLoopInstance = SoundUtils.StartLoop(hazardSounds?.hazardDrone, this.gameObject);
    }

    public void OnDisable()
    {
        SoundUtils.StopLoop(droneLoopInstance);
    }

    public void OnDestroy()
    {
        SoundUtils.StopLoop(droneLoopInstance);
    }
}
