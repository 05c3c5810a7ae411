/*
 * A Unity component that describes one power, upgrade, weapon or skin, and applies it. It holds
 * the designer data, reads and writes its level and applies its effects. The private level
 * property reads from the persistent save for Upgrade and WeaponUpgrade types and from the current
 * run's record for everything else. GetCurrentLevel offsets that level by minimumRarity and caps
 * it by maxLevel, and x, CanBeUpgraded and the preview methods all build on it.
 * ActivateWithQuality is the central path: on a first pick it runs the effects and sets the level
 * to 1; on a later pick of an upgradable power it steps the level up instead. Bake fills the
 * effects list that activation, upgrading and CanActivate all iterate.
 */
using System;
using UnityEngine;
using Renrovio.CoolerTween;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

public class Power : MonoBehaviour
{
	/// <summary>
	/// Each quality's numeric value is the number of extra upgrade steps that activation and the
	/// previews add (Common 0, Rare 1, Epic 2).
	/// </summary>
	public enum PowerQuality
	{
		Common = 0,
		Rare = 1,
		Epic = 2
	}

	public enum HUDMultiplier
	{
		One,
		HundredCoins,
		SkippedBlessing,
		ConsecutiveAttacks
	}

	public enum HUDPowerTextDisplay
	{
		None,
		X,
		Y,
		LightningBoltDamage,
		ExplosionDamage,
		RemainingTurns,
		CollisionDamage,
		XTimes,
		XTimesMax80,
		MissingHP
	}

	/// <summary>
	/// Unity serializes enum fields by number, so these explicit values keep existing assets
	/// pointing at the same types even though they are not in declaration order.
	/// </summary>
	public enum Type
	{
		None = 0,
		MajorPower = 1,
		MinorPower = 4,
		Relic = 2,
		Scroll = 5,
		Upgrade = 3,
		Weapon = 6,
		Skin = 7,
		WeaponUpgrade = 8
	}

	public enum WeaponType
	{
		Revolver,
		Crossbow,
		Rifle,
		DoublePistol,
		Sniper,
		Spear,
		Sword,
		Hammer,
		ThrowingKnife,
		Blunderbuss,
		Bazooka,
		Caraboune,
		Winchester,
		None = -1
	}

	public LocalizedString powerNameLoc;
	public Type type;
	public WeaponType weaponType;
	public bool weaponUsesAmmo;
	public int weaponAmmoCount;
	public string powerElement;
	public LocalizedString descriptionLoc;
	public PowerRarity rarity;
	/// <summary>
	/// When false, CanActivate rejects a typed power that is already owned.
	/// </summary>
	[HideInInspector] public bool stackable;
	public Price shopPrice;
	public bool hideInDemo;
	public bool canUpgrade;
	/// <summary>
	/// GetCurrentLevel subtracts this from the raw level, so a power first granted at this quality
	/// reads as level 1 rather than higher.
	/// </summary>
	public PowerQuality minimumRarity;
	public Power weaponRequirement;
	public Power requirementToShow;
	public Power requirement;
	public int upgradesToUnlock;
	public LifetimeQuest unlockCondition;
	public string giveTag;
	public string requestTag;
	public List<string> ignoreWithTag;
	/// <summary>
	/// These feed x, which grows by xPerLevel for each level above 1.
	/// </summary>
	public float baseX;
	public float xPerLevel;
	public float baseY;
	public string damageType;
	public string damageType2;
	public Sprite smallIcon;
	public Sprite bigIcon;
	public WeaponVisuals weaponPrefab;
	public WeaponVisuals weaponPrefablvl2;
	public WeaponVisuals weaponPrefablvl3;
	public WeaponVisuals weaponPrefablvl4;
	public Material skinMaterial;
	public string HUDPrefix;
	public HUDPowerTextDisplay powerTextDisplay;
	/// <summary>
	/// A value of zero or below means uncapped, both in GetCurrentLevel and CanBeUpgraded.
	/// </summary>
	public int maxLevel = -1;
	public int HUDMaxValue = -1;
	public HUDMultiplier hudMultiplier;
	public string HUDSuffix;
	public List<PowerEffect> effects;

