/*
 * ScriptableObject asset that holds the level manager's configuration: reward bags, power, weapon
 * and skin lists, room and level definitions with demo counterparts, merchant settings and
 * reward-pool weights. GetRandomPool draws a reward pool by weight. Two of those weights grow with
 * how many powers the player has already levelled. ToggleDoublePortals does not edit this asset:
 * it writes the static flag shared by every ProcDifRoom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using static Renrovio.CoolUtils.RandomUtils;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Managers/Level Manager Data", fileName = "Level Manager Data")]
public class LevelManagerData : SerializedScriptableObject
{
    [Serializable]
    public class VariantLevel
    {
        public string level;
        /// <summary>
        /// FormerlySerializedAs lets assets saved with the old field name "difficulty" still load
        /// into difficultyMedium.
        /// </summary>
        [FormerlySerializedAs("difficulty")]
        public int difficultyMedium;
        public int difficultyHard;
        public List<RewardSpawner.Reward> rewardBag;
        public ProcDifRoom.Type roomType;
        public ProcDifRoom.World world;

        public static Color GetDifficultyColor(int i) => Variant.DifficultyColor(i);
    }

    /// <summary>
    /// Each feature has a demo twin. PortalManager reads the Demo field instead when the build only
    /// uses demo content.
    /// </summary>
    public bool enableAscension;
    public bool enableAscensionDemo;
    public bool doublePortals;
    public bool doublePortalsDemo;

    /// <summary>
    /// Sets the static ProcDifRoom.doublePortals for all rooms. The doublePortals and
    /// doublePortalsDemo fields here are left unchanged.
    /// </summary>
    public void ToggleDoublePortals(bool val)
    {
        ProcDifRoom.doublePortals = val;
    }

    public List<RewardSpawner.Reward> questRewardBag;
    public List<RewardSpawner.Reward> hellReward;

    public int baseRarePowers;
    public int baseEpicPowers;
    public int powerRarityMixedBag;
    public Dictionary<PowerReward.PowerPool, int> rewardPoolDropRates;
    public int upgradedPowerDropRateCap;
    public int prerequisitePowerDropRateCap; // Dependant, "Can I get this power yet with previous unlocks"

    /// <summary>
    /// Weighted pick over rewardPoolDropRates. UpdatedPower counts minor powers with a level above
    /// 0. PrerequisitePower counts minor powers, parchments and weapons with a level above 0 and a
    /// non-empty giveTag, and Union drops duplicates across the three lists. Either count goes
    /// through Prel with 0 and its cap, is clamped to 0..1, multiplied by the pool's base weight
    /// and rounded. That weight therefore ranges from 0 up to the base weight. Every other pool
    /// keeps its base weight.
    /// </summary>
    public PowerReward.PowerPool GetRandomPool() =>
        rewardPoolDropRates.WeightedRandom(kvp => kvp.Key switch
        {
            PowerReward.PowerPool.UpdatedPower => allMinorPowers
                .NotUnityNull()
                .Count(e => e.GetCurrentLevel() > 0)
                .Prel(0, upgradedPowerDropRateCap)
                .Clamp01()
                .Times(kvp.Value)
                .Round(),

            PowerReward.PowerPool.PrerequisitePower => allMinorPowers
                .Union(allParchments)
                .Union(allWeapons)
                .NotUnityNull()
                .Count(e => e.GetCurrentLevel() > 0 && e.giveTag != "")
                .Prel(0, prerequisitePowerDropRateCap)
                .Clamp01()
                .Times(kvp.Value)
                .Round(),

            _ => kvp.Value,
        }).Key;

    public List<InRunItem.Type> inRunMerchantItems;
    public int baseMerchantSlots;

    public Power mangoPrefab;
    public Power lockedPrefab;

    public List<CheatBuildData> cheatBuildData;

    public List<Power> allMinorPowers;
    public List<Power> allParchments;
    public List<Power> allUpgrades;

    public bool enableWeapons;
    public List<Power> allWeapons;
    public List<Power> allWipWeapons;

    public Power defaultSkin;
    public List<Power> allSkins;
    public List<Power> allWeaponUpgrades;

    public List<ProcDifRoom> procDifRooms;
    public List<ProcDifLevel> procDifLevels;

    public List<ProcDifRoom> procDifRoomsDemo;
    public List<ProcDifLevel> procDifLevelsDemo;
}
