/*
 * Inspector-assigned asset holding a projectile's FMOD events: the shot, a loop while it updates,
 * a hit attempt and its impact or miss outcome.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Projectile")]
public class ProjectileSoundData : ScriptableObject {
    public EventReference shoot = default;
    public EventReference updateLoop = default;

    public EventReference hitTry = default;

    public EventReference hitImpact = default;
    public EventReference hitMiss = default;
}