	/// <summary>
	/// Maps the saved weapon level to a prefab: 0 gives the base prefab, 1 and 2 give lvl2, 3 gives
	/// lvl3 and 4 gives lvl4. A missing entry or any other level, for example 5, falls back to the
	/// base prefab.
	/// </summary>
	public WeaponVisuals GetCurrentWeaponPrefab()
	{
		int level;
		if (Managers.S.save.weaponLevel.TryGetValue(weaponType, out level)){
			switch (level)
			{
				case 0:
					return weaponPrefab;
				case 1:
				case 2:
					return weaponPrefablvl2;
				case 3:
					return weaponPrefablvl3;
				case 4:
					return weaponPrefablvl4;
			}
		}
		return weaponPrefab;

	}

	/// <summary>
	/// Weapons always take their name from the base prefab, not the current level's prefab. Other
	/// types read powerNameLoc, and a null localized string passes null to Utils.Format.
	/// </summary>
	public string displayName => type == Type.Weapon ? Utils.Format(weaponPrefab.localizedName.GetLocalizedString()) : Utils.Format(powerNameLoc?.GetLocalizedString());

	public string baseWeaponName => Utils.Format(weaponPrefab.localizedName.GetLocalizedString());
	/// <summary>
	/// Weapons at saved level 2 or above get the upgraded-weapon text appended after a half-size
	/// blank gap.
	/// </summary>
	public string ComputeDescription(PowerQuality quality = PowerQuality.Common)
	{
		string description = Utils.Format(descriptionLoc.GetLocalizedString(), this, quality);
		int weaponLevel;
		if (type == Type.Weapon && Managers.S.save.weaponLevel.TryGetValue(weaponType, out weaponLevel) && weaponLevel>=2)
		{
			description += Utils.SetSizePercent("\n\n", 50) + Utils.GetFormattedWeaponUpgradedDescription();
		}

    	// For the favourite weapon with a crystal damage buff, only the first line of the
    	// description has the colour code FFFFFF replaced by F8CA24. The description is split on
    	// newlines and joined back, so later lines stay unchanged.
    	if(type == Type.Weapon && weaponType == Managers.S.save.currentFavoriteWeapon && Managers.S.save.weaponCristalBuffDamage > 0)
       {
           List<string> splittedDescription = ListUtils.ToList(description.Split("\n"));
           splittedDescription[0] = splittedDescription[0].Replace("FFFFFF", "F8CA24");
           description = StringUtils.Join(splittedDescription, "\n");
       }
    	return description;
	}

	public string ComputeUpgradableDescription(PowerQuality quality = PowerQuality.Common)
	{
		return Utils.FormatUpgrade(descriptionLoc.GetLocalizedString(), this, quality);
	}

	/// <summary>
	/// Upgrade and WeaponUpgrade levels live in the persistent save; all other types use the
	/// current run's record.
	/// </summary>
	int level => type == Type.Upgrade || type == Type.WeaponUpgrade ? save.level : runSave.level;
	public bool seenInGame => save.seenInGame;
	public bool seenInShop => save.seenInShop;

	/// <summary>
	/// The threshold defaults to x rounded. If the first effect is a conditional trigger or bonus,
	/// its threshold replaces that default, or the method returns 0 when that effect needs no
	/// threshold. Only the first effect is inspected. Example: threshold 3 with 2 turns played
	/// gives 3 + 1 − 2 = 2. The result is floored at 0.
	/// </summary>
	public int GetRemainingTurns()
	{
		int numAttacks = x.Round();

		if (effects == null || effects.IsEmpty()) return 0;
		PowerEffect effect = effects.FirstOrDefault();
		if (effect == null) return 0;
		if (effect is PowerEffectConditionalTrigger conditionalTrigger && conditionalTrigger != null)
		{
			if (conditionalTrigger.conditionalTrigger.needConditionThreshold == false) return 0;
			numAttacks = conditionalTrigger.conditionalTrigger.GetConditionThreshold();
		}
		if (effect is PowerEffectConditionalBonus conditionalBonus && conditionalBonus != null)
		{
			if (conditionalBonus.conditionalEffect.needConditionThreshold == false) return 0;
			numAttacks = conditionalBonus.conditionalEffect.GetConditionThreshold();
		}
		return Mathf.Max(0, numAttacks + 1 - Managers.HERO.turnsPlayed);
	}

