/*
 * Registers the conditional bonus set on this component into the current run, filling in values
 * taken from the owning power. Activate flags amount and threshold as dynamic when their variable
 * reads run state, evaluates both once, and appends the object to the run's conditionalBonus list;
 * Upgrade does nothing.
 */
using Renrovio.CoolUtils;

public class PowerEffectConditionalBonus : PowerEffect {
    public ConditionalEffectPower conditionalEffect;

    public override bool CanActivate() {
        return conditionalEffect != null;
    }

    public override void Activate() {
        conditionalEffect.powerName = power.name;
        // These four types read run state, so the stored amount is only its value at activation
        // time.
        conditionalEffect.amountIsDynamic = conditionalEffect.amountVariable.type switch {
            Variable.Type.MONEY => true,
            Variable.Type.CONSECUTIVE_ATTACKS => true,
            Variable.Type.MISSING_HEALTH => true,
            Variable.Type.TOTAL_DAMAGED_ENEMIES => true,
            _ => false
        };

        conditionalEffect.amount = conditionalEffect.amountVariable.GetValue(power);
        
        conditionalEffect.thresholdAmountIsDynamic = conditionalEffect.conditionThreshold.type switch {
            Variable.Type.MONEY => true,
            Variable.Type.CONSECUTIVE_ATTACKS => true,
            Variable.Type.MISSING_HEALTH => true,
            Variable.Type.TOTAL_DAMAGED_ENEMIES => true,
            _ => false
        };
        conditionalEffect.thresholdAmount = conditionalEffect.conditionThreshold.GetValue(power).Round();
        // Kept as a float, while PowerEffectChangeStat rounds the same figure.
        conditionalEffect.amountPerLevel = power.xPerLevel;
        conditionalEffect.damageType = conditionalEffect.damageTypeVariable.GetValue(power);
        
        Managers.S.currentRun.conditionalBonus.Add(conditionalEffect);
        
    }
    
    public override void Upgrade()
    {
        
    }
}
