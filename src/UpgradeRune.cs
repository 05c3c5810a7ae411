/*
 * Shows one power in the upgrades merchant. SetUpgrade fills its icon and title and redraws its
 * level diamonds. The rune switches between its active and deactivated background and button
 * depending on whether the power is affordable. Hovering passes the power to the merchant closeup,
 * and clicking locks that closeup onto this rune.
 */
using Febucci.UI;
using Renrovio.CoolUtils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.GraphicsBuffer;

public class UpgradeRune : MonoBehaviour
{
    public bool editState;
    public Power power;
    public Image icon;
    public TMP_Text title;
    public Transform diamonds;
    public GameObject background;
    public GameObject backgroundDeactivated;
    public GameObject button;
    public GameObject buttonDeactivated;

    public void SetUpgrade(Power p)
    {
        power = p;
        icon.sprite = power.bigIcon;
        title.text = p.displayName;
        UpdateVisuals();
    }

    public void UpdateVisuals()
    {
        // Old diamonds are destroyed first, so repeated UpdateVisuals calls don't stack them.
        diamonds.Children().Destroy();
        // Full diamonds number the current level minus one; the empty ones, the levels left up to
        // maxLevel, or up to 1 for a power that can't upgrade.
        DelayUtils.For(this, power.GetCurrentLevel() - 1, () => Instantiate(Managers.UI.upgradeFullDiamondPrefab, diamonds));
        // At level 3 of a max of 5, this draws 2 full and 2 empty diamonds.
        DelayUtils.For(this, (power.canUpgrade ? power.maxLevel : 1) - power.GetCurrentLevel(), () => Instantiate(Managers.UI.upgradeEmptyDiamondPrefab, diamonds));
        SetActive(power.CanAfford());
    }

    public void SetActive(bool active)
    {
        background.SetActive(active);
        backgroundDeactivated.SetActive(!active);

        button.SetActive(active);
        buttonDeactivated.SetActive(!active);

    }
    /// <summary>
    /// Picks the active button only when the power exists, is affordable and is below max level. A
    /// null power yields the deactivated one.
    /// </summary>
    public GameObject currentButton => (power?.CanAfford() ?? false) && (!power?.IsAtMaxLevel()??false)? button : buttonDeactivated;
        

    public void Click()
    {
        Managers.UI.OnMerchantItemSelect.Invoke();
        Managers.UI.upgradesMerchant.LockUpgradeCloseup(power, this);
    }

    public void OnHoverEnter()
    {
        Managers.UI.OnMerchantItemHoverEnter.Invoke();
        Managers.UI.upgradesMerchant.SetUpRuneCloseup(power);
    }
    public void OnHoverExit()
    {
        Managers.UI.OnMerchantItemHoverExit.Invoke();
        Managers.UI.upgradesMerchant.SetUpRuneCloseup(null);
    }
}
