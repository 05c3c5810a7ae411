/*
 * Relays timing points from a unit's animations to its Unit and AI objects. Most handlers defer
 * their call by one frame through DelayUtils.WaitOneFrame, with this component as owner, while
 * FinishReload and FinishIntro act at once. Footstep also works out which floor the step landed on
 * before raising the unit's footstep event.
 */
using System.Linq;
using UnityEngine;
using Renrovio.CoolUtils;

public class UnitAnimationEvents : MonoBehaviour
{
    /// <summary>
    /// Unit every handler acts on. It must be set before any handler runs, since each one
    /// dereferences it.
    /// </summary>
    public Unit unit;
    public void Footstep(string foot)
    {
        DelayUtils.WaitOneFrame(this, () =>
        {
            var t = unit.tile;
            // Candidates are the current tile plus its neighbours, and the one nearest the unit by
            // DistanceTo wins, so a foot landing past a tile edge reports the neighbour's floor.
            var closest = t.AdjacentTiles().Append(t).WithLowest(tile=>unit.DistanceTo(tile));
            // If the chosen tile's floor visual is hidden or its current prop hides the floor, the
            // step is reported as Bridge instead of the tile's own floor. The biome is passed
            // either way.
            unit.OnFootstep.Invoke(new Unit.FootStep(closest.builder.hideFloorVisual || closest.builder.currentPropHidesFloor ? TileBuilder.Floor.Bridge : closest.builder.floor,closest.builder.biome));
         });
    }
    public void AttackImpact()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.AttackAnimEvent(); });
    }
    
    public void AttackImpact2()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.StartFollowingAttack(false); });
    }
    public void CastImpact()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.CastAnimEvent(); });
    }
    
    public void FinishCast()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.FinishCast(); });
    }
    
    public void FinishHurt()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.FinishTakeDamageAnim(); });
    }
    
    public void FinishDeath()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.FinishDeathAnim(); });
    }
    public void FinishPowerUp()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.OnIntroSequenceEnd.Invoke(); });
    }
    
    public void FinishIdleBreaker()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.ai.FinishIdleBreakerAnim(); });
    }
    
    public void FinishDigOut()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.ai.FinishDigOut(); });
    }
    public void FinishDig()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.ai.FinishDig(); });
    }
    public void DigImpact()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.ai.DigImpact(); });
    }
    
    public void IntroEvent1()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.OnIntroEvent1.Invoke(); });
    }
    public void IntroEvent2()
    {
        DelayUtils.WaitOneFrame(this, () => { unit.OnIntroEvent2.Invoke(); });
    }
    
    public void FinishReload()
    {
        // Runs without the one-frame delay. If the AIM state cannot be entered, crashContext is
        // set to a note naming the failed step.
        if(!unit.SetAnimState(Unit.AnimState.AIM))
            unit.crashContext = "AIM: could not start anim after reload";
    }

    public void FinishIntro()
    {
        // Makes the unit targetable again straight away, with no deferral.
        unit.unTargetable = false;
    }
}
