/*
 * Drives one shop entry in the universal merchant UI for a single power. Init or SetState sets the
 * data, then UpdateVisuals shows the holder that matches the state, and it sets the price, icon,
 * affordability tint and the background sprites for that state. UI callbacks pass hover, buy and
 * equip actions to the shared merchant from Managers.UI and then fire the matching UnityEvents.
 * Move transfers the item to another category and takes on that category's state.
 */
using System.Linq;
using Coffee.UIExtensions;
using DG.Tweening;
using Renrovio.CoolerTween;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class UniversalMerchantItem : MonoBehaviour {
	public enum State {
		None,
		Locked,
		ForSale,
		Owned,
		Equipped
	};

	public UnityEvent OnHover, OnTryBuyLocked, OnTryBuyTooExpensive, OnBuy, OnEquip;
	
	public bool editState = false;
	public State state = State.None;

	public Power power;

	public bool allowEquip;

	public DG.Tweening.Tweener hoverTween;

	///Holder for visual info about this item compatible with all item types.
	public Price price;
	public Power.PowerQuality quality;
	public bool isUpgrade = false;
	
	public GameObject lockedHolder, forSaleHolder, ownedHolder, equippedHolder;
	public TMPro.TMP_Text priceText;
	public Image icon;
	public CanvasGroup canvasGroup;
	public UIParticle buyFx;
	public GameObject upgradeFx;
	public Image forSaleBg;
	public Image ownedBg;
	public void SetLocked() => SetState(State.Locked);
	public void SetForSale() => SetState(State.ForSale);
	public void SetOwned() => SetState(State.Owned);
	public void SetEquipped() => SetState(State.Equipped);

	public UniversalMerchant merchant => Managers.UI.universalMerchant;
	/// <summary>
	/// Takes the first child Button whose GameObject is active in the hierarchy, or null if there
	/// is none, in which case SelectActiveButton clears the current selection.
	/// </summary>
	public GameObject activeButton =>
		GetComponentsInChildren<Button>()
			.Select(b => b.gameObject)
			.FirstOrDefault(go => go.activeInHierarchy);
	
	public void SelectActiveButton() {
		EventSystem.current.SetSelectedGameObject(activeButton);
	}

	/// <summary>
	/// With a null power, the name, price and isUpgrade keep their earlier values and only the
	/// visuals are refreshed.
	/// </summary>
	public void Init(Power newPower) {
		power = newPower;
		if (power != null) {
			name = power.name;
			price = power.shopPrice;
			isUpgrade = power.CanBeUpgraded();
		}
		UpdateVisuals();
	}

	/// <summary>
	/// Outside play mode the visuals still show the new state, but the stored state goes back to
	/// None, so editor previews leave no lasting state behind.
	/// </summary>
	public void SetState(State newState) {
		state = newState;
		UpdateVisuals();
		if(!Application.isPlaying) state = State.None;
	}

	public void UpdateVisuals() {
		lockedHolder.SetActive(state == State.Locked);
		forSaleHolder.SetActive(state == State.ForSale);
		ownedHolder.SetActive(state == State.Owned);
		equippedHolder.SetActive(state == State.Equipped);
		
		SetBackgroundImage();
		
		// A null display string becomes empty, so the text is never set to null.
		priceText.text = Utils.Format(Currency.DisplayString(price) ?? "");

		icon.sprite = state == State.Locked ? merchant.lockSprite : (power?.smallIcon);
		
		// An item counts as unaffordable only while ForSale with a power. It is drawn at half
		// opacity with a red price, and a Locked or Owned item keeps full opacity.
		bool cantAfford = state == State.ForSale && power != null && !power.CanAfford();
		canvasGroup.alpha = cantAfford ? 0.5f : 1f;
		priceText.color = cantAfford ? Color.red : Color.white;

		upgradeFx.SetActive(isUpgrade && state == State.ForSale);
	}

	public void SetBackgroundImage() {
		Image backgroundImage = state switch {
			State.ForSale => forSaleBg,
			State.Owned   => ownedBg,
			_ => null
		};
		// Only ForSale and Owned have themed backgrounds, so the other states return here and keep
		// the sprites they already had.
		if (backgroundImage == null) return;

		BoardManagerData.QualityData.ItemBackground backgroundData = state switch {
			State.ForSale => Managers.B.data.GetRarityData(quality, power).itemBackgroundForSale,
			State.Owned => Managers.B.data.GetRarityData(quality, power).itemBackgroundOwned,
			_ => null
		};
		if (backgroundData == null) return;

		// This runs after UpdateVisuals has toggled the holders, so buttons under deactivated
		// holders are not found. Calling it on its own before the holders are updated could theme
		// the wrong button.
		var button = GetComponentsInChildren<Button>()
			.FirstOrDefault(b => b.isActiveAndEnabled);
		
		
		if (button == null) return;

		var spriteState = new SpriteState();
		backgroundImage.sprite = backgroundData.normal;
		spriteState.highlightedSprite = backgroundData.hovered;
		spriteState.pressedSprite = backgroundData.pressed;
		// Selected uses the hovered sprite, so a button selected by keyboard or gamepad looks the
		// same as one under the pointer.
		spriteState.selectedSprite = backgroundData.hovered;
		spriteState.disabledSprite = backgroundData.disabled;
		
		button.spriteState = spriteState;
	}

	public void SetQuality(Power.PowerQuality q) {
		// Limit quality based on max quality of item
		// NOTE: prices don't make sense for quality levels
		if (!power.canUpgrade) quality = power.minimumRarity;
		else if (power.canUpgrade && power.maxLevel > 0) {
			int turnsToMax = power.maxLevel - power.GetCurrentLevel();
			// Quality is capped at one below the levels still left, so an item one level from max
			// shows as Common. If the power is already at max, turnsToMax - 1 is negative and
			// the quality is held at Common.
			quality = (Power.PowerQuality) Mathf.Max((int) Power.PowerQuality.Common, Mathf.Min((int) q, turnsToMax - 1));
		} else quality = q;

		// The price follows the capped quality and not the requested one. For example, a Rare
		// request capped to Common costs 100, not 200.
		int basePrice = price.amount;
		basePrice = quality switch {
			Power.PowerQuality.Common => 100,
			Power.PowerQuality.Rare   => 200,
			Power.PowerQuality.Epic   => 300,
			_ => 100
		};
		price.amount = basePrice;
	}

	public string GetSubtitle() {
		if (HideSubtitle()) return "";
		// A non-Common quality adds its rarity name, giving text such as the type name followed by
		// " - " and the rarity name.
		string q = Managers.B.data.GetPowerChoiceData(power.type).GetName(isUpgrade);
		if (quality != Power.PowerQuality.Common) 
			q += " - " + Managers.B.data.GetRarityData(quality, power).GetName();
		return q;
	}

	public bool HideSubtitle() {
		// Only MinorPower and Scroll items show a subtitle, and never while Locked.
		if (power.type != Power.Type.MinorPower && power.type != Power.Type.Scroll) return true;
		if (state == State.Locked) return true;
		return false;
	}
	
	public string GetDescription() {
		// Owned and Equipped items are always described at Common quality whatever their quality
		// field holds. Only ForSale uses the quality and the upgrade wording.
		return state switch {
			State.Locked => "",
			State.Owned => power.ComputeDescription(Power.PowerQuality.Common),
			State.Equipped => power.ComputeDescription(Power.PowerQuality.Common),
			State.ForSale => isUpgrade ? power.ComputeUpgradableDescription(quality) : power.ComputeDescription(quality),
			_ => ""
		};
	}

	#region UI Handling
	//--------------------------------------------
	// UI Handling
	//--------------------------------------------

	public void UIOnHover() {
		Hover();
	}

	public void UIOnUnhover() {
		Unhover();
	}
	
	public void UITryBuyLocked() {
		TryBuyLocked();
	}
	
	public void UIBuy() {
		// confirmation handled in merchant
		TryBuy();
	}

	public void UIEquip() {
		Equip();
	}

	public void Hover() {
		// An owned item that cannot be equipped does not bounce, but the merchant is still told
		// about the hover so it can show the item's details.
		if (state != State.Owned || allowEquip)
			HoverBounce();
		merchant?.HoverItem(this);
		OnHover.Invoke();
	}

	public void Unhover() {
		if (state != State.Owned || allowEquip)
			UnhoverBounce();
		merchant?.HoverItem(null);
	}

	// Give hint about how to unlock
	public void TryBuyLocked() {
		merchant.TryBuyLocked();
		OnTryBuyLocked.Invoke();
	}

	public void TryBuy() {
		// A null power counts as unaffordable and takes the too-expensive hint path.
		if (power?.CanAfford() ?? false) {
			Buy();
		} else {
			TryBuyTooExpensive();
		}
	}
	
	// Give hint about how to buy
	public void TryBuyTooExpensive() {
		merchant.TryBuyCantAfford();
		OnTryBuyTooExpensive.Invoke();
	}
	
	public void Buy() {
		merchant.Buy(this);
		BuyBounce();
		OnBuy.Invoke();
	}

	public void Equip() {
		if (!allowEquip) return;
		AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.SKIN_CHANGED);
		merchant?.EquipItem(this);
		OnEquip.Invoke();
	}

	public void HoverBounce() {
		// Killing the previous tween first stops the hover and unhover scale tweens from running
		// against each other.
		hoverTween.Kill();
		hoverTween = this.ScaleTo(1.05f, .1f, Style.EaseOutBack);
	}

	public void UnhoverBounce() {
		hoverTween.Kill();
		hoverTween = this.ScaleTo(1.0f, .1f, Style.EaseOutBack);
	}

	public void BuyBounce() {
		buyFx.Play();
		// This stops any hover scale tween before the elastic pop on ownedHolder.
		hoverTween.Kill();
		ownedHolder.ScaleTo(1.05f, .2f, Style.Elastic);
	}


	public void Move(UniversalMerchantCategory to) {
		// Looks for the current category among the parents, including inactive ones, so the item
		// can be removed from that list even when it is hidden, before it is reparented.
		GetComponentInParent<UniversalMerchantCategory>(true).items.Remove(this);
		to.items.Add(this);
		transform.SetParent(to.itemHolder.transform);
		SetState(to.data.type);
	}
	
	
	#endregion
}
