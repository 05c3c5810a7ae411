/*
 * Grants moon shards on interaction, spawns a pickup effect half a unit above the object, shows
 * floating blue text with the amount, and fires on-pick-collectible triggers.
 */
using Renrovio.CoolUtils;
using UnityEngine;

public class MoonShardReward : MonoBehaviour
{
    public int amountOfMoonShards;
    public GameObject fxAcquired;

    public void Interact() {
        // The ascension bonus percent is added and the result is rounded by
        // MathUtils.CoinFlipRound; the field is overwritten, so a second call would start from the
        // boosted value.
        amountOfMoonShards = MathUtils.CoinFlipRound(amountOfMoonShards.AddPercent(Managers.U.data.AscensionFragmentBonus()));
        Managers.L.AddMoonShards(amountOfMoonShards);
        Instantiate(fxAcquired, transform.position.AddY(0.5f), Quaternion.identity, Managers.B.VFXHolder);
        string text = $"+{amountOfMoonShards}{Utils.iconMoonShard}";
        TextFeedback.NewTransient(1.5f).Init(Managers.HERO, text, TextFeedback.Color.BLUE);
        PowerUtilsPlayer.TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnPickCollectible, Managers.HERO.tile);
    }
}
