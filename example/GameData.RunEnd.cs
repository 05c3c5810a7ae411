// The run's end (RunEnd): the merchant room's stock and its MerchantData, the evil portal's room,
// the World2 levels, the challenge-portal hub upgrade and the Calamity (ascension) data.
using System.Collections.Generic;
using UnityEngine;
using static Kit;
using W = ProcDifRoom.World;
using T = ProcDifRoom.Type;

public static partial class GameData
{
    public const string MerchantLevel = "W1_Merchant_01", ChallengeLevel = "W1_Challenge_01", W2FightLevel = "W2_Fight_01", W2BossLevel = "W2_Boss_01";
    public const int EvilPortalPosition = 5; // the last World1 Fight before the merchant

    public static MerchantData inrunMerchant;
    public static Power challengePortalUpgrade;
    public static UnitData warden;
    public static QuestData nothingToClear;

    static partial void FillRunEnd()
    {
        var ld = levelData;
        ld.procDifLevels.AddRange(new[]
        {
            Level(MerchantLevel, W.World1, T.Merchant), Level(ChallengeLevel, W.World1, T.OptionalFight),
            Level(W2FightLevel, W.World2, T.Fight), Level(W2BossLevel, W.World2, T.Boss),
        });

        // The evil portal: in every run that has the hub's challenge-portal upgrade, once a run has been played.
        var evil = ld.procDifRooms[EvilPortalPosition - 1];
        evil.evilPortal = true;
        evil.evilPortalSpawnRate = 100;
        evil.evilPortalCondition = new LifetimeQuest { progressCondition = Achievements.Type.PLAYED_RUNS, targetProgress = 1 };
        ld.allUpgrades.Add(challengePortalUpgrade = Upgrade("Upgrade_ChallengePortal", 20, PowerEffectChangeStat.AdvancedStat.ChallengePortalUnlocked, 1));

        // The in-run merchant: two powers and the mango; powers from the run's pool.
        ld.inRunMerchantItems = new List<InRunItem.Type> { InRunItem.Type.MinorPower, InRunItem.Type.MinorPower, InRunItem.Type.Mango };
        ld.baseMerchantSlots = 3;
        if (ld.powerRarityMixedBag == 0) ld.powerRarityMixedBag = 10;
        ld.rewardPoolDropRates ??= new Dictionary<PowerReward.PowerPool, int> { [PowerReward.PowerPool.NewPower] = 1 };
        ld.allMinorPowers.Add(Upgrade("MangoLover", 100, PowerEffectChangeStat.AdvancedStat.MangoMoreHealChance, 100, Power.Type.MinorPower, CurrencyType.Gold));
        ld.allMinorPowers.Add(Upgrade("Haggler", 100, PowerEffectChangeStat.AdvancedStat.SmugglerDiscountFlat, 10, Power.Type.MinorPower, CurrencyType.Gold));
        ld.mangoPrefab.shopPrice = new Price { amount = 50, currency = CurrencyType.Gold };
        ld.mangoPrefab.gameObject.AddComponent<PowerEffectHeal>();
        ld.mangoPrefab.Bake();
        ld.lockedPrefab = PowerOf("LockedSlot", Power.Type.None);
        var bd = boardData;
        if (bd.mangoPrefab == null)
        {
            bd.mangoPrefab = AssetPrefab("MangoPickup").AddComponent<EventTrigger>();
            bd.mangoPrefab.gameObject.AddComponent<HealthPackReward>().healAmount = 2;
        }
        unitData.healFXPrefab ??= AssetPrefab("HealFX");

        inrunMerchant = Shop("Smuggler", Vector2Int.down);
        inrunMerchant.categories = new List<MerchantData.Category> { Category(UniversalMerchantItem.State.ForSale, false) };

        nothingToClear = Asset<QuestData>();
        nothingToClear.progressCondition = Quest.ProgressCondition.TideActivated; // done as the board starts

        // World2's enemy.
        warden = UnitDataOf(UnitData.Team.Enemy, hp: 6, damage: 1, precision: 60, move: 2);
        warden.behavior = Behavior(AIPatternMaker.Pattern.Carabiner, range: 6f);

        // The Calamity choice after a won run: each level adds a quarter to the enemies' health.
        ld.enableAscension = true;
        unitData.enemyHealthBonusPerAscension = 25;
        unitData.fragmentDropBonusPerAscension = 20;
        bd.hubVictoryLighting = Asset<WorldData>(); // the hub after a won run
        bd.hubVictoryLighting.directional = Color.yellow;
        bd.hubVictoryLighting.intensity = 1.2f;
        bd.hubVictoryLighting.waterPrefab = world.waterPrefab;
        bd.calamityTitle = Loc("UI", "Calamity");
        bd.calamityNumber = Loc("UI", "Calamity [X]");
        bd.calamityDescriptionNormal = Loc("UI", "The world as it is.");
        bd.calamityDescription = Loc("UI", "Enemies have [X]% more health; fragments drop [Y]% more.");
    }
}