	/// <summary>
	/// Levels 0 and 1 both give baseX. Example: baseX 2, xPerLevel 1.5 at level 3 gives 2 + 2 × 1.5
	/// = 5.
	/// </summary>
	public float x => baseX + Mathf.Max(0, GetCurrentLevel() - 1) * xPerLevel;

	public float y => baseY;

	/// <summary>
	/// Adds one xPerLevel step per quality value on top of the current x. When the power is not
	/// owned yet and has a minimum rarity, that rarity is subtracted to match GetCurrentLevel.
	/// Example: Epic quality with a Rare minimum adds 2 − 1 = 1 step.
	/// </summary>
	public float PreviewXWithQuality(PowerQuality quality)
	{
		if (type == Type.Weapon)
			return PreviewWeaponXWithQuality(quality);
		int level = (int) quality;
		if (minimumRarity > 0 && GetCurrentLevel() == 0)
			level = (int) quality - (int) minimumRarity;
		return x + level * xPerLevel;
	}

	/// <summary>
	/// TryGetValue leaves level at 0 when the weapon has no entry. Each of the thresholds 1, 3 and
	/// 4 adds one, so level 2 previews the same as level 1. Example: level 3 at Rare with a buff of
	/// 2 gives x + 2 + 2.
	/// </summary>
	public float PreviewWeaponXWithQuality(PowerQuality quality) {
		float newX = x;
		Managers.S.save.weaponLevel.TryGetValue(weaponType, out int level);
		if (level >= 1)
			newX++;
		if (level >= 3)
			newX++;
		if (level >= 4)
			newX++;
		if (quality == PowerQuality.Rare)
			newX += Managers.S.save.weaponCristalBuffDamage;
		return newX;
	}

	/// <summary>
	/// Ignores the current level. Common gives xPerLevel and Epic gives 3 × xPerLevel.
	/// </summary>
	public float PreviewXWithUpgradeQuality(PowerQuality quality)
	{
		return ((int) quality + 1) * xPerLevel;
	}

	/// <summary>
	/// The catalogue this power belongs to, chosen by type. It is null when Managers.L is null.
	/// MajorPower, Relic and None get a fresh empty list, so isInPowerList is false for them.
	/// </summary>
	public List<Power> powerList
	{
		get
		{
			switch (type)
			{
				case Type.Upgrade: return Managers.L?.data.allUpgrades;
				case Type.MinorPower: return Managers.L?.data.allMinorPowers;
				case Type.Scroll: return Managers.L?.data.allParchments;
				case Type.Weapon:
					return Managers.S.buildData.gameConfig.enableWipWeapons
						? Managers.L?.data.allWipWeapons
						: Managers.L?.data.allWeapons;
				case Type.Skin: return Managers.L?.data.allSkins;
				case Type.WeaponUpgrade: return Managers.L?.data.allWeaponUpgrades;
				default: return new List<Power>();
			}
		}
	}

	public DamageType damType => Managers.U.data.damageData.GetDamageType(damageType);

	public DamageType damType2 => Managers.U.data.damageData.GetDamageType(damageType2);

	/// <summary>
	/// Lazily creates a default record keyed by the GameObject name, so the getter never fails on a
	/// missing key. Two powers with the same name share one record.
	/// </summary>
	public Save.PowerData save
	{
		get
		{
			if (!Managers.S.save.powers.ContainsKey(name))
				Managers.S.save.powers.Add(name, new Save.PowerData(false, false, false, 0));
			return Managers.S.save.powers[name];
		}
	}

	public Save.PowerData runSave
	{
		get
		{
			if (!Managers.S.currentRun.powers.ContainsKey(name))
				Managers.S.currentRun.powers.Add(name, new Save.PowerData(false, false, false, 0));
			return Managers.S.currentRun.powers[name];
		}
	}

	public string nameEditorPreview => Utils.EditorPreview(powerNameLoc);

	public string descEditorPreview => Utils.EditorPreview(descriptionLoc);
	
	public bool DescriptionContains(string s) => Utils.EditorPreview(descriptionLoc).Contains(s);

	/// <summary>
	/// True when there is no description at all, or when its editor preview text is non-empty.
	/// </summary>
	public bool isLocalized => descriptionLoc == null || Utils.EditorPreview(descriptionLoc) != "";

	public bool isInPowerList => powerList != null && powerList.Contains(this);
	
