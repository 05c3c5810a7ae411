using UnityEngine;

/// <summary>
/// Assets store these as indexes, so add new triggers at the end to keep the meaning of existing
/// assets.
/// </summary>
public enum HazardTriggerType
{
    InstantTrigger,
    DelayedTrigger, //Triggers on the enemies turn start by default
    TriggerOnStartTurnInside
}
