/*
 * Registers a conditional trigger into the current run, like the conditional bonus but with a
 * trigger chance and a dealt damage type besides amount and threshold. Each variable whose type
 * reads run state is flagged dynamic, every value is evaluated once against the power, and the
 * object is appended to the run's conditionalTriggers list. Upgrade does nothing.
 */
using Renrovio.CoolUtils;

public class PowerEffectConditionalTrigger : PowerEffect {
    public ConditionalTriggerPower conditionalTrigger;

    public override bool CanActivate() {
        return conditionalTrigger != null;
    }

    public override void Activate() {
        conditionalTrigger.powerName = power.name;
        conditionalTrigger.chanceTriggeringIsDynamic = conditionalTrigger.chanceTriggeringVariable.type switch {
            Variable.Type.MONEY => true,
            Variable.Type.CONSECUTIVE_ATTACKS => true,
            Variable.Type.MISSING_HEALTH => true,
            Variable.Type.TOTAL_DAMAGED_ENEMIES => true,
            _ => false
        };
        conditionalTrigger.amountIsDynamic = conditionalTrigger.amountVariable.type switch {
            Variable.Type.MONEY => true,
            Variable.Type.CONSECUTIVE_ATTACKS => true,
            Variable.Type.MISSING_HEALTH => true,
            Variable.Type.TOTAL_DAMAGED_ENEMIES => true,
            _ => false
        };
        // Rounded here, whereas the conditional bonus keeps it as a float.
        conditionalTrigger.amountPerLevel = power.xPerLevel.Round();
        conditionalTrigger.chanceTriggering = conditionalTrigger.chanceTriggeringVariable.GetValue(power);
        conditionalTrigger.damageType = conditionalTrigger.damageTypeVariable.GetValue(power);
        conditionalTrigger.dealDamageType = conditionalTrigger.dealDamageTypeVariable.GetValue(power);
        conditionalTrigger.amount = conditionalTrigger.amountVariable.GetValue(power).Round();
        // && binds before ||, so the flag is set only for random triggers whose chance type is X,
        // or MONEY with chanceTriggeringUseXandScalesWithLevel on. A random trigger with a Y
        // chance leaves it false.
        conditionalTrigger.levelUpOnlyChanceTriggering =
            conditionalTrigger.triggerRandomly && conditionalTrigger.chanceTriggeringVariable.type ==
            Variable.Type.MONEY && conditionalTrigger.chanceTriggeringUseXandScalesWithLevel ||
            conditionalTrigger.triggerRandomly &&
            conditionalTrigger.chanceTriggeringVariable.type == Variable.Type.X;
        
        conditionalTrigger.thresholdAmountIsDynamic = conditionalTrigger.conditionThreshold.type switch {
            Variable.Type.MONEY => true,
            Variable.Type.CONSECUTIVE_ATTACKS => true,
            Variable.Type.MISSING_HEALTH => true,
            Variable.Type.TOTAL_DAMAGED_ENEMIES => true,
            _ => false
        };
        conditionalTrigger.thresholdAmount = conditionalTrigger.conditionThreshold.GetValue(power).Round();

        
        
        
        // Added only after every field is filled, so the run's list receives a complete object.
        Managers.S.currentRun.conditionalTriggers.Add(conditionalTrigger);
    }
    
    public override void Upgrade()
    {
        
    }
}
