/*
 * Plays a unit's sounds at its own position. Each public method links a gameplay or animation
 * moment to an event in UnitSoundData or in its bodyType, grunts and weapon parts. With
 * null-conditional chains, OneShot gets a null event whenever any part is missing. Attack moments
 * play a grunt sound and a weapon sound together, and footsteps add a floor parameter based on the
 * tile's floor.
 */
using FMODUnity;
using UnityEngine;
using static Unit;

public class UnitSounds : MonoBehaviour
{
    public UnitSoundData unitSounds;

    /// <summary>
    /// Values are sent as numbers in the floor_type parameter, so each member must keep its number
    /// to stay matched with the FMOD event.
    /// </summary>
    private enum FloorType
    {
        ROAD = 0,
        STONE = 1,
        SOIL = 2,
        DIRT = 3,
        SAND = 4,
        GRASS_LOW = 5,
        GRASS_HIGH = 6,
        MUD = 7,
        WATER_LOW = 8,
        WATER_MEDIUM = 9,
        WATER_HIGH = 10
    }

    public void PlayOneShot(EventReference? e)
    {
        // The position is taken from this unit's transform at the moment of the call.
        SoundUtils.OneShot(e, transform.position);
    }

    public void Hover()
    {
        PlayOneShot(unitSounds?.hover);
    }

    public void IdleBreak()
    {
        PlayOneShot(unitSounds?.idleBreakAnim);
    }

    public void PlayNextTurn()
    {
        PlayOneShot(unitSounds?.playNextTurn);
    }

    public void AttackNextTurn()
    {

        PlayOneShot(unitSounds?.attackNextTurn);
    }

    public void TurnStart()
    {
        PlayOneShot(unitSounds?.turnStart);
    }

    public void TurnEnd()
    {
        PlayOneShot(unitSounds?.turnEnd);
    }

    public void StartMovement()
    {
        PlayOneShot(unitSounds?.bodyType?.startMovement);
    }

    public void ReachNewTile()
    {
        PlayOneShot(unitSounds?.bodyType?.reachNewTile);
    }

    public void FinishMovement()
    {
        PlayOneShot(unitSounds?.bodyType?.finishMovement);
    }

    public void AttackStart()
    {
        // Grunt and weapon play as two separate one-shots, in that order, and either one can be
        // missing without affecting the other.
        PlayOneShot(unitSounds?.grunts?.attackStart);
        PlayOneShot(unitSounds?.weapon?.attackStart);
    }

    public void AttackAnimEvent1()
    {
        PlayOneShot(unitSounds?.grunts?.attackAnimEvent1);
        PlayOneShot(unitSounds?.weapon?.attackAnimEvent1);
    }

    public void AttackAnimEvent2()
    {
        PlayOneShot(unitSounds?.grunts?.attackAnimEvent2);
        PlayOneShot(unitSounds?.weapon?.attackAnimEvent2);
    }

    public void AttackAnimEvent3()
    {
        PlayOneShot(unitSounds?.grunts?.attackAnimEvent3);
        PlayOneShot(unitSounds?.weapon?.attackAnimEvent3);
    }

    public void AttackTry()
    {
        PlayOneShot(unitSounds?.weapon?.attackTry);
    }

    public void AttackImpact()
    {
        PlayOneShot(unitSounds?.weapon?.attackImpact);
    }

    public void AttackMiss()
    {
        PlayOneShot(unitSounds?.weapon?.attackMiss);
    }

    public void TakeDamageTry()
    {
        PlayOneShot(unitSounds?.grunts?.takeDamageTry);
    }

    public void TakeDamageImpact()
    {
        PlayOneShot(unitSounds?.grunts?.takeDamageImpact);
    }

    public void TakeNonLethalDamageImpact()
    {
        PlayOneShot(unitSounds?.grunts?.takeNonLethalDamageImpact);
    }

    public void TakeDamageMiss()
    {
        PlayOneShot(unitSounds?.grunts?.takeDamageMiss);
    }

    public void UpdateHealthBar()
    {
        PlayOneShot(unitSounds?.grunts?.updateHealthBar);
    }

    public void DeathImpactWhileVisible()
    {
        PlayOneShot(unitSounds?.grunts?.deathImpactWhileVisible);
    }

    public void DeathImpact()
    {
        PlayOneShot(unitSounds?.grunts?.deathImpact);
    }

    public void FinishDeathAnim()
    {
        PlayOneShot(unitSounds?.grunts?.finishDeathAnim);
    }

    public void DeathWeaponFall()
    {
        PlayOneShot(unitSounds?.weapon?.fall);
    }

    public void StartFreeze()
    {
        PlayOneShot(unitSounds?.freezeStart);
    }

    public void StopFreeze()
    {
        PlayOneShot(unitSounds?.freezeStop);
    }
    
    public void Drown()
    {
        PlayOneShot(unitSounds?.drown);
    }

    public void Footsteps(FootStep footStep)
    {
        // If unitSounds or bodyType is null, the chain gives a null bool, which does not equal
        // false, so no footstep plays; the same happens when the footstep event reference is
        // empty.
        if (unitSounds?.bodyType?.footsteps.IsNull == false)
        {
            FloorType floorType;
            // Only three floor values are sent: Road gives 0 (ROAD), Difficult gives 7 (MUD), and
            // any other floor gives 2 (SOIL).
            switch (footStep.floor) {
                case TileBuilder.Floor.Road: floorType = FloorType.ROAD; break;
                case TileBuilder.Floor.Difficult: floorType = FloorType.MUD; break;
                default: floorType = FloorType.SOIL; break;
            }
            SoundUtils.OneShot(unitSounds.bodyType.footsteps, transform.position, ("floor_type", (float)floorType));
        }
    }

}
