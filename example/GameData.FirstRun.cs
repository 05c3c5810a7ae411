// The first run's data: the tutorial versions of the run's rooms 1-3 and the normal PowerReward level,
// the reward pickups (coins, health packs, moon shards, the power pickup) with their trigger wired as
// the prefab wires it, enemy loot, the minor powers offered on the cards, the tutorial box.
using System;
using System.Collections.Generic;
using Coffee.UIExtensions;
using UnityEngine;
using UnityEngine.Events;
using static Kit;

public static partial class GameData
{
    public static TutorialBoxData tutoMoveAndShoot;
    public static QuestData noFight; // rooms without enemies: complete as the board starts, rewards spawn
    public static UnitData crusher;  // the death room's enemy
    public static UnitData shellback; // the first room's tough melee enemy, who gets its blows in
    public static PowerRarity minorPowerRarity; // every power offered at random is drawn by its rarity (Utils.PickOne)

    static partial void FillFirstRun()
    {
        gameConfig.enableTutorial = true;
        var ld = levelData;
        var rooms = ld.procDifRooms;
        void Tutorial(int position, string level) { rooms[position - 1].hasATutorialVersion = true; rooms[position - 1].tutorialLevel = level; }
        Tutorial(1, "Tuto_Fight_1");
        Tutorial(2, "Tuto_Power");
        Tutorial(3, "Tuto_Fight_Death");
        rooms[1].rewardBag.Add(RewardSpawner.Reward.MinorPower);
        ld.procDifLevels.Add(Level("W1_PowerReward_01", ProcDifRoom.World.World1, ProcDifRoom.Type.PowerReward));
        // What a room gives when it has no bag of its own (three drawn per room).
        (ld.questRewardBag ??= new List<RewardSpawner.Reward>()).AddRange(new[] { RewardSpawner.Reward.Coins, RewardSpawner.Reward.HealthPack, RewardSpawner.Reward.MoonShards });
        killEnemies.giveReward = true;
        noFight = Asset<QuestData>();
        noFight.progressCondition = Quest.ProgressCondition.TideActivated; // BoardManager.InitQuest completes it at once
        noFight.giveReward = true;

        // Enemies drop loot: about one coin pile and one health pack per room.
        unitData.enemiesCanDropLoot = true;
        (unitData.baseDropRates ??= new List<LootData>()).AddRange(new[] { new LootData(RewardSpawner.Reward.Coins, 1f), new LootData(RewardSpawner.Reward.HealthPack, 1f) });
        unitData.dropRateMixedBagSize = 10;
        unitData.healFXPrefab ??= AssetPrefab("HealFX");
        unitData.defaultHeroAnimator ??= CombatRoom.Controller(); // what a weapon without its own override plays
        unitData.powerupMinorFXPrefab ??= AssetPrefab("PowerupMinorFX");
        unitData.minStats = Stats(0, 1, 0, 0, 0, 0);
        unitData.maxStats = Stats(10, 99, 100, 10, 50, 100);
        shellback = UnitDataOf(UnitData.Team.Enemy, hp: 8, damage: 1, precision: 100, move: 3);
        shellback.behavior = Behavior(AIPatternMaker.Pattern.Melee, range: 1.5f);
        crusher = UnitDataOf(UnitData.Team.Enemy, hp: 30, damage: 3, precision: 100, move: 3);
        crusher.behavior = Behavior(AIPatternMaker.Pattern.Melee, range: 1.5f);

        // Pickups: a step on the tile fires the trigger, wired to the pickup's Interact.
        var bd = boardData;
        bd.freeMoveMaxMovement = 20; // once the room is clear, the hero walks freely to rewards and portals
        EventTrigger Coins(int n) => Pickup<CoinReward>($"Coins{n}", c => c.amountOfCoins = n, c => c.Interact);
        EventTrigger Mango(int n) => Pickup<HealthPackReward>($"Mango{n}", c => c.healAmount = n, c => c.Interact);
        EventTrigger Shards(int n) => Pickup<MoonShardReward>($"MoonShards{n}", c => { c.amountOfMoonShards = n; c.fxAcquired = AssetPrefab("MoonShardFX"); }, c => c.Interact);
        (bd.coinsPrefab, bd.coinsMediumPrefab, bd.coinsBigPrefab, bd.coinsEndOfLevelPrefab) = (Coins(5), Coins(10), Coins(20), Coins(15));
        (bd.mangoPrefab, bd.mangoMediumPrefab, bd.mangoBigPrefab) = (Mango(1), Mango(2), Mango(3));
        (bd.moonShardPrefab, bd.moonShardMediumPrefab, bd.moonShardBigPrefab) = (Shards(3), Shards(6), Shards(10));
        bd.minorPowerPrefab = Pickup<PowerReward>("MinorPowerPickup", p => p.type = PowerReward.Type.MinorPower, p => p.Interact);

        // The power cards: their frames, titles and qualities.
        PowerChoiceData.Rarity Frame() => new PowerChoiceData.Rarity { fxBehindFrameMaterial = new Material((Shader)null) };
        bd.powerChoiceData = new PowerChoiceData { name = Loc("Power"), upgradeName = Loc("Power upgrade"), powerSelectMenuTitle = Loc("Choose a power"), common = Frame(), rare = Frame(), epic = Frame() };
        BoardManagerData.QualityData Quality(string name, Color color) =>
            new BoardManagerData.QualityData { name = Loc(name), color = color, fxOnSelect = AssetPrefab("SelectFX " + name).AddComponent<UIParticle>() };
        (bd.commonData, bd.rareData, bd.epicData) = (Quality("Common", Color.white), Quality("Rare", Color.blue), Quality("Epic", Color.red));

        // Minor powers, each raising one of the hero's stats for the run.
        ld.rewardPoolDropRates ??= new Dictionary<PowerReward.PowerPool, int> { [PowerReward.PowerPool.NewPower] = 1 };
        ld.powerRarityMixedBag = 10;
        ld.allMinorPowers ??= new List<Power>();
        ld.allParchments ??= new List<Power>();
        ld.allWeapons ??= new List<Power>();
        ld.allSkins ??= new List<Power>();
        ld.allUpgrades ??= new List<Power>();
        ld.allWeaponUpgrades ??= new List<Power>();
        var rarity = minorPowerRarity = Asset<PowerRarity>();
        rarity.type = Power.Type.MinorPower;
        rarity.levelUpPrices = new List<int> { 50, 100, 150 };
        ld.allMinorPowers.AddRange(new[]
        {
            MinorPower("Keen Eye", UnitStats.Name.Precision, 5, "+{0}% precision", rarity),
            MinorPower("Heavy Shot", UnitStats.Name.Damage, 1, "+{0} damage", rarity),
            MinorPower("Thick Shell", UnitStats.Name.MaxHealth, 2, "+{0} max health", rarity),
            MinorPower("Long Stride", UnitStats.Name.MoveSpeed, 1, "+{0} move", rarity),
            MinorPower("Lucky Star", UnitStats.Name.Crit, 10, "+{0}% critical chance", rarity),
            MinorPower("Slippery Shell", UnitStats.Name.Evasion, 10, "+{0}% evasion", rarity),
        });

        tutoMoveAndShoot = Asset<TutorialBoxData>();
        tutoMoveAndShoot.description = Loc("tuto_move_and_shoot");
    }

