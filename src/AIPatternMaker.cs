using System;
using Renrovio.CoolUtils;
using Renrovio.CoolUtils.Grid;
using UnityEngine;
using UnityEngine.Assertions;
using Action = UnitControllerAI.Action;

/// <summary>
/// Static, stateless action pickers: each reads the current unit and hero through
/// AIPatternMakerUtils and returns the next action, so it must be called after that context is set
/// for the unit.
/// </summary>
public static class AIPatternMaker
{
    public enum Pattern
    {
        None,
        Carabiner,
        Bomber,
        Tank,
        Pillar,
        Digger,
        Melee,
        Navigator,
        Stoner,
        Invoker,
        ExplodingInvocation,
        MadKingCarabiner,
        MadKingMixed,
        MadKingInvoker,
        Patrol
    }

    public static Action GetNoneAction()
    {
        return Action.Skip;
    }
    
    /// <summary>
    /// Overall odds: 25% Attack, 37.5% Move (50% of the remaining 75%), 37.5% Cast.
    /// </summary>
    public static Action GetRandomTemplate()
    {
        if (RandomUtils.PercentChance(25))
            return Action.Attack;
        if (RandomUtils.PercentChance(50))
            return Action.Move;
        return Action.Cast;
    }
    
    /// <summary>
    /// Checks run in order and the first match wins, so fog always forces Move before any cover
    /// logic is looked at.
    /// </summary>
    public static Action GetCarabinerAction()
    {
        // If the hero is in a foggy tile, the unit will switch to the "Move" action.
        if (AIPatternMakerUtils.InFog())
            return Action.Move;
        // If the unit doesn’t have a cover reachable, it will always switch its action to "Attack".
        if (!AIPatternMakerUtils.HeroHasCover())
            return Action.Attack;
        // If the hero is covered from cone line of sight, the unit will switch to the "Attack" action.
        if (AIPatternMakerUtils.Covered())
            return Action.Attack;
        // If the unit is adjacent to a visible, active cover,, it will switch to the "Move" action.
        if (AIPatternMakerUtils.AdjacentToVisibleActiveCover())
            return Action.Move;
        // If none of the conditions are met (meaning the cover is not adjacent), 
        // the unit will switch to the "Attack" action.
        return Action.Attack;
    }

    public static Action GetPillarAction()
    {
        return Action.Cast;
    }
    
    /// <summary>
    /// Alternates Move then Attack: an Attack only follows a Move that ended with the hero in
    /// range, and every other case returns to Move.
    /// </summary>
    public static Action GetDiggerAction()
    {
        //If the last action played was "Move" and the hero is in a tile that is adjacent to the unit,
        // the unit will automatically switch to the "Attack" action.If the last action was "Attack",
        // the unit will switch back to the "Move" action.
        
        if (AIPatternMakerUtils.InFog())
            return Action.Move;
        // lastPlayedAction must already hold the previous turn's action when this runs, or the
        // alternation breaks.
        if (AIPatternMakerUtils.unit.ai.lastPlayedAction == Action.Move && AIPatternMakerUtils.HeroInRange())
            return Action.Attack;
        return Action.Move;
    }
    
    public static Action GetMeleeAction()
    {
        // When the unit is in a foggy tile, it will switch to the "Move" action.
        if (AIPatternMakerUtils.InFog())
            return Action.Move;
        // When the unit is adjacent to a tile, it will switch to the "Attack" action; otherwise, 
        // it will switch to the "Move" action.
        if (AIPatternMakerUtils.HeroInRange())
            return Action.Attack;
        
        return Action.Move;
    }
    
    public static Action GetTankAction()
    {
        // If the unit is in a foggy tile, it will switch to the "Move" action.
        if (AIPatternMakerUtils.InFog())
            return Action.Move;
        // If the hero is covered from cone line of sight, the unit will switch to the "Attack" action.
        if (AIPatternMakerUtils.Covered())
            return Action.Attack;
        // If the unit has a cover reachable, it will switch its action to "Move" 
        // to find a covered tile from its line of sight.
        if (AIPatternMakerUtils.HeroHasCover())
            return Action.Move;
        
        // If none of the conditions for the unit's action switch are met, 
        // it will switch to the "Attack" action.
        return Action.Attack;
    }
    /// <summary>
    /// The range test comes before the cover tests, so a hero out of range always gets Move, even
    /// when covered.
    /// </summary>
    public static Action GetBomberAction()
    {
        //If the unit is in a foggy tile, it will switch to the "Move" action.
        if (AIPatternMakerUtils.InFog())
            return Action.Move;
        //When the unit is not adjacent to a tile, it will switch to the "Move" action; otherwise,
        // it will switch to the "Attack" action.
        if (!AIPatternMakerUtils.HeroInRange())
            return Action.Move;
        //If the hero is covered from line of sight, the unit will switch to the "Attack" action.
        if (AIPatternMakerUtils.Covered())
            return Action.Attack;
        // If the unit has a cover reachable, it will switch its action to "Move" 
        // to find a covered tile from its line of sight.
        if (AIPatternMakerUtils.CoverInMoveReach())
            return Action.Move;
        // If none of the conditions for the unit's action switch are met, it will switch to the "Attack" action.
        return Action.Attack;
    }

