/*
 * Represents one purchasable slot in the in-run merchant, set up either from a Power or as a mango
 * item. It stores a rounded-up price and swaps frame sprites and colours as the item is hovered,
 * pressed or bought, tracking the current frame in state. Initialize registers the item in the
 * merchant's item list. GiveReward either triggers the mango's health-pack interaction or
 * activates the power at the stored quality.
 */
using Renrovio.CoolerTween;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InRunItem : MonoBehaviour {
	public bool editState;
	public bool bought;
	public Type type;
	public Power power;
	public Power.PowerQuality powerQuality;
	public int price;
	public StoreItemState state;
    //holders
    public TMP_Text label;
	public TMP_Text priceText;
    public GameObject coins;
    public Image image;
    public Image frame;
    public GameObject fxBought;
    public Selectable selectable;
    

    /// <summary>
    /// Price equal to the run's coins counts as affordable.
    /// </summary>
    public bool canAfford => price <= Managers.S.currentRun.coins;

    public void Initialize() {
        Managers.UI.inRunMerchant.items.Add(this);
    }

    //SET INITIAL ITEM VALUES
    public void SetupPower(Power p) {
        if (p == null) return;

        power         = p;
        type          = GetPowerType(p.type);
        label.text    = p.displayName;
        SetPrice(p.GetPrice());

        image.sprite = power.bigIcon;
        UpdateVisuals();
    }

    public void SetupQuality(Power.PowerQuality quality) {
	    powerQuality = quality;
	    UpdateVisuals();
    }

    /// <summary>
    /// None, MajorPower and Upgrade all map to Power. Weapon and unlisted values throw, so a weapon
    /// cannot become a merchant item.
    /// </summary>
    public Type GetPowerType(Power.Type powerType) {
	    switch (powerType) {
		    case Power.Type.None       : return Type.Power;
		    case Power.Type.MajorPower : return Type.Power;
		    case Power.Type.MinorPower : return Type.MinorPower;
		    case Power.Type.Weapon     : throw new System.ArgumentOutOfRangeException(nameof(powerType), powerType, null);
		    case Power.Type.Relic      : return Type.Relic;
		    case Power.Type.Scroll     : return Type.Scroll;
		    case Power.Type.Upgrade    : return Type.Power;
		    default                    : throw new System.ArgumentOutOfRangeException(nameof(powerType), powerType, null);
	    }
    }

    public void SetupMango() {
		type          = Type.Mango;
		label.text    = Managers.B.data.mangoName.GetLocalizedString().Format();
		SetPrice(Managers.L.data.mangoPrefab.GetPrice());
		
		image.sprite = Managers.UI.inRunMerchant.mangoIcon;
		UpdateVisuals();
	}


    //RELOAD ITEM VALUES
    public void ReloadPrice() {
	    // Mango items have no power, so they take their price from the mango prefab instead.
	    if (type == Type.Mango) {
		    SetPrice(Managers.L.data.mangoPrefab.GetPrice());
		    return;
	    }
		SetPrice(power.GetPrice());
	}

    //CHANGE ITEM ICON values
    public void SetPrice(float basePrice) {
	    // The stored price is rounded up, but the label shows the raw value. For example, 12.4
	    // stores 13 and displays "12.4".
	    price = Mathf.CeilToInt(basePrice);
	    priceText.text = basePrice.ToString();
    }

    //CHANGES BUTTON GRAPHICS
    public void UpdateVisuals() { //set the correct visuals given the current state
        // Bought takes precedence, so a bought item always keeps the disabled look.
        if (bought) SetDisabledVisuals(); else SetEnabledVisuals();
    }

    //FX
    public void OnOpenMerchant() {
        fxBought.SetActive(false);
    }

    public void SetDisabledVisuals() {
        // Dims the icon and label and hides the price and coin graphic.
        image.color = new Color(0.3f, 0.3f, 0.3f, 0.7f);
        priceText.gameObject.SetActive(false);
        coins.SetActive(false);
        label.color = new Color(0.7f, 0.7f, 0.7f, 0.7f);
        state = StoreItemState.DISABLED;

        frame.sprite = Managers.UI.inRunMerchant.disabledFrame;
    }


    //CHANGE FRAMES
    public void SetEnabledVisuals() {
        //set enabled base frame
        frame.sprite = power?.rarity?.inRunMerchantFrameBase != null && type != Type.Mango ? PowerUtilsPlayer.GetMerchantFrame(powerQuality) : Managers.UI.inRunMerchant.defaultFrame;
        state = StoreItemState.BASE;

        // Unaffordable prices are tinted red. This is checked only when the visuals are refreshed.
        if (canAfford)
            priceText.color = new Color(0.9f, 0.9f, 0.9f);
        else
            priceText.color = new Color(1f, 0.25f, 0.23f);
    }


    public void GiveReward() {//	GIVES THE ITEM TO THE PLAYER
        // The mango reward is delivered through the HealthPackReward component on the mango
        // prefab.
        if (type == Type.Mango) {
            Managers.B.data.mangoPrefab.GetComponent<HealthPackReward>().Interact();
            return;
        }
        power.ActivateWithQuality(powerQuality);
    }


	//ON HOVER
	public void OnHoverEnter() {
		// An item mid-press keeps its active frame when the pointer re-enters.
		if (state == StoreItemState.ACTIVE) return;
		
		Managers.UI.OnMerchantItemHoverEnter.Invoke();
		Managers.UI.inRunMerchant.SetUpItemCloseup(this);

		// The closeup still updates for bought items, but their frame and scale stay unchanged.
		if (bought) return;
		
		frame.sprite = power?.rarity?.inRunMerchantFrameHover != null && type != Type.Mango ? PowerUtilsPlayer.GetMerchantFrameHover(powerQuality) : Managers.UI.inRunMerchant.hoveredFrame;
		state        = StoreItemState.HOVERED;

		transform.ScaleTo(1.03f, 0.15f);
	}

	//ON STOP HOVER
	public void OnHoverExit() {
		Managers.UI.OnMerchantItemHoverExit.Invoke();
		Managers.UI.inRunMerchant.SetUpItemCloseup(null);

		if (bought) return;
		
		frame.sprite = power?.rarity?.inRunMerchantFrameBase != null && type != Type.Mango ? PowerUtilsPlayer.GetMerchantFrame(powerQuality) : Managers.UI.inRunMerchant.defaultFrame;
		state        = StoreItemState.BASE;

		// Returns the scale from the 1.03 hover size to 1.
		transform.ScaleTo(1.00f, 0.15f);
    }

    //ACTIVE
    public void OnMouseDown() {
        // Pressing a bought or unaffordable item leaves its frame and state untouched.
        if (bought)      return;
        if (!canAfford) return;

		frame.sprite = power?.rarity?.inRunMerchantFrameActive != null && type != Type.Mango ? PowerUtilsPlayer.GetMerchantFrameActive(powerQuality) : Managers.UI.inRunMerchant.selectedFrame;
		state        = StoreItemState.ACTIVE;
    }

	#region ENUMS
	public enum StoreItemState { //THE STATE OF THE STORE ITEM - USED TO CALCULATE CORRECT SHADING
        BASE,
        HOVERED,
        DISABLED,
        ACTIVE,
        BOUGHT,
    }

    public enum Type {
        Power,
        Relic,
        Mango,
        MinorPower,
        Scroll,
    }
	#endregion
}
