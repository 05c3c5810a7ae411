// The hub's data assets: the permanent upgrades (moon shards), weapon upgrades (boss souls), skins and
// starting weapons as Power prefabs with their PowerEffects and Prices, the shops' MerchantData, the
// NPCs' dialogues, the hub's quest, and the weapon pickup that the hub's RewardSpawner places.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using static Kit;

public static partial class GameData
{
    public static MerchantData upgradeShop, weaponShop, skinShop, defaultShop;
    public static QuestData hubQuest;
    public static Power defaultWeapon;
    public static NPCDialogueData runemasterTalk, blacksmithTalk, tailorTalk, wardenTalk;

    static partial void FillHub()
    {
        var ld = levelData;
        ld.enableWeapons = true;
        // Permanent upgrades: one unlocks the weapon altar, the others cost more than a first run brings.
        ld.allUpgrades.Add(Upgrade("Upgrade_WeaponAltar", 5, PowerEffectChangeStat.AdvancedStat.UnlockWeapons, 1));
        ld.allUpgrades.Add(Upgrade("Upgrade_StartingCoins", 30, PowerEffectChangeStat.AdvancedStat.CoinsAtRunStart, 20));
        ld.allUpgrades.Add(Upgrade("Upgrade_MerchantSlot", 80, PowerEffectChangeStat.AdvancedStat.ExtraMerchantSlots, 1));
        var rerolls = Upgrade("Upgrade_Rerolls", 40, PowerEffectChangeStat.AdvancedStat.PowerReroll, 1);
        rerolls.upgradesToUnlock = 1; // shown locked until one upgrade is bought
        ld.allUpgrades.Add(rerolls);

        // Starting weapons, offered three at a time by the hub's weapon altar.
        foreach (var (name, type, ammo) in new[] { ("Revolver", Power.WeaponType.Revolver, 0), ("Crossbow", Power.WeaponType.Crossbow, 1),
                     ("Rifle", Power.WeaponType.Rifle, 3), ("Sword", Power.WeaponType.Sword, 0) })
            ld.allWeapons.Add(Weapon(name, type, ammo));
        defaultWeapon = ld.allWeapons[0]; // what a room equips when the run has no weapon yet

        // Weapon upgrades, paid with boss souls; the first level is the blacksmith's welcome gift.
        ld.allWeaponUpgrades.Add(Upgrade("WeaponUpgrade_Revolver", 0, PowerEffectChangeStat.AdvancedStat.RevolverUpgrade, 1, Power.Type.WeaponUpgrade, CurrencyType.SoulOfChampion));
        ld.allWeaponUpgrades.Add(Upgrade("WeaponUpgrade_Rifle", 2, PowerEffectChangeStat.AdvancedStat.RifleUpgrade, 1, Power.Type.WeaponUpgrade, CurrencyType.SoulOfChampion));

        ld.allSkins.Add(PowerOf("Skin_Sailor", Power.Type.Skin));
        ld.allSkins.Add(PowerOf("Skin_Moon", Power.Type.Skin));
        ld.allSkins.ForEach(s => s.skinMaterial = new Material((Shader)null));

        // The shops: their items come in three categories, as the default data lists them.
        defaultShop = Shop("Default", Vector2Int.zero);
        defaultShop.categories = new List<MerchantData.Category>
        {
            Category(UniversalMerchantItem.State.ForSale, false),
            Category(UniversalMerchantItem.State.Owned, true),
            Category(UniversalMerchantItem.State.Locked, false),
        };
        upgradeShop = Shop("Upgrades", Vector2Int.right);
        upgradeShop.onBuyIncreaseAchievement = Achievements.Type.NONE;
        weaponShop = Shop("WeaponUpgrades", Vector2Int.right);
        skinShop = Shop("Skins", Vector2Int.left);

        runemasterTalk = Talk("Runemaster", 3);
        blacksmithTalk = Talk("Blacksmith", 2);
        tailorTalk = Talk("Tailor", 2);
        wardenTalk = Talk("Warden", 2);

        // The hub's quest is done as it starts: it hands out the weapon altar's reward, then opens the portal.
        hubQuest = Asset<QuestData>();
        hubQuest.progressCondition = Quest.ProgressCondition.TideActivated;
        hubQuest.giveReward = true;

        var bd = boardData;
        if (bd.freeMoveMaxMovement == 0) bd.freeMoveMaxMovement = 12;
        var pickup = AssetPrefab("WeaponPickup");
        var trigger = bd.weaponPrefab = pickup.AddComponent<EventTrigger>();
        trigger.destroyWhenDone = true;
        var reward = pickup.AddComponent<PowerReward>();
        reward.type = PowerReward.Type.Weapon;
        trigger.OnTrigger.AddListener(reward.Interact);
        bd.weaponChoiceData.powerSelectMenuTitle = Loc("UI", "PickYourWeapon");
        bd.weaponChoiceData.name = Loc("UI", "Weapon");
        foreach (var q in new[] { bd.commonData, bd.rareData, bd.epicData, bd.favoriteWeaponData })
            q.fxOnSelect ??= AssetPrefab("CardSelectFX").AddComponent<Coffee.UIExtensions.UIParticle>();
        foreach (var c in new[] { bd.powerChoiceData, bd.scrollChoiceData, bd.weaponChoiceData })
            foreach (var r in new[] { c.common, c.rare, c.epic })
                r.fxBehindFrameMaterial ??= new Material((Shader)null);

        unitData.weaponFXPrefab ??= AssetPrefab("WeaponPickupFX");
        cameraData.transitionToMerchant ??= new CameraManager.Transition(AnimationCurve.Linear(0, 0, 1, 1), AnimationCurve.Linear(0, 0, 1, 1), AnimationCurve.Linear(0, 0, 1, 1), 0.5f);
        cameraData.transitionFromMerchant ??= cameraData.transitionToMerchant;
        powerData.RewardBuffGenericFX ??= AssetPrefab("RewardBuffFX");
    }