    /// <summary>
    /// Cycles through the unit's sequence by turns played, e.g. turnsPlayed 7 with 3 entries picks
    /// index 1. An empty sequence throws a divide-by-zero from the modulo.
    /// </summary>
    public static Action GetFixedSequenceAction()
    {
        var index = AIPatternMakerUtils.unit.turnsPlayed % AIPatternMakerUtils.unit.data.turnActionsSequences.Count;

        return AIPatternMakerUtils.unit.data.turnActionsSequences[index].action;
    }
    
    /// <summary>
    /// Always attacks, with no fog or range check.
    /// </summary>
    public static Action GetStonerAction() => Action.Attack;

    /// <summary>
    /// Keeps its distance: a hero within 4 makes it Move; otherwise it casts.
    /// </summary>
    public static Action GetInvokerAction()
    {
        // When the unit is in a foggy tile, it will switch to the "Move" action.
        if (AIPatternMakerUtils.InFog())
            return Action.Move;
        // When the hero is close to the unit, it will switch to the "Move" action.
        if (AIPatternMakerUtils.HeroIsClose(4))
            return Action.Move;        
        // Otherwise, it switches to the "Cast" action.
        return Action.Cast;
    }
    
    /// <summary>
    /// No fog check, unlike the other melee patterns.
    /// </summary>
    public static Action GetExplodingInvocation()
    {
        //When the hero is in adjacent position to the Invocation, it will switch to the "Attack" action; otherwise,
        // it will switch to the "Move" action.
        if (AIPatternMakerUtils.HeroInRange())
            return Action.Attack;
        return Action.Move;
    }

    /// <summary>
    /// Same decision order and results as GetCarabinerAction; a change to one is not carried to the
    /// other.
    /// </summary>
    public static Action GetMadKingCarabinerAction()
    {
        // If the hero is in a foggy tile, the unit will switch to the "Move" action.
        if (AIPatternMakerUtils.InFog())
            return Action.Move;
        // If the unit doesn’t have a cover reachable, it will always switch its action to "Attack".
        if (!AIPatternMakerUtils.HeroHasCover())
            return Action.Attack;
        // If the hero is covered from cone line of sight, the unit will switch to the "Attack" action.
        if (AIPatternMakerUtils.Covered())
            return Action.Attack;
        // If the unit is adjacent to a visible, active cover,, it will switch to the "Move" action.
        if (AIPatternMakerUtils.AdjacentToVisibleActiveCover())
            return Action.Move;
        // If none of the conditions are met (meaning the cover is not adjacent), 
        // the unit will switch to the "Attack" action.
        return Action.Attack;
    } 
    
    public static Action GetMadKingMixedAction()
    {
        // If the unit is in a foggy tile, it will switch to the "Move" action.
        if (AIPatternMakerUtils.InFog())
            return Action.Move;
        // Unlike the Carabiner, one action out of three is overridden to "Cast".
        if (AIPatternMakerUtils.OneActionOutOf(3))
            return Action.Cast;
        // If the unit doesn’t have a cover reachable, it will always switch its action to "Attack".
        if (!AIPatternMakerUtils.HeroHasCover())
            return Action.Attack;
        // If the hero is covered from cone line of sight, the unit will switch to the "Attack" action.
        if (AIPatternMakerUtils.Covered())
            return Action.Attack;
        
        // Its result is discarded, so this pattern reaches Move whatever the answer; any side
        // effects of the call still happen.
        AIPatternMakerUtils.AdjacentToVisibleActiveCover();
        // If none of the conditions are met, 
        // the unit will switch to the "Move" action.
        return Action.Move;
    }
    
    public static Action GetMadKingInvokerAction()
    {
        // When the unit is in a foggy tile, it will switch to the "Move" action.
        if (AIPatternMakerUtils.InFog())
            return Action.Move;
        // If the hero is covered from line of sight, the unit will switch to the "Cast" action.
        if (AIPatternMakerUtils.Covered())
            return Action.Cast;
        // If the unit has a cover reachable, it will switch its action to "Move" 
        // to find a covered tile from its line of sight.
        if (AIPatternMakerUtils.CoverInMoveReach())
            return Action.Move;

        // Otherwise, it switches to the "Cast" action.
        return Action.Cast;
    }

    /// <summary>
    /// Maps a pattern to its picker. Navigator uses the fixed sequence instead of a dedicated
    /// method, and a value outside the enum throws.
    /// </summary>
    public static Action GetNextAction(this Pattern pattern)
    {
        var action = pattern switch
        {
            Pattern.None => GetNoneAction(),
            Pattern.Carabiner => GetCarabinerAction(),
            Pattern.Bomber => GetBomberAction(),
            Pattern.Tank => GetTankAction(),
            Pattern.Pillar => GetPillarAction(),
            Pattern.Digger => GetDiggerAction(),
            Pattern.Melee => GetMeleeAction(),
            Pattern.Navigator => GetFixedSequenceAction(),
            Pattern.Stoner => GetStonerAction(),
            Pattern.Invoker => GetInvokerAction(),
            Pattern.ExplodingInvocation => GetExplodingInvocation(),
            Pattern.MadKingCarabiner => GetMadKingCarabinerAction(),
            Pattern.MadKingMixed => GetMadKingMixedAction(),
            Pattern.MadKingInvoker => GetMadKingInvokerAction(),
            Pattern.Patrol => GetNoneAction(),
            _ => throw new ArgumentOutOfRangeException(nameof(pattern), pattern, "no action exists for this pattern!")
        };
        return action;
    }
}