	public string namePrev => Utils.EditorPreview(powerNameLoc);

	public string descPrev => Utils.EditorPreview(descriptionLoc);

	/// <summary>
	/// Collects the PowerEffect components on this GameObject and points each one back at this
	/// power.
	/// </summary>
	public void Bake()
	{
		effects = GetComponents<PowerEffect>().ToList();
		effects.ForEach(e => e.power = this);
	}

	/// <summary>
	/// Any null effect, or any effect that refuses, blocks activation. An owned, non-stackable
	/// typed power is also blocked. After that it checks demo hiding, the required run tag (an
	/// empty string means none), that no ignore tag is unlocked, and the unlock condition for
	/// weapons.
	/// </summary>
	public bool CanActivate()
	{
		if (effects.Any(e => e == null || !e.CanActivate()))
			return false;

		if (type != Type.None)
			if (!stackable)
				if (GetCurrentLevel() != 0)
					return false;

		return (!hideInDemo || !Managers.S.buildData.onlyUseDemoContent()) &&
			   (requestTag == "" || Managers.S.currentRun.powerUnlockedTags.Contains(requestTag)) &&
			   (!ignoreWithTag.ContainsAny(Managers.S.currentRun.powerUnlockedTags)) &&
		       (type != Type.Weapon || unlockCondition.IsFulfilled());
	}

	/// <summary>
	/// True only when the power is owned, upgradable, and either below maxLevel or uncapped.
	/// </summary>
	public bool CanBeUpgraded()
	{
		return GetCurrentLevel() > 0 && canUpgrade && (GetCurrentLevel() < maxLevel || maxLevel <= 0);
	}

	public void Equip()
	{
		ActivateWithQuality(PowerQuality.Common);
	}

	/// <summary>
	/// Replays a persistent upgrade by activating its effects, then applying level − 1 upgrade
	/// passes. This mirrors activation, which sets level 1 and steps once per extra level. Example:
	/// a raw level of 3 gives one activation plus 2 upgrade passes.
	/// </summary>
	public void ReactivateUpgrade()
	{
		if (type == Type.Upgrade || type == Type.WeaponUpgrade)
		{
			effects.ForEach(effect =>
			{
				if (effect?.UnlockedWeaponLevelRequirement() == true)
					effect.Activate();
			});
			for (int i = 1; i < level; i++)
				effects.ForEach(effect => effect?.Upgrade());
		}
	}

	public void Activate()
	{
		ActivateWithQuality(PowerQuality.Common);
	}

	/// <summary>
	/// An owned, upgradable power takes a single Common upgrade step; otherwise the power is
	/// granted starting at its minimum rarity.
	/// </summary>
	public void ActivateWithMinQuality()
	{
		if (GetCurrentLevel() > 0 && canUpgrade)
			Activate();
		else ActivateWithQuality(minimumRarity);
	}

