/*
 * A UI card that offers a power during selection or previews it in the HUD. InitPowerSelect fades
 * the card in, and it accepts input only once the fade finishes and FinishInitPowerSelect enables
 * it. Lift and Unlift toggle the hover visuals, and the interactible and lifted flags stop
 * repeated or early calls. Click activates the power at the card's quality and saves. The input
 * handlers route by control scheme, so the mouse and gamepad or keyboard do not both drive
 * lifting.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using TMPro;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using UnityEngine.Localization.Settings;
using Debug = UnityEngine.Debug;

public class PowerCard : MonoBehaviour
{
	public float fadeOutDuration;
	public bool editState = false;
	public bool interactible;
	public bool lifted;
	public Power power;
	public Power.PowerQuality quality;
	public float iconStartPos;
	public GameObject newText;
	public Image fxBehindFrame;
	public GameObject fxOverFrame;
	public TMP_Text title;
	public TMP_Text subtitle;
	public Image separator;
	public Image icon;
	public TMP_Text description;
	public CanvasGroup canvasGroup;
	public Button button;
	public Image background;
	public GameObject iconHolder;
	public GameObject powerUpgradeFx;
	public GameObject blessedWeaponHolder;
	public TMP_Text blessedWeaponText;

	/// <summary>
	/// Reads Selectable's non-public selection state through reflection to see whether the pointer
	/// already highlights the button once the fade ends.
	/// </summary>
	private System.Reflection.PropertyInfo buttonStateInfo;

	#region Engine calls

	/// <summary>
	/// Records the icon's resting height so that lifting can offset from it and return to it.
	/// </summary>
	public void Awake()
	{
		gameObject.SetActive(false);
		iconStartPos = iconHolder.transform.localPosition.y;
		buttonStateInfo = typeof(Selectable).GetProperty("currentSelectionState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
	}

	#endregion

	#region Init

	public void InitPowerSelect(Power p, Power.PowerQuality powerQuality)
	{
		gameObject.SetActive(true);
		power = p;
		// The favourite weapon with any crystal buff is always shown as Rare, whatever quality was
		// offered. SetVisuals treats a Rare weapon as blessed.
		quality = p.type == Power.Type.Weapon && p.weaponType == Managers.S.save.currentFavoriteWeapon && (Managers.S.save.weaponCristalBuffChance > 0 || Managers.S.save.weaponCristalBuffDamage > 0) ? Power.PowerQuality.Rare : powerQuality;
		newText.SetActive(!p.seenInGame);
		// The NEW label is decided before the power is marked as seen.
		power.save.seenInGame = true;
		button.interactable = false;
		lifted = false;
		interactible = false;
		
		// Visuals are set right after the fade starts. The button stays disabled until the fade's
		// callback runs.
		FadeIn(FinishInitPowerSelect);
		SetVisuals(Managers.S.currentRun.HasPower(p.name));
	}

	public void FinishInitPowerSelect()
	{
		button.interactable = true;
		interactible = true;
		// Lifts immediately if the button's selection state is past its first value, or if this
		// card is the input manager's first selected object.
		if ((int) buttonStateInfo.GetValue(button) > 0 || Managers.INPUT.powerSelect.GetFirstSelected() == gameObject)
			Lift();
	}

	/// <summary>
	/// The preview has no fade and a disabled button, and it uses Common quality unless the weapon
	/// is blessed.
	/// </summary>
	public void InitHudPreview(Power p)
	{
		power = p;
		quality = p.type == Power.Type.Weapon && p.weaponType == Managers.S.save.currentFavoriteWeapon && (Managers.S.save.weaponCristalBuffChance > 0 || Managers.S.save.weaponCristalBuffDamage > 0) ? Power.PowerQuality.Rare : Power.PowerQuality.Common;
		SetVisuals(false);
		button.enabled = false;
		background.SetAlpha(0.95f);
	}

	/// <summary>
	/// The asUpgrade flag switches the description, the subtitle variant and the upgrade effect.
	/// Non-weapon subtitles read the type name plus the rarity name, with the rarity omitted for
	/// Common. Weapon subtitles show the rarity name when blessed, or the type name otherwise, and
	/// append the base name when an upgraded prefab is in use.
	/// </summary>
	public void SetVisuals(bool asUpgrade = false)
	{
		if (power == null)
			return;

		PowerChoiceData choiceData = Managers.B.data.GetPowerChoiceData(power.type);
		var rarityData = Managers.B.data.GetRarityData(quality, power);
		bool isWeapon = power.type == Power.Type.Weapon;
		bool isBlessedWeapon = isWeapon && quality == Power.PowerQuality.Rare;

		title.text = power.displayName;
		icon.sprite = power.type == Power.Type.Weapon ? power.GetCurrentWeaponPrefab().bigIcon : power.bigIcon;
		description.text = asUpgrade ? power.ComputeUpgradableDescription(quality) : power.ComputeDescription(quality);
		blessedWeaponHolder.SetActive(isBlessedWeapon);
		blessedWeaponText.text = Utils.GetFormattedFavoriteWeaponDescription();
		subtitle.text = !isWeapon ? choiceData.GetName(asUpgrade) + (quality == 0 ? "" : " - " + rarityData.GetName()) : 
			(isBlessedWeapon ? rarityData.GetName() ?? "" : choiceData.GetName(asUpgrade) ?? "")  + (power.GetCurrentWeaponPrefab() == power.weaponPrefab ? "" : " - "+power.baseWeaponName);
		subtitle.color = rarityData.color;
		separator.color = rarityData.color;
		choiceData.GetRarity(quality).AddToButton(button);
		// Instantiating the material lets each card tween _isActive without changing the shared
		// asset.
		fxBehindFrame.material = Instantiate(choiceData.GetRarity(quality).fxBehindFrameMaterial);
		fxBehindFrame.material.SetFloat("_isActive", 0);
		fxOverFrame.SetActive(false);
		iconHolder.transform.SetLocalY(iconStartPos);
		powerUpgradeFx.SetActive(asUpgrade);
	}

	#endregion

	#region Animations

	public void FadeIn(System.Action then = null)
	{
		canvasGroup.alpha = 0f;
		canvasGroup.TweenAlphaTo(1, fadeOutDuration, Style.SimpleSpring).Then(then);
		Managers.UI.OnPowerCardFadeIn.Invoke();
	}

	public void FadeOut()
	{
		canvasGroup.alpha = 1f;
		canvasGroup.TweenAlphaTo(0, fadeOutDuration, Style.SimpleSpring);
		Managers.UI.OnPowerCardFadeOut.Invoke();
	}

	public void SetRaycastActive(bool active)
	{
		button.GetComponent<Image>().raycastTarget = active;
	}

	#endregion

	#region Interractions

	/// <summary>
	/// The guards keep hover events and tweens from firing twice or before the card is ready.
	/// </summary>
	public void Lift()
	{
		if (!interactible)
			return;
		if (lifted)
			return;
		lifted = true;
		Managers.UI.OnHoverPowerCard.Invoke();
		fxBehindFrame.material.TweenMaterialParamTo("_isActive", 1f, 0.5f, Style.SimpleSpring);
		fxOverFrame.SetActive(true);
		iconHolder.MoveLocalYTo(iconStartPos + 10f, 0.2f, Style.SimpleSpring);
	}

	public void Unlift()
	{
		if (!interactible)
			return;
		if (!lifted)
			return;
		lifted = false;

		Managers.UI.OnUnhoverPowerCard.Invoke();
		fxBehindFrame.material.TweenMaterialParamTo("_isActive", 0f, 0.5f, Style.SimpleSpring);
		fxOverFrame.SetActive(false);
		iconHolder.MoveLocalYTo(iconStartPos, 0.2f, Style.SimpleSpring);
	}

	/// <summary>
	/// A click counts only while the card is lifted. The select effect is destroyed after 2
	/// seconds. The level is marked as won and the game is saved after the power activates.
	/// </summary>
	public void Click()
	{
		if (!interactible || !lifted) return;
		Destroy(Instantiate(Managers.B.data.GetRarityData(quality,power).fxOnSelect, iconHolder.transform.position, Quaternion.identity, iconHolder.transform), 2f);
		Managers.UI.SelectPowerCard(this);

		power.ActivateWithQuality(quality);

		Managers.S.currentRun.currentLevelIsWin = true;
		Managers.S.Save();
	}

	#endregion

	#region Input

	/// <summary>
	/// Only keyboard and gamepad lift on selection; the mouse uses OnMouseEnter instead.
	/// </summary>
	public void Select()
	{
		if (Managers.INPUT.controlScheme == InputManager.ControlScheme.Gamepad ||
		    Managers.INPUT.controlScheme == InputManager.ControlScheme.Keyboard)
			Lift();
	}

	public void Deselect()
	{
		if (Managers.INPUT.controlScheme == InputManager.ControlScheme.Gamepad ||
		    Managers.INPUT.controlScheme == InputManager.ControlScheme.Keyboard)
			Unlift();
	}

	public void OnMouseEnter()
	{
		if (Managers.INPUT.controlScheme == InputManager.ControlScheme.Mouse)
			Lift();
	}

	public void OnMouseExit()
	{
		if (Managers.INPUT.controlScheme == InputManager.ControlScheme.Mouse)
			Unlift();
	}

	#endregion
}
