/*
 * Shows one power as a shop card. While the power's unlock ratio is below 1, the card shows a fill
 * bar, a lock and a gray icon. On hover, it points the merchant close-up at this power, or clears
 * the close-up on exit.
 */
using Renrovio.CoolUtils;
using Renrovio.CoolUtils.Grid;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CardIcon : MonoBehaviour
{
    public bool editState;
    public Power power;
    public GameObject backgroundHighlight;
    public Image icon;
    public GameObject loadingBarHolder;
    public Image loadingBar;
    public GameObject lockIcon;
    public GameObject newLabel;

    public void SetPower(Power p)
    {
        power = p;
        // Weapon powers show the small icon of their current weapon prefab; every other type uses
        // the power's own small icon.
        icon.sprite = power.type == Power.Type.Weapon ? power.GetCurrentWeaponPrefab().smallIcon : power.smallIcon;
        UpdateVisuals(p);
    }

    public void UpdateVisuals(Power p)
    {
        var completionRatio = p.unlockCondition.completionRatio;
        // A ratio of 1 or more counts as unlocked and hides the bar and lock. The tint and the NEW
        // label use IsAbout(1) instead, so a ratio just under 1 can be white while still locked.
        var unlocked = completionRatio >= 1;
        loadingBarHolder.SetActive(!unlocked);
        loadingBar.fillAmount = completionRatio;
        lockIcon.SetActive(!unlocked);
        icon.color = completionRatio.IsAbout(1) ? Color.white : Color.gray;
        // The NEW label shows only once: this sets the saved flag, so later refreshes leave the
        // label hidden. Powers whose condition is NONE never get it.
        if (!p.seenInShop && p.unlockCondition.progressCondition != Achievements.Type.NONE && completionRatio.IsAbout(1))
        {
            p.save.seenInShop = true;
            newLabel.SetActive(true);
        }
    }
    
    public void Lock(bool active) => backgroundHighlight.SetActive(active);
    
    /// <summary>
    /// Clears the UI selection, so the card is not left selected after a click.
    /// </summary>
    public void Click() => EventSystem.current.SetSelectedGameObject(null);

    public void OnHoverEnter()
    {
        Managers.UI.OnMerchantItemHoverEnter.Invoke();
        Managers.UI.powerMerchant.SetUpCardCloseup(power, newLabel.activeSelf);
    }

    public void OnHoverExit()
    {
        Managers.UI.OnMerchantItemHoverExit.Invoke();
        // Passing null with false clears the close-up when the pointer leaves.
        Managers.UI.powerMerchant.SetUpCardCloseup(null, false);
    }
}
