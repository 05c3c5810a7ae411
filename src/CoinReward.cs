/*
 * Adds a fixed number of coins, shows yellow gain text on the hero, spawns the coin effect under
 * the board's coin holder and fires on-pick-collectible triggers on the hero's tile.
 */
using Renrovio.CoolUtils;
using UnityEngine;

public class CoinReward : MonoBehaviour
{
    public int amountOfCoins;

    public void Interact()
    {
        Managers.L.AddCoins(amountOfCoins);
        TextFeedback.NewTransient(1.5f).Init(Managers.HERO, $"+{amountOfCoins}{Utils.iconGold}", TextFeedback.Color.YELLOW);
        Instantiate(Managers.B.coinFXPrefab, transform.position, Quaternion.identity, Managers.B.coinsHolder);
        PowerUtilsPlayer.TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnPickCollectible, Managers.HERO.tile);
    }
}
