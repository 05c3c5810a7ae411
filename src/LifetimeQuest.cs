/*
 * Describes an unlock condition that is either a leaf or a node. A leaf compares one achievement
 * counter or milestone tag with a target. A node joins two sub-conditions with And, Or or Not.
 * Leaf progress is read on each access, from the current run or the lifetime save as
 * currentRunValue selects. IsFulfilled recurses through nodes down to WouldBeFulfilledWith, and
 * the run checks, ratio and description are built on these.
 */
using System;
using System.Linq;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class LifetimeQuest
{
    /// <summary>
    /// When true, this is a logic node: only logicOperator, valueA and valueB matter, and
    /// WouldBeFulfilledWith returns false.
    /// </summary>
    public bool complexValue;
    public bool currentRunValue;
    
    public LogicOperator logicOperator;
    [SerializeReference] public LifetimeQuest valueA;
    [SerializeReference] public LifetimeQuest valueB;
    
    public bool isMilestoneString;
    
    public Achievements.Type progressCondition;
    public int targetProgress;

    public string milestoneTag;
    
    /// <summary>
    /// Turning the milestone flag on stores a target of 1, matching what GetTargetProgress reports
    /// for milestones.
    /// </summary>
    void ChangeMilestoneString(bool newValue)
    {
        if (newValue)
            targetProgress = 1;
    }

    /// <summary>
    /// Turning logic mode on replaces both children with fresh empty leaves, discarding earlier
    /// sub-conditions.
    /// </summary>
    void OnComplexValueChange(bool newValue)
    {
        if (newValue)
        {
            valueA = new LifetimeQuest();
            valueB = new LifetimeQuest();
        }
    }

    public int GetTargetProgress()
    {
        if (isMilestoneString)
            return 1;
        
        return targetProgress;
    }

    public int currentProgress
    {
        get
        {
            if (currentRunValue)
            {
                // With no active run or achievements yet, progress reads as 0 instead of throwing.
                if(Managers.S?.currentRun?.achievements == null)
                    return 0;
                
                if (!isMilestoneString)
                    return Managers.S.currentRun.achievements.Get(progressCondition);
                    
                return Managers.S.currentRun.achievements.milestoneTags.Contains(milestoneTag).ToInt();
            }
            
            if(Managers.S?.save?.lifetimeAchievements == null)
                return 0;
            
            if (!isMilestoneString)
                return Managers.S.save.lifetimeAchievements.Get(progressCondition);
            
            return Managers.S.save.lifetimeAchievements.milestoneTags.Contains(milestoneTag).ToInt();
        }
    }

    public int runProgress
    {
        get
        {
            // Unlike currentProgress, this reads the current run without null checks, so it needs
            // an active run.
            if (!isMilestoneString)
                return Managers.S.currentRun.achievements.Get(progressCondition);

            return Managers.S.currentRun.achievements.milestoneTags.Contains(milestoneTag).ToInt();
        }
    }

    /// <summary>
    /// Example: 30 of 50 gives 0.6, and 80 of 50 clamps to 1.
    /// </summary>
    public float completionRatio => MathUtils.Clamp01((float)currentProgress / (float)GetTargetProgress());
    
    public Color GetColor()
    {
        if (progressCondition != Achievements.Type.NONE)
            return Color.white;
        
        return new Color(0, 1, 0.3f); //greenish
    }
    
    
    public bool WouldBeFulfilledWith(int amount)
    {
        if (complexValue)
            return false;      
            
        // A non-milestone quest with no condition always counts as fulfilled.
        if (progressCondition == Achievements.Type.NONE && !isMilestoneString)
            return true;
        
        // Example: with a target of 10, an amount of 9 fails and 10 passes.
        return amount >= GetTargetProgress();
    }
    
    public bool IsFulfilled()
    {
        if (complexValue)
        {
            // Children are evaluated recursively; And and Or short-circuit, Not ignores valueB,
            // and any other operator throws.
            return logicOperator switch
            {
                LogicOperator.And => valueA.IsFulfilled() && valueB.IsFulfilled(),
                LogicOperator.Or => valueA.IsFulfilled() || valueB.IsFulfilled(),
                LogicOperator.Not => !valueA.IsFulfilled(),
                _ => throw new ArgumentOutOfRangeException()
            };
        }
        
        return WouldBeFulfilledWith(currentProgress);
    }
    
    public bool IsNotFulfilledButWouldBeWith(int amount)
    {
        // Example: current 8 plus amount 3 against target 10 gives 11, which newly passes.
        return !IsFulfilled() && WouldBeFulfilledWith(currentProgress + amount);
    }
    
    public bool WasFulfilledThisRun()
    {
        // Subtracts this run's share to see whether the target was met before the run. Example:
        // lifetime 12, run 5, target 10 leaves 7, which fails, so it counts as met this run.
        return IsFulfilled() && !WouldBeFulfilledWith(currentProgress - runProgress); //did not already have progression this run
    }

    public string GetProgressAsRatioString()
    {
        return AchievementUtils.AsString(currentProgress, progressCondition) + " / " + AchievementUtils.AsString(GetTargetProgress(), progressCondition);
    }
    
    public string GetDescription()
    {
        // Condition types not listed here throw ArgumentOutOfRangeException.
        var displayed = progressCondition switch
        {
            Achievements.Type.NONE => "",
            Achievements.Type.KILL_ENEMIES => "Defeat [X] enemies",
            Achievements.Type.FINISH_LEVELS => "Complete [X] levels",
            Achievements.Type.REACH_LEVEL => "Complete [X] levels in a single day",
            Achievements.Type.WIN_RUNS => "Finish the game [X] times",
            Achievements.Type.COLLECT_COINS => "Gain [X] coins",
            Achievements.Type.HEAL => "Heal [X] health points",
            Achievements.Type.DEAL_DAMAGE => "Deal [X] damage",
            Achievements.Type.DEAL_DAMAGE_AT_ONCE => "Deal [X] damage in a single turn",
            Achievements.Type.WALK => "Walk [X] tiles",
            Achievements.Type.PICK_UP_POWERS => "Pick up [X] cards",
            Achievements.Type.SPEND_MILLISECONDS => "Play for [X] hours",
            Achievements.Type.KILL_ELITES => "Defeat [X] elites",
            Achievements.Type.TAKE_DAMAGE => "Take [X] Damage",
            Achievements.Type.HIT_SHOTS => "Shoot enemies [X] times",
            Achievements.Type.MISS_SHOTS => "Miss [X] shots",
            _ => throw new ArgumentOutOfRangeException()
        };
        
        
        
        // The [X] placeholder becomes the target in green, and the unlock suffix is appended.
        return StringUtils.Append(displayed.Replace("[X]", $"<color=#00FF66FF>{ProgressAsString()}</color>"), " to unlock");
    }
        
    public string ProgressAsString()
    {
        string progressAsString;
        if (progressCondition == Achievements.Type.SPEND_MILLISECONDS)
        {
            // Millisecond targets are shown in hours: 7,200,000 becomes 2.
            progressAsString = (MathUtils.Round(GetTargetProgress() / 1000f / 60f / 60f)).ToString();
        }
        else
        {
            progressAsString = GetTargetProgress().ToString();
        }

        return progressAsString;
    }
}
