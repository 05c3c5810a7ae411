/*
 * Plays the hero weapon's one-shots for attacking, depletion, reloading and falling, all taken
 * from a WeaponSoundData asset.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

public class WeaponSounds : MonoBehaviour
{
    public WeaponSoundData weaponSounds;

    /// <summary>
    /// Places every sound at the hero's position rather than this object's, so Managers.HERO must
    /// exist whenever any method here runs.
    /// </summary>
    public void PlayOneShot(EventReference? e)
    {
        SoundUtils.OneShot(e, Managers.HERO.transform.position);
    }

    public void AttackStart()
    {
        PlayOneShot(weaponSounds?.attackStart);
    }

    public void AttackTry()
    {
        PlayOneShot(weaponSounds?.attackTry);
    }

    public void AttackImpact()
    {
        PlayOneShot(weaponSounds?.attackImpact);
    }

    public void AttackMiss()
    {
        PlayOneShot(weaponSounds?.attackMiss);
    }

    public void WeaponDepleted()
    {
        PlayOneShot(weaponSounds?.depleted);
    }

    public void WeaponReload()
    {
        PlayOneShot(weaponSounds?.reload);
    }    
    public void WeaponFalling()
    {
        PlayOneShot(weaponSounds?.fall);
    }
}
