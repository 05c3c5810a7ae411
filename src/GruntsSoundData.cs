/*
 * Inspector-assigned asset grouping a grunt's FMOD events by phase: attack, taking damage, the
 * health bar update, death and the end of the death animation.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Grunts")]
public class GruntsSoundData : ScriptableObject {
    /// <summary>
    /// An attack has a start event plus three events named for animation events, one per slot.
    /// </summary>
    public EventReference attackStart = default;
    public EventReference attackAnimEvent1 = default;
    public EventReference attackAnimEvent2 = default;
    public EventReference attackAnimEvent3 = default;

    /// <summary>
    /// Taking damage is split into an attempt, an impact, a non-lethal impact and a miss.
    /// </summary>
    public EventReference takeDamageTry = default;
    public EventReference takeDamageImpact = default;
    public EventReference takeNonLethalDamageImpact = default;
    public EventReference takeDamageMiss = default;

    public EventReference updateHealthBar = default;

    /// <summary>
    /// Death impact has two variants, one named for when the unit is visible.
    /// </summary>
    public EventReference deathImpactWhileVisible = default;
    public EventReference deathImpact = default;

    public EventReference finishDeathAnim = default;
}
