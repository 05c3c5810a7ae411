/*
 * Grants boss souls on interaction: scales the stored amount by the ascension bonus, adds it,
 * spawns an effect one unit above the object, shows purple gain text on the hero and fires
 * on-pick-collectible triggers on the hero's tile.
 */
using Renrovio.CoolUtils;
using UnityEngine;

public class BossSoulReward : MonoBehaviour
{
    public int amount;

    public GameObject fxAcquired;

    public void Interact()
    {
        // AddPercent applies the bonus, then CoinFlipRound makes it a whole number; the result
        // replaces amount, so both the added souls and the shown text use the scaled value.
        amount = amount.AddPercent(Managers.U.data.AscensionBossSoulsBonus()).CoinFlipRound();
        Managers.L.AddBossSouls(amount);
        Instantiate(fxAcquired, transform.position.AddY(1f), Quaternion.identity, Managers.B.VFXHolder);
        var text = $"+{amount}{Utils.iconBossSoul}";
        TextFeedback.NewTransient(1.5f).Init(Managers.HERO, text, TextFeedback.Color.PURPLE);
        PowerUtilsPlayer.TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnPickCollectible,
            Managers.HERO.tile);
    }
}