    public static LocalizedString Loc(string table, string key) => new LocalizedString { TableReference = table, TableEntryReference = key };

    // A Power prefab, kept as an asset, with its effects baked.
    public static Power PowerOf(string name, Power.Type type)
    {
        var p = AssetPrefab(name).AddComponent<Power>();
        p.type = type;
        p.weaponType = Power.WeaponType.None;
        p.powerNameLoc = Loc("Powers", name);
        p.descriptionLoc = Loc("Powers", name + "_Desc");
        return p;
    }

    static Power Upgrade(string name, int price, PowerEffectChangeStat.AdvancedStat stat, int amount,
        Power.Type type = Power.Type.Upgrade, CurrencyType currency = CurrencyType.Crystal)
    {
        var p = PowerOf(name, type);
        var e = p.gameObject.AddComponent<PowerEffectChangeStat>();
        e.advancedStat = stat;
        e.value = new PowerEffect.Variable { type = PowerEffect.Variable.Type.CONSTANT, value = amount };
        p.shopPrice = new Price { amount = price, currency = currency };
        p.Bake();
        return p;
    }

    static Power Weapon(string name, Power.WeaponType type, int ammo)
    {
        var p = PowerOf(name, Power.Type.Weapon);
        p.weaponType = type;
        p.weaponUsesAmmo = ammo > 0;
        p.weaponAmmoCount = ammo;
        var visuals = AssetPrefab(name + "Visuals").AddComponent<WeaponVisuals>();
        visuals.localizedName = Loc("Weapons", name);
        visuals.pickupFXPrefab = AssetPrefab(name + "PickupFX");
        p.weaponPrefab = p.weaponPrefablvl2 = p.weaponPrefablvl3 = p.weaponPrefablvl4 = visuals;
        p.Bake();
        return p;
    }

    static MerchantData Shop(string name, Vector2Int stepOnClose)
    {
        var m = Asset<MerchantData>();
        m.name = name;
        m.title = Loc("Shops", name);
        m.heroMovementOnClose = stepOnClose;
        return m;
    }

    static MerchantData.Category Category(UniversalMerchantItem.State state, bool allowEquip) => new MerchantData.Category
    {
        type = state,
        categoryTitle = Loc("Shops", state.ToString()),
        itemPrefab = CombatRoom.MerchantItemPrefab(),
        allowEquip = allowEquip,
    };

    // An NPC's first-encounter dialogue: its lines are localization keys.
    static NPCDialogueData Talk(string npc, int lines)
    {
        var first = Asset<DialogueData>();
        first.name = npc + "_FirstEncounter";
        first.dialogueLines = new List<DialogueLine>();
        for (int i = 1; i <= lines; i++)
            first.dialogueLines.Add(new DialogueLine { text = Loc("Dialogues", $"{npc}_First_{i}") });
        var talk = Asset<NPCDialogueData>();
        talk.firstEncounterDialogue = first;
        return talk;
    }
}
