/*
 * Provides two pickup effects, each ending by firing on-pick-collectible triggers on the hero's
 * tile: FreezeAllEnemies calls TryStun on each active enemy's AI, and PlayAgain calls
 * PowerUtilsPlayer.ChainNewTurn(2).
 */
using Renrovio.CoolUtils;
using UnityEngine;

public class PowerUpEffectsTrigger : MonoBehaviour {
    public void FreezeAllEnemies() {
        Managers.U.enemiesActive.ForEach(u => {
            u.ai.TryStun();
        });
        
        PowerUtilsPlayer.TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnPickCollectible, Managers.HERO.tile);
    }

    public void PlayAgain() {
        PowerUtilsPlayer.ChainNewTurn(2);
        PowerUtilsPlayer.TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnPickCollectible, Managers.HERO.tile);
    }
}
