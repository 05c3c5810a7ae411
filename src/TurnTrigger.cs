using System.Linq;
using Renrovio.CoolUtils;

//This basic turn based entity can be used to trigger events after a certain amount of turns and it could self delete
//The delay can also be set by hazards or events occurring later during the game
public class TurnTrigger : ITurnBaseEntity
{
    public delegate void OnTurnStart();

    public OnTurnStart onTurnStart = delegate { };
    public OnTurnStart onTrigger = delegate { };
    public string crashContext;

    public int orderInPhase;

    public int GetOrderInPhase()
    {
        return orderInPhase;
    }

    public int delay;
    public Hazard hazard;
    public HazardArea hazardArea;

    public void StartTurn()
    {
        // A trigger with no handlers ends its turn at once without counting down.
        if (onTrigger.GetInvocationList().Length == 0 && onTurnStart.GetInvocationList().Length == 0)
        {
            FinishTurn(true);
            return;
        }

        delay--;

        // The hazard becomes dangerous one turn before it fires.
        if (delay == 1 && hazard != null)
            hazard.SetDangerous();

        onTurnStart();

        // Once the main quest is done the trigger stops counting and firing.
        if (Managers.L.mainQuest.completed)
        {
            FinishTurn();
            return;
        }
        
        if (delay > 0)
        {
            //add this trigger to a special list, we don't necessarily want to trigger all dangerous tiles all the time
            //so later the game will call this StartTurn() again and do the logic with onTurnStart
            Managers.U.triggersNextTurn.Add(this);
            FinishTurn();
            return;
        }
        
        onTrigger();
       
        var hasTargets = hazard != null && hazard.GetHazardAOE().Count(t => t.unit != null && !t.unit.isDead) > 0;

        // With no targets and another trigger next, the 0.1 second wait keeps turns from passing
        // in one frame.
        if (!hasTargets &&
            Managers.U.GetNextPlayingEntity() is TurnTrigger)
        {
            DelayUtils.Wait(Managers.U, 0.1f, delegate
            {
                FinishTurn();
            });
            
            return;
        }

        if (hazard == null)
        {
            crashContext = "non hazard trigger";
            FinishTurn();
            return;
        }
        
        if (!hasTargets)
        {
            crashContext = "Hazard " + hazard?.name + ": Does not target units";
            FinishTurn();
            return;
        }

        // The turn is not finished here; without a hazard callback the game would stall.
        crashContext = "Hazard " + hazard?.name + ": Waiting for targeted units to callback the turn end";

        //the hazard is now responsible of ending the turn once the unit receive it (and eventually the pipe is done)
    }

    /// <summary>
    /// Only advances the turn when this trigger is the one playing.
    /// </summary>
    public void FinishTurn(bool force = false)
    {
        if (Managers.U.playingEntity == this)
            Managers.U.NextTurn();
    }
}
