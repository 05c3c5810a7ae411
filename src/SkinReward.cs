/*
 * Unlocks a skin on pickup. Start destroys the object if the skin's name is already in the save's
 * found list, and Interact records the name, updates the FIND_SKINS_TOTAL achievement, opens the
 * unlock popup and fires on-pick-collectible triggers.
 */
using System.Linq;
using Renrovio.CoolerTween.Utils;
using UnityEngine;

public class SkinReward : MonoBehaviour
{
    public Power unlockedSkin;
    private Renderer rend;

    public void Start() {
        rend = GetComponentInChildren<Renderer>();
        if (Managers.S.save.skinsFound.Contains(unlockedSkin.name)) {
            gameObject.Destroy();
        }
    }

    public void Interact() {
        Managers.S.save.skinsFound.Add(unlockedSkin.name);
        AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.FIND_SKINS_TOTAL, Managers.S.save.skinsFound.Distinct().Count() + 1);
        Managers.UI.unlockPopup.Open(unlockedSkin);
        PowerUtilsPlayer.TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnPickCollectible, Managers.HERO.tile);
    }
    
    /// <summary>
    /// rend is assigned in Start, so SetVisible needs Start to have run first.
    /// </summary>
    public void SetVisible(bool newVisible) {
        rend.gameObject.SetActive(newVisible);
    }
}