    static UnitStats Stats(int move, int hp, int precision, int damage, int evasion, int crit)
    {
        var s = new UnitStats();
        (s.moveSpeed, s.maxHealth, s.precision, s.damage) = (new Stat(move, ""), new Stat(hp, ""), new Stat(precision, ""), new Stat(damage, ""));
        (s.evasion, s.crit) = (new Stat(evasion, ""), new Stat(crit, ""));
        return s;
    }

    // A pickup prefab: a step trigger on its tile, wired to the pickup's handler; gone once taken.
    static EventTrigger Pickup<T>(string name, Action<T> setup, Func<T, UnityAction> interact) where T : Component
    {
        var go = AssetPrefab(name);
        var trigger = go.AddComponent<EventTrigger>();
        trigger.triggerType = EventTrigger.TriggerType.Step;
        trigger.destroyWhenDone = trigger.unique = true;
        var pickup = go.AddComponent<T>();
        setup(pickup);
        trigger.OnTrigger.AddListener(interact(pickup));
        return trigger;
    }

    static Power MinorPower(string name, UnitStats.Name stat, int amount, string description, PowerRarity rarity)
    {
        var go = AssetPrefab(name);
        var p = go.AddComponent<Power>();
        p.type = Power.Type.MinorPower;
        p.rarity = rarity;
        p.shopPrice = new Price { amount = 100, currency = CurrencyType.Gold };
        p.powerNameLoc = Loc(name);
        p.descriptionLoc = Loc(description.Replace("{0}", amount.ToString()));
        p.canUpgrade = true;
        p.xPerLevel = amount;
        (p.giveTag, p.requestTag, p.HUDPrefix, p.HUDSuffix) = ("", "", "", "");
        p.ignoreWithTag = new List<string>();
        p.unlockCondition = new LifetimeQuest();
        var e = go.AddComponent<PowerEffectChangeStat>();
        e.isBasicStat = true;
        e.basicStat = stat;
        e.target = UnitData.Team.Ally;
        e.value = new PowerEffect.Variable { type = PowerEffect.Variable.Type.CONSTANT, value = amount };
        p.Bake();
        return p;
    }
}
