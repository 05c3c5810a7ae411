/*
 * Plays a projectile's sounds. Shooting plays a one-shot and starts a travel loop, the owner sends
 * the projectile's normalized line position into that loop, and any hit outcome plays its own
 * one-shot and stops the loop.
 */
using UnityEngine;
using FMODUnity;

public class ProjectileSounds : MonoBehaviour
{
    public ProjectileSoundData projectileSounds;

    /// <summary>
    /// A single travel-loop handle is shared by OnShoot, OnUpdateLoop and every stop path.
    /// </summary>
    FMOD.Studio.EventInstance updateLoopInstance;

    void StopUpdateLoop() { SoundUtils.StopLoop(updateLoopInstance); }

    public void OnShoot()
    {
        SoundUtils.OneShot(projectileSounds?.shoot, this.transform.position);
        StopUpdateLoop();
        updateLoopInstance = SoundUtils.StartLoop(projectileSounds?.updateLoop, this.gameObject);
    }

    /// <summary>
    /// The value goes to the FMOD parameter "line_position_normalized" without being clamped, so
    /// the caller must supply values in the range the event expects.
    /// </summary>
    public void OnUpdateLoop(float linePositionNormalized)
    {
        SoundUtils.UpdateInstanceParameters(updateLoopInstance, ("line_position_normalized", linePositionNormalized));
    }

    /// <summary>
    /// Each of the three hit outcomes plays its one-shot first and then stops the travel loop.
    /// </summary>
    public void OnHitTry()
    {
        SoundUtils.OneShot(projectileSounds?.hitTry, this.transform.position);
        StopUpdateLoop();
    }

    public void OnHitImpact()
    {
        SoundUtils.OneShot(projectileSounds?.hitImpact, this.transform.position);
        StopUpdateLoop();
    }

    public void OnHitMiss()
    {
        SoundUtils.OneShot(projectileSounds?.hitMiss, this.transform.position);
        StopUpdateLoop();
    }

    public void OnDisable()
    {
        StopUpdateLoop();
    }

    public void OnDestroy()
    {
        StopUpdateLoop();
    }
}
