/*
 * Drives the in-run heads-up display. It slides the bottom-left and bottom-right panels in and
 * out, fades lists of canvas groups, and shows resource counters, power icons, stat icons and
 * health hearts. Start records the panels' resting positions, and every show or hide tween is
 * measured from those, so Start must run before them. A resource counter fades in when the
 * resource is gained, then two seconds later returns to whatever visibility its Enabled check
 * allows. UpdatePowerIcons raises OnPowersUpdated, rebuilds the icon row from the current run's
 * powers, then refreshes stats and hearts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Coffee.UIParticle;
using cowsins;
using DG.Tweening;
using FMODUnity;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using Object = UnityEngine.Object;

public class HUD : MonoBehaviour {
	[NonSerialized] public bool editState;
	[NonSerialized] public Vector3 leftHUDOriginPosition;
	[NonSerialized] public Vector3 rightHUDOriginPosition;
	[NonSerialized] public List<HeartHPIcon> hearts = new List<HeartHPIcon>();
	public UnityEvent OnPowerIconsStartAttackPreview = new UnityEvent();
	public UnityEvent OnPowerIconsStopPreview = new UnityEvent();
	public UnityEvent OnPowersUpdated = new UnityEvent();
	public List<CanvasGroup> hudGroups;
	public List<CanvasGroup> playModeGroups;
	public List<CanvasGroup> merchantGroups;
	public List<CanvasGroup> powerGroups;
	public Transform powerIconHolder;
	public PowerIcon weaponIcon;
	public PowerCard powerIconInfoCard;
	public List<StatIcon> statIcons;
	public GameObject critIcon;
	public Transform bottomLeftHUD;
	public Transform bottomRightHUD;
	public Button waitButton;
	public Transform waitHUD;
	public Transform lifetimeAchievementsHolder;
	public TMP_Text coins;
	public TMP_Text moonShards;
	public TMP_Text bossSouls;
	public CanvasGroup coinsCG;
	public CanvasGroup moonShardsCG;
	public CanvasGroup bossSoulsCG;
	public Transform hpHolder;
	public StatInfoTooltip statToolTip;
	public TMP_Text runProgression;
	public TMP_Text calamityProgression;
	public LocalizedString runProgressionText;
	public PowerIcon powerIconPrefab;
	public GameObject hpHeartPrefab;
	public LifetimeAchievementVisuals lifetimeAchievementVisualsPrefab;

	/// <summary>
	/// Handle to Selectable's non-public currentSelectionState property, looked up by reflection
	/// once in Start.
	/// </summary>
	private PropertyInfo buttonStateInfo;
	
	public void Start() {
		// Resting positions are captured before anything moves the panels, because every later
		// MoveLocalTo uses them as the baseline.
		leftHUDOriginPosition 		   = bottomLeftHUD.localPosition;
		rightHUDOriginPosition 		   = bottomRightHUD.localPosition;
		// A duration of 0 snaps each counter to its context-appropriate visibility with no visible
		// fade.
		UpdateResourceAlpha(0.0f);
		UpdateResourceText();
		UpdatePowerIcons();
		// The crit icon's visibility is decided once here from the hero's crit value: shown only
		// when it is above 0.
		critIcon.SetActive(Managers.HERO.crit > 0);
		InitRunProgression();
		InitCalamityProgression();
		buttonStateInfo = typeof(Selectable).GetProperty("currentSelectionState", BindingFlags.NonPublic | BindingFlags.Instance);
	}

	public void Update() {
		// Each frame copies the wait button's selection state into the shared hoveringButton flag.
		Managers.UI.hoveringButton = waitButton.IsSelected();
	}

	public void SetCanvasGroupActive(List<CanvasGroup> canvasGroups, bool active) {
		if (canvasGroups == null) return;
		// A null or empty list does nothing. Otherwise active becomes alpha 1 or 0 through ToInt.
		if (canvasGroups.IsEmpty()) return;
		canvasGroups.ForEach((cg) => {
			cg.TweenAlphaTo(active.ToInt());
		});
	}


	public void PowerSelectionHide() {
		// Slides the right panel 500 units right of its resting spot while the power groups fade
		// out. PowerSelectionShow reverses both.
		bottomRightHUD.MoveLocalTo(rightHUDOriginPosition + Vector3.right * 500f, 0.5f);
		SetCanvasGroupActive(powerGroups, false);
	}


	public void PowerSelectionShow() {
		bottomRightHUD.MoveLocalTo(rightHUDOriginPosition, 0.5f);
		SetCanvasGroupActive(powerGroups, true);
	}
	
	public void PauseHide() {
		bottomRightHUD.MoveLocalTo(rightHUDOriginPosition + Vector3.right * 500f, 0.5f);
		SetCanvasGroupActive(hudGroups, false);
	}


	public void PauseShow() {
		bottomRightHUD.MoveLocalTo(rightHUDOriginPosition, 0.5f);
		SetCanvasGroupActive(hudGroups, true);
	}

	/// <summary>
	/// Both panels always move. hudOnly only chooses which group list fades.
	/// </summary>
	public void Hide(bool hudOnly = true) {
		bottomLeftHUD.MoveLocalTo(leftHUDOriginPosition + Vector3.left * 500f, 0.5f);
		bottomRightHUD.MoveLocalTo(rightHUDOriginPosition + Vector3.right * 500f, 0.5f);
		SetCanvasGroupActive(hudOnly ? hudGroups : playModeGroups, false);
	}


	public void Show(bool hudOnly = true) {
		bottomLeftHUD.MoveLocalTo(leftHUDOriginPosition, 0.5f);
		bottomRightHUD.MoveLocalTo(rightHUDOriginPosition, 0.5f);
		SetCanvasGroupActive(hudOnly ? hudGroups : playModeGroups, true);
	}

	public void InitRunProgression() {
		if (Managers.L == null) return;
		// With no B, the ?? true treats the scene as a hub. In the hub or a challenge area the
		// label is hidden and no text is set.
		if ((Managers.B?.isHub ?? true) || Managers.S.currentRun.currentlyInChallengeArea) {
			runProgression?.gameObject.SetActive(false);
			return;
		}

		if (Managers.L.currentRoom == null) return;
		var currentWorld = Managers.L.currentRoom.world;
		// The room counter is the 1-based position of the current room among rooms of the same
		// world. For example, a world value of 1 with the current room third of 8 gives [X]=2 and
		// [Y]=3/8. If the room is missing from the list, IndexOf returns -1 and [Y] shows 0/8.
		List<ProcDifRoom> worldRooms = Managers.L.GetRooms().Where(r => r.world == currentWorld).ToList();
		var worldNumber = (int)currentWorld + 1;
		var currentRoom = worldRooms?.IndexOf(Managers.L.currentRoom) + 1 ?? 0;
		var worldRoomsCount = worldRooms?.Count ?? 0;
		runProgression.text = runProgressionText.GetLocalizedString().Replace("[X]",$"{worldNumber}").Replace("[Y]",$"{currentRoom}/{worldRoomsCount}");
	}

	public void InitCalamityProgression() {
		if (Managers.L == null) return;
		// Same hiding rules as run progression, and a run at ascension level 0 also hides the
		// label.
		if ((Managers.B?.isHub ?? true) || Managers.S.currentRun.currentlyInChallengeArea || Managers.S.currentRun.ascensionLevel == 0) {
			calamityProgression?.gameObject.SetActive(false);
			return;
		}
		calamityProgression.text = Managers.B.data.calamityNumber.GetLocalizedString().Format(Managers.S.currentRun.ascensionLevel);
	}

	//ON HOVER ABILITY EVENT
	public void OnWaitHover() {
		// Clears any running preview first, so the wait preview does not overlap another one.
		PowerUtilsPlayer.StopIconPreview();
		PowerUtilsPlayer.StartIconPreviewWait();
	}

	public void OnWaitStopHover() {
		PowerUtilsPlayer.StopIconPreview();
	}

	public void Wait() {
		// Presses are ignored while the button is non-interactable. Disabling it below makes this
		// guard reject repeat presses.
		if (!waitButton.interactable) return;

		EventSystem.current.SetSelectedGameObject(null);
		// Killing the tweens and resetting the scale to 1 before the ping-pong stops repeated
		// presses from compounding the scale.
		waitHUD.KillTweens();
		waitHUD.SetScale(1.0f);
		waitHUD.ScaleBy(0.1f, 0.25f, Style.PingPong);
		waitButton.interactable = false;
		Managers.U.Wait();
	}

	/// <summary>
	/// Coins show only outside the hub. Moon shards and boss souls show in the hub or while the
	/// Pause input layer is active.
	/// </summary>
	public bool CoinsEnabled() {
		return !Managers.B.isHub;
	}

	public bool MoonShardsEnabled() {
		return Managers.B.isHub || Managers.INPUT.activeLayers.Contains(InputManager.Layer.Pause);
	}

	public bool BossSoulsEnabled() {
		return Managers.B.isHub || Managers.INPUT.activeLayers.Contains(InputManager.Layer.Pause);
	}

	public void GainCoins() {
		// Fades in over 0.5s, then after 2s re-evaluates visibility with a 0.25s fade. A counter
		// that is not enabled in the current context therefore fades back out.
		FadeResource(coinsCG, true, 0.5f);
		this.Wait(2.0f, UpdateResourceAlphaFast);
	}

	public void GainMoonShards() {
		FadeResource(moonShardsCG, true, 0.5f);
		this.Wait(2.0f, UpdateResourceAlphaFast);
	}

	public void GainBossSouls() {
		FadeResource(bossSoulsCG, true, 0.5f);
		this.Wait(2.0f, UpdateResourceAlphaFast);
	}

	public void UpdateResourceAlpha() {
		UpdateResourceAlpha(0.5f);
	}

	public void UpdateResourceAlphaFast() {
		UpdateResourceAlpha(0.25f);
	}

	public void UpdateResourceAlphaInstant() {
		UpdateResourceAlpha(0.0f);
	}

	/// <summary>
	/// The overloads above differ only in duration: 0.5s normal, 0.25s fast, 0 instant.
	/// </summary>
	public void UpdateResourceAlpha(float duration) {
		FadeResource(coinsCG, CoinsEnabled(), duration);
		FadeResource(moonShardsCG, MoonShardsEnabled(), duration);
		FadeResource(bossSoulsCG, BossSoulsEnabled(), duration);
	}


	public void FadeResource(CanvasGroup cg, bool active, float duration) {
		// When showing, the object is enabled at once so the fade-in is visible. When hiding, it
		// is disabled only after the duration, so the fade-out can finish first.
		if (active) { 
			cg.gameObject.SetActive(true);
		} else {
			this.Wait(duration, () => cg.gameObject.SetActive(false));
		}
		cg.TweenAlphaTo(active.ToInt(), duration);
	}

	//update total resource value
	public void UpdateResourceText() {
		// Shows the L manager's displayed values after rounding them with MathUtils.Round.
		coins.text = MathUtils.Round(Managers.L.displayedCoins).ToString();
		moonShards.text = MathUtils.Round(Managers.L.displayedMoonShards).ToString();
		bossSouls.text = MathUtils.Round(Managers.L.displayedBossSouls).ToString();
	}

	//ENABLE/DISABLE SELECTABLE STAT ICONS
	public void SetStatIconsSelectable(bool active) {
		statIcons.ForEach(s => { s.selectable.interactable = active; });
	}
	
	
	public void UpdatePowerIcons() { //Refresh all powers with the current applied powers
		OnPowersUpdated.Invoke();
		// Every existing icon is destroyed before new ones are created, so repeated calls never
		// duplicate icons.
		powerIconHolder.Children().Destroy();
		
		// Only powers with level above 0 count. Keys that do not resolve to a Power are dropped by
		// NotNull.
		if (!Managers.S.currentRun.powers.IsEmpty()) {
			//shows all equipped majorPowers/minorPowers/relics/scrolls
			Managers.S.currentRun.powers
				.Where(p => p.Value.level > 0)
				.Select(p => p.Key)
				.ToList()
				.ToPower()
				.NotNull()
				.Where(p => p.type == Power.Type.MajorPower ||
				            p.type == Power.Type.MinorPower ||
				            p.type == Power.Type.Scroll     ||
				            p.type == Power.Type.Relic)
				.ToList()
				.ForEach(p => {
					// One icon per major power, minor power, scroll or relic, in the order the
					// powers collection enumerates.
					PowerIcon clone = Instantiate(powerIconPrefab, powerIconHolder);
					clone.SetUp(p);
				});

			//weapon
			Managers.S.currentRun.powers
				.Where(p => p.Value.level > 0)
				.Select(p => p.Key)
				.ToList()
				.ToPower()
				.NotNull()
				.Where(p => p.type == Power.Type.Weapon)
				.ForEach(_p => {
					// Weapons use the fixed weaponIcon instead of a clone. Each match calls SetUp
					// again, so with several weapons the last one is shown.
					weaponIcon.gameObject.SetActive(true);
					weaponIcon.SetUp(_p);
				});
		}

		// Stats and hearts are refreshed even when the run has no powers.
		UpdateStats();
		UpdateHearts();
	}

	public void ReloadPowerIcons() {
		// Children without a PowerIcon component are skipped.
		powerIconHolder.Children()
					   .Select(t => t.GetComponent<PowerIcon>())
					   .NotNull()
					   .ForEach(i => i.ReloadDisplayText());
	}

	public void UpdateStats() {
		statIcons.ForEach(s => s.ReloadStats());
	}

	public void UpdateHearts() {
		// Grows the list to maxHealth. A new heart at index i starts full when i is below
		// currentHealth. For example, with max 5 and current 3, hearts 0–2 are full and 3–4 are
		// empty.
		while (hearts.Count < Managers.HERO.maxHealth) {
			var i = hearts.Count;
			hearts.Add(Instantiate(hpHeartPrefab, Vector3.zero, Quaternion.identity, hpHolder).GetComponent<HeartHPIcon>());
			hearts[i].Initialize(Managers.HERO.currentHealth > i, false);
		}
		
		// Removes hearts from the end so the remaining indices stay aligned with health points.
		while (hearts.Count > Managers.HERO.maxHealth) {
			var lastIndex = hearts.Count-1 ;
			Destroy(hearts[lastIndex].gameObject);
			hearts.RemoveAt(lastIndex);
		}

		// The final pass also updates hearts that already existed, so damage and healing are
		// reflected.
		for (int i = 0; i < Managers.HERO.maxHealth; i++) {
			hearts[i].SetHP(i < Managers.HERO.currentHealth);
		}
	}
	
	// ReSharper disable Unity.PerformanceAnalysis
	public void CompleteLifetimeAchievement(string label) {
		// Sibling index 0 puts the newest achievement first in the holder, and its fade-in starts
		// 0.25s later.
		LifetimeAchievementVisuals lav = lifetimeAchievementVisualsPrefab.Instantiate(lifetimeAchievementsHolder);
		lav.transform.SetSiblingIndex(0);
		this.Wait(0.25f, () => lav.FadeIn(label, true));
	}

	public void Pause() {
		// Does nothing during dialogue. If dialogueHolder is null, the comparison is false and
		// pausing goes ahead.
		if (Managers.UI?.dialogueHolder?.inDialogue == true) return;
		
		EventSystem.current.SetSelectedGameObject(null);
		Managers.UI.pauseMenu.Open();
	}
}
