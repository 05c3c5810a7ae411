/*
 * Gives interactive objects a drone loop, one-shots for interact and activate/deactivate events,
 * and, for merchants or portals, a global FMOD distance parameter that is updated every frame. A
 * portal's drone does not start on Start. It begins only when StartLoop is called, after which
 * OnEnable restarts it like any other drone.
 */
using UnityEngine;
using FMODUnity;

public class InteractibleSounds : MonoBehaviour
{
    public InteractibleSoundData interactibleSounds;

    FMOD.Studio.EventInstance droneLoopInstance;

    /// <summary>
    /// If both flags are set, the merchant branch in Update wins and the portal distance is not
    /// updated.
    /// </summary>
    [SerializeField] bool isMerchant;
    [SerializeField] bool isPortal;

    public void Update()
    {
        if (isMerchant)
        {
            // The distance to the hero is clamped to the range 0 to 100. For example, a hero 150
            // units away sends 100, and one 30 units away sends 30.
            SoundUtils.UpdateGlobalParameters(("DISTANCE_TO_MERCHANT", Mathf.Clamp((transform.position - Managers.HERO.transform.position).magnitude, 0, 100)));
        }
        else if (isPortal)
        {
            SoundUtils.UpdateGlobalParameters(("DISTANCE_TO_PORTAL", Mathf.Clamp((transform.position - Managers.HERO.transform.position).magnitude, 0, 100)));
        }
    }

    public void Start()
    {
        // Portals skip the loop here, so their drone waits for an explicit StartLoop call.
        if (!isPortal)
        {
            StartLoop();
        }
    }

    /// <summary>
    /// This is public so that a portal's drone can be started from outside the object. It stops the
    /// current handle before replacing it.
    /// </summary>
    public void StartLoop() {
        SoundUtils.StopLoop(droneLoopInstance);
        droneLoopInstance = SoundUtils.StartLoop(interactibleSounds?.drone, this.gameObject);
    }

    public void OnInteract() {
        SoundUtils.OneShot(interactibleSounds?.interact, this.transform.position);
    }

    public void OnHover() {
    }

    public void OnUnhover() {
    }

    public void OnActivate() {
        SoundUtils.OneShot(interactibleSounds?.activate, this.transform.position);
    }

    public void OnDeactivate() {
        SoundUtils.OneShot(interactibleSounds?.deactivate, this.transform.position);
    }

    /// <summary>
    /// Restarts the drone; a portal's only once StartLoop has made it, as loops are never released.
    /// </summary>
    public void OnEnable()
    {
        if (isPortal && !droneLoopInstance.isValid()) return;
        SoundUtils.StopLoop(droneLoopInstance);
        droneLoopInstance = SoundUtils.StartLoop(interactibleSounds?.drone, this.gameObject);
    }

    public void OnDisable()
    {
        // Both disable and destroy stop the drone, whichever happens first.
        SoundUtils.StopLoop(droneLoopInstance);
    }

    public void OnDestroy()
    {
        SoundUtils.StopLoop(droneLoopInstance);
    }
}