	public void ActivateWithQuality(PowerQuality quality)
	{
		// A None-typed power only fires its effects. It gets no level, no tag, no HUD update and
		// no used-data tracking.
		if (type == Type.None) {
			effects.ForEach(effect =>
			{
				if (effect?.UnlockedWeaponLevelRequirement() == true)
					effect.Activate();
			});
			return;
		}

		// Repeat picks of an owned, non-upgradable power do nothing, except for weapons and skins.
		if (type != Type.Weapon && type != Type.Skin && !canUpgrade && GetCurrentLevel() > 0)
		{
			return;
		}

		// Analytics record the name, with the quality appended unless it is Common.
		if (type == Type.MinorPower || type == Type.Scroll || type == Type.Weapon)
			Managers.S.currentRun.analytics.powers.Add(name + (quality == 0 ? "" : " (" + quality + ")"));
		
		
		// Captured before anything changes so that a WeaponUpgrade can re-activate the held weapon
		// further down.
		Power baseWeapon = Managers.HERO.player.currentWeapon;
		// Picking a weapon or weapon upgrade calls the run's ClearPowers, refills health to
		// maximum and refreshes the HUD stats.
		if (type == Type.Weapon || type == Type.WeaponUpgrade)
		{
			Managers.S.currentRun.ClearPowers();
			Managers.HERO.SetHealth((int) Managers.HERO.maxHealth, false);
			Managers.UI.hUD.UpdateStats();
		}
			



		// The favourite weapon's crystal damage is added both as a temporary team modifier for the
		// run and directly to the hero's Damage stat.
		if(type == Type.Weapon && weaponType == Managers.S.save.currentFavoriteWeapon && Managers.S.save.weaponCristalBuffDamage > 0)
		{
		    Managers.S.currentRun.temporaryStatModifiers.Add(new Save.TeamModifier(UnitData.Team.Ally, UnitStats.Name.Damage, Managers.S.save.weaponCristalBuffDamage));
		    Managers.HERO.GetStat(UnitStats.Name.Damage).Add(Managers.S.save.weaponCristalBuffDamage, StatModifier.SourceType.UNIT);
		}

		// The upgrade path takes one step, then one more step per quality value. Example: Rare on
		// an owned power raises the level by 2.
		if (CanBeUpgraded())
		{
			UpgradePower();
			if (type != Type.Upgrade && type != Type.Weapon && type != Type.WeaponUpgrade)
				PowerUtilsPlayer.OnUpgradePower();
			
			UpgradeWithQuality(quality);

			if (type == Type.MinorPower || type == Type.Scroll)
				AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PICK_UP_POWERS);
			Managers.UI.hUD.UpdatePowerIcons();
			// The upgrade path returns here, except for weapon upgrades, which still re-activate
			// the held weapon below; otherwise weapon, skin and used-data handling run only on
			// first activation.
			if (type != Type.WeaponUpgrade)
				return;
		}
		else
		{
			// First gain: this path grants tags, fires the effects, sets the level to 1, then adds
			// the quality steps. Example: Epic on a first pick ends at raw level 3.
			if (type != Type.Upgrade && type != Type.Weapon && type != Type.WeaponUpgrade)
				PowerUtilsPlayer.OnGainPower();
			
			// The tag always goes to the run. Upgrade types also persist it to the save. AddUnique
			// keeps both lists free of duplicates.
			if (giveTag != "")
			{
				if (type == Type.Upgrade)
					ListUtils.AddUnique(Managers.S.save.unlockedTags, giveTag);
				ListUtils.AddUnique(Managers.S.currentRun.powerUnlockedTags, giveTag);
			}
					
			
			effects.ForEach(effect =>
			{
				if (effect?.UnlockedWeaponLevelRequirement() == true)
					effect.Activate();
			});
			
			if (type != Type.Upgrade)
				PowerUtilsPlayer.OnActivatePower();
			
			if (type == Type.Upgrade || type == Type.WeaponUpgrade)
				save.level = 1;
			else runSave.level = 1;
			

			UpgradeWithQuality(quality);
			if (type == Type.MinorPower || type == Type.Scroll)
				AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PICK_UP_POWERS);
			Managers.UI.hUD.UpdatePowerIcons();
		}

		
		// Re-runs the held weapon's activation at Common after the upgrade is applied.
		if (type == Type.WeaponUpgrade)
		{
			baseWeapon?.Activate();
		}
		if (type == Type.Weapon || type == Type.WeaponUpgrade)
		{
			// Ammo settings change only when a weapon is picked, so a weapon upgrade keeps the
			// current ammo values.
			if (type == Type.Weapon)
			{
				Managers.S.currentRun.currWeaponUsesAmmo = weaponUsesAmmo;
				Managers.S.currentRun.currAmmoMax = weaponAmmoCount;
			}
			Managers.HERO.player.InitWeapon();
		}

		// The skin is persisted by GameObject name.
		if (type == Type.Skin)
		{
			Managers.S.save.currentSkin = name;
			Managers.HERO.player.InitSkin();
		}
		SetUsedData();
	}

	/// <summary>
	/// Marks the power as used in the persistent save. For a scroll or minor power, once every
	/// minor power and every parchment in the catalogue has a usedOnce record, it adds 1 to the
	/// achievement, and it adds again on each later such activation.
	/// </summary>
	private void SetUsedData()
	{
		save.usedOnce = true;
		if (type == Type.Scroll || type == Type.MinorPower)
		{
			if (Managers.L.data.allMinorPowers.All(p => Managers.S.save.powers.TryGetValue(p.name, out var data) && data.usedOnce))
			{
				if (Managers.L.data.allParchments.All(p => Managers.S.save.powers.TryGetValue(p.name, out var data) && data.usedOnce))
				{
					AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.USED_ALL_POWERS, 1);
				}
			}
		}
	}

	/// <summary>
	/// One level step in the matching save, plus one Upgrade call on each effect that is not null.
	/// </summary>
	void UpgradePower()
	{
		if (type == Type.Upgrade || type == Type.WeaponUpgrade)
			save.level++;
		else runSave.level++;
		effects.ForEach(effect => effect?.Upgrade());
	}

	/// <summary>
	/// Hands the quality's numeric value and UpgradePower to the For helper. PreviewXWithQuality
	/// assumes this adds one step per quality value.
	/// </summary>
	void UpgradeWithQuality(PowerQuality quality)
	{
		this.For((int) quality, UpgradePower);
	}

	/// <summary>
	/// The generic pickup effect spawns at the hero's feet for minor powers and at the chest
	/// otherwise. Weapons also spawn the current level prefab's own pickup effect.
	/// </summary>
	public void AfterRewardActivation()
	{
		Vector3 worldPos = type == Type.MinorPower ? Managers.HERO.feet : Managers.HERO.chest;
		Instantiate(Managers.U.data.PickupFx(type), worldPos, Quaternion.identity, Managers.B.VFXHolder);

		if (type == Type.Weapon)
		{
			Instantiate(GetCurrentWeaponPrefab().pickupFXPrefab, Managers.HERO.feet, Quaternion.identity, Managers.B.VFXHolder);
		}
	}

	/// <summary>
	/// Takes the raw level minus minimumRarity, floored at 0 and capped by a positive maxLevel.
	/// Example: raw 3 with a Rare minimum and maxLevel 2 gives min(2, 2) = 2.
	/// </summary>
	public int GetCurrentLevel()
	{
		if (maxLevel > 0)
			return Mathf.Clamp(level - (int) minimumRarity, 0, maxLevel);
		return Mathf.Max(0, level - (int) minimumRarity);
	}

	/// <summary>
	/// Ignores maxLevel: an owned power counts as maxed only when it cannot upgrade at all.
	/// </summary>
	public bool IsAtMaxLevel()
	{
		return GetCurrentLevel() >= 1 && canUpgrade==false;
	}

	/* Payment */

	public bool CanAfford()
	{
		return Currency.CanAfford(shopPrice);
	}

	public int GetCurrencyAmount()
	{
		return Currency.GetCurrencyAmount(shopPrice.currency);
	}
	
	public CurrencyType GetCurrencyType()
	{
		return shopPrice.currency;
	}


	/// <summary>
	/// The payment methods all delegate to Currency using shopPrice.
	/// </summary>
	public int GetPrice()
	{
		return Currency.GetAmount(shopPrice);
	}

	public void PayCost()
	{
		Currency.Pay(shopPrice);
	}
	
	/// <summary>
	/// Null requirements are skipped. Otherwise the power stays hidden until requirementToShow is
	/// owned and the weapon requirement's unlock condition is fulfilled.
	/// </summary>
	public bool IsRevealed()
	{
		if (requirementToShow != null)
		{
			if (requirementToShow.GetCurrentLevel() <= 0)
				return false;
		}
		
		if (weaponRequirement != null)
		{
			if (!weaponRequirement.unlockCondition.IsFulfilled())
				return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Needs the prerequisite power to be owned and enough purchased upgrades. Example:
	/// upgradesToUnlock 5 with 3 purchases means locked.
	/// </summary>
	public bool IsUnlocked()
	{
		if (requirement != null)
		{
			if (requirement.GetCurrentLevel() <= 0)
				return false;
		}
		if (upgradesToUnlock > Managers.S.save.purchasedUpgrades)
			return false;
		return true;
	}


	/// <summary>
	/// Any type not listed, such as Upgrade, Skin or None, falls back to the scroll prefab.
	/// </summary>
	public static GameObject GetPowerLostPrefab(Type type)
	{
		return type switch
		{
			Type.Weapon => Managers.B.weaponLostPrefab,
			Type.MajorPower => Managers.B.cardLostPrefab,
			Type.MinorPower => Managers.B.minorPowerLostPrefab,
			Type.Scroll => Managers.B.scrollLostPrefab,
			Type.Relic => Managers.B.relicLostPrefab,
			_ => Managers.B.scrollLostPrefab
		};
	}
}
