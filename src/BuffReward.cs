/*
 * Applies its list of stat buffs to the hero as a collectible-sourced modifier, then fires
 * on-pick-collectible triggers on the hero's tile.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuffReward : MonoBehaviour
{
    public List<StatBonusData> buffs;

    public void Interact()
    {
        Managers.HERO.Buff(buffs, StatModifier.SourceType.COLLECTIBLE);
        PowerUtilsPlayer.TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnPickCollectible,
            Managers.HERO.tile);
    }
}
