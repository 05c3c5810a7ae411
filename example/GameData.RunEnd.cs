// The run's end (RunEnd): the merchant room's stock and its MerchantData, the evil portal's room,
// the World2 levels, the challenge-portal hub upgrade and the Calamity (ascension) data.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using static Kit;
using W = ProcDifRoom.World;
using T = ProcDifRoom.Type;

public static partial class GameData
{
    public const string MerchantLevel = "W1_Merchant_01", ChallengeLevel = "W1_Challenge_01", W2FightLevel = "W2_Fight_01", W2BossLevel = "W2_Boss_01";
    public const int EvilPortalPosition = 5; // the last World1 Fight before the merchant

    public static MerchantData inrunMerchant, merchantDefaults;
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
        challengePortalUpgrade = PowerOf("ChallengePortal", Power.Type.Upgrade, 1, CurrencyType.Crystal, PowerEffectChangeStat.AdvancedStat.ChallengePortalUnlocked, 1);
        ld.allUpgrades.Add(challengePortalUpgrade);

        ld.hellReward = new List<RewardSpawner.Reward> { RewardSpawner.Reward.Coins, RewardSpawner.Reward.MoonShards }; // the challenge room's rewards

        // The in-run merchant: two powers and the mango; powers from the run's pool.
        ld.inRunMerchantItems = new List<InRunItem.Type> { InRunItem.Type.MinorPower, InRunItem.Type.MinorPower, InRunItem.Type.Mango };
        ld.baseMerchantSlots = 3;
        ld.allMinorPowers.AddRange(new[]
        {
            PowerOf("MangoLover", Power.Type.MinorPower, 100, CurrencyType.Gold, PowerEffectChangeStat.AdvancedStat.MangoMoreHealChance, 100),
            PowerOf("Haggler", Power.Type.MinorPower, 100, CurrencyType.Gold, PowerEffectChangeStat.AdvancedStat.SmugglerDiscountFlat, 10),
        });
        ld.mangoPrefab.shopPrice = new Price { amount = 30, currency = CurrencyType.Gold };
        ld.mangoPrefab.gameObject.AddComponent<PowerEffectHeal>();
        ld.mangoPrefab.Bake();
        ld.lockedPrefab = AssetPrefab("LockedSlot").AddComponent<Power>();
        powerData.criticsFXHit ??= AssetPrefab("CritHitFX"); // a crit power bought here lands its crits

        var item = MerchantItemPrefab();
        merchantDefaults = Asset<MerchantData>();
        merchantDefaults.categories = new List<MerchantData.Category>
        {
            Category(UniversalMerchantItem.State.Locked, item), Category(UniversalMerchantItem.State.ForSale, item), Category(UniversalMerchantItem.State.Owned, item),
        };
        inrunMerchant = Asset<MerchantData>();
        inrunMerchant.title = Loc("Smuggler");
        inrunMerchant.heroMovementOnClose = Vector2Int.down;
        inrunMerchant.categories = new List<MerchantData.Category> { Category(UniversalMerchantItem.State.ForSale, item) };

        nothingToClear = Asset<QuestData>();
        nothingToClear.progressCondition = Quest.ProgressCondition.TideActivated; // done as the board starts

        // World2's enemy.
        warden = UnitDataOf(UnitData.Team.Enemy, hp: 6, damage: 1, precision: 60, move: 2);
        warden.behavior = Behavior(AIPatternMaker.Pattern.Carabiner, range: 6f);

        // The Calamity choice after a won run: each level adds a quarter to the enemies' health.
        ld.enableAscension = true;
        unitData.enemyHealthBonusPerAscension = 25;
        unitData.fragmentDropBonusPerAscension = 20;
        var bd = boardData;
        bd.hubVictoryLighting = Asset<WorldData>(); // the hub after a won run
        bd.hubVictoryLighting.directional = Color.yellow;
        bd.hubVictoryLighting.intensity = 1.2f;
        bd.hubVictoryLighting.waterPrefab = world.waterPrefab;
        bd.calamityTitle = Loc("Calamity");
        bd.calamityNumber = Loc("Calamity [X]");
        bd.calamityDescriptionNormal = Loc("The world as it is.");
        bd.calamityDescription = Loc("Enemies have [X]% more health; fragments drop [Y]% more.");
    }

    public static LocalizedString Loc(string key) => new LocalizedString { TableEntryReference = key };

    // A power prefab kept as an asset; its effects are added, then baked as the editor leaves it.
    public static Power PowerOf(string name, Power.Type type)
    {
        var p = AssetPrefab(name).AddComponent<Power>();
        p.type = type;
        p.powerNameLoc = p.descriptionLoc = Loc(name);
        p.rarity = minorPowerRarity;
        p.unlockCondition = new LifetimeQuest();
        return p;
    }

    // A power prefab with its one stat effect and its price.
    static Power PowerOf(string name, Power.Type type, int price, CurrencyType currency, PowerEffectChangeStat.AdvancedStat stat, int amount)
    {
        var p = PowerOf(name, type);
        p.shopPrice = new Price { amount = price, currency = currency };
        var e = p.gameObject.AddComponent<PowerEffectChangeStat>();
        e.advancedStat = stat;
        e.value = new PowerEffect.Variable { type = PowerEffect.Variable.Type.CONSTANT, value = amount };
        p.Bake();
        return p;
    }

    static MerchantData.Category Category(UniversalMerchantItem.State type, UniversalMerchantItem prefab)
        => new MerchantData.Category { type = type, categoryTitle = Loc(type.ToString()), itemPrefab = prefab, itemsPerLine = 3 };

    // One shop slot: a holder per state, each with its button wired to the item's handler.
    static UniversalMerchantItem MerchantItemPrefab()
    {
        var item = AssetPrefab("MerchantItem").AddComponent<UniversalMerchantItem>();
        var t = item.transform;
        GameObject Holder(string name, UnityEngine.Events.UnityAction click)
        {
            var go = Child(name, t).gameObject;
            Button(name + "Button", go.transform, click);
            return go;
        }
        item.lockedHolder = Holder("Locked", item.UITryBuyLocked);
        item.forSaleHolder = Holder("ForSale", item.UIBuy);
        item.ownedHolder = Holder("Owned", item.UIEquip);
        item.equippedHolder = Holder("Equipped", item.UIEquip);
        item.forSaleBg = item.forSaleHolder.AddComponent<Image>();
        item.ownedBg = item.ownedHolder.AddComponent<Image>();
        item.priceText = Text("Price", t);
        item.icon = Child("Icon", t).gameObject.AddComponent<Image>();
        item.canvasGroup = item.gameObject.AddComponent<CanvasGroup>();
        item.buyFx = Child("BuyFX", t).gameObject.AddComponent<Coffee.UIExtensions.UIParticle>();
        item.upgradeFx = Child("UpgradeFX", t).gameObject;
        return item;
    }
}
