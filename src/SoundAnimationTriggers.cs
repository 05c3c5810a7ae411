/*
 * Forwards animation-triggered calls to the assigned HeroSounds component, which must be set
 * because there is no null check.
 */
using UnityEngine;
using FMODUnity;

public class SoundAnimationTriggers : MonoBehaviour
{
    public HeroSounds heroSounds;

    public void RevolverFire()
    {
        heroSounds.RevolverFire();
    }

    public void PetsTurtle()
    {
        heroSounds.PetsTurtle();
    }
}
