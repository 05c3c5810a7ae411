/*
 * Heals the hero by healAmount on interaction, plus one extra point on a percent roll against the
 * run's MangoMoreHealChance stat, then fires on-pick-collectible conditional triggers on the
 * hero's tile.
 */
using Renrovio.CoolUtils;
using UnityEngine;

public class HealthPackReward : MonoBehaviour {
    public int healAmount;

    public void Interact() {
        ProcDifRoom.Type roomType = Managers.L.currentRoom.type;
        // In Merchant or PowerReward rooms, a pickup made while the merchant panel is closed sets
        // currentLevelTookMango and saves at once.
        if (roomType == ProcDifRoom.Type.Merchant || roomType == ProcDifRoom.Type.PowerReward) {
            if (Managers.UI.universalMerchant.uiPanel.state == UIPanel.State.Closed)
            {
                Managers.S.currentRun.currentLevelTookMango = true;
                Managers.S.Save();
            }
        }
        if (RandomUtils.PercentChance(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MangoMoreHealChance))) {
            Managers.HERO.Heal(healAmount + 1);
        } else {
            Managers.HERO.Heal(healAmount);
        }
        PowerUtilsPlayer.TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnPickCollectible, Managers.HERO.tile);
    }
}
