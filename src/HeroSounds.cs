/*
 * Plays the hero's interface and action sounds. Each method fires one FMOD one-shot, using either
 * a reference on this component or one from a shared UXUISoundData asset.
 */
using UnityEngine;
using FMODUnity;

public class HeroSounds : MonoBehaviour
{
    // Inspector
    public UXUISoundData UXUISounds;

    // WEAPON
    [SerializeField] bool revolverFire = false;
    /// <summary>
    /// This event plays only when the revolverFire flag above allows it, along with the level
    /// condition checked in RevolverFire.
    /// </summary>
    [SerializeField] EventReference revolverFireEventRef;

    // OWL
    public EventReference owlSpawn;
    public EventReference owlDespawn;

    // MARK
    public EventReference markStartDrone;
    public EventReference markStopDrone;
    public EventReference onMark;
    public EventReference onMarkTrigger;

    // DASH
    public EventReference dashStartDrone;
    public EventReference dashStopDrone;
    public EventReference dashStep;
    public EventReference dashTrigger;

    // BEFRIEND TURTLE
    public EventReference petTurtle;

    [SerializeField] bool spawnAnim = false;
    [SerializeField] EventReference spawnAnimEventRef;

    #region UX UI

    /// <summary>
    /// Called with no position or object, so this is played as a non-spatial UI sound.
    /// </summary>
    public void PlayersTurnStart()
    {
        SoundUtils.OneShot(UXUISounds?.playersTurnStart);
    }
    
    /// <summary>
    /// Played on the hero's game object. SoundAnimationTriggers forwards animation calls to this
    /// method.
    /// </summary>
    public void PetsTurtle()
    {
        SoundUtils.OneShot(petTurtle, gameObject);
    }

    public void WaitTurn()
    {
        SoundUtils.OneShot(UXUISounds?.playerWaitTurnSound);
    }
    #endregion

    #region WEAPON

    /// <summary>
    /// SoundAnimationTriggers.RevolverFire reaches this method, and it plays at the hero's current
    /// position.
    /// </summary>
    public void RevolverFire()
    {
        if (revolverFire && !Managers.L.data.enableWeapons)
        {
            SoundUtils.OneShot(revolverFireEventRef, transform.position);
        }
    }

    #endregion
}
