// The hub's data assets: the permanent upgrades (moon shards), weapon upgrades (boss souls), skins and
// starting weapons as Power prefabs with their PowerEffects and Prices, the shops' MerchantData, the
// NPCs' dialogues, the hub's quest, and the weapon pickup that the hub's RewardSpawner places.
using System.Collections.Generic;
using UnityEngine;
using static Kit;

public static partial class GameData
{
    public static MerchantData upgradeShop, weaponShop, skinShop;
    public static QuestData hubQuest;
    public static Power defaultWeapon;
    public static NPCDialogueData runemasterTalk, blacksmithTalk, tailorTalk, wardenTalk;

    static partial void FillHub()
    {
        var ld = levelData;
        ld.enableWeapons = true;
        // Permanent upgrades (moon shards): the weapon altar, the starting coins (a power and the mango at the in-run merchant)
        // and the challenge portal (GameData.RunEnd) cost what the first run brings (a small shard pile), the others more.
        const Power.Type Up = Power.Type.Upgrade;
        ld.allUpgrades.Add(PowerOf("Upgrade_WeaponAltar", Up, 1, CurrencyType.Crystal, PowerEffectChangeStat.AdvancedStat.UnlockWeapons, 1));
        ld.allUpgrades.Add(PowerOf("Upgrade_StartingCoins", Up, 1, CurrencyType.Crystal, PowerEffectChangeStat.AdvancedStat.CoinsAtRunStart, 100));
        ld.allUpgrades.Add(PowerOf("Upgrade_MerchantSlot", Up, 80, CurrencyType.Crystal, PowerEffectChangeStat.AdvancedStat.ExtraMerchantSlots, 1));
        var rerolls = PowerOf("Upgrade_Rerolls", Up, 40, CurrencyType.Crystal, PowerEffectChangeStat.AdvancedStat.PowerReroll, 1);
        rerolls.upgradesToUnlock = 1; // shown locked until one upgrade is bought
        ld.allUpgrades.Add(rerolls);

        // Starting weapons, offered three at a time by the hub's weapon altar.
        foreach (var (name, type, ammo) in new[] { ("Revolver", Power.WeaponType.Revolver, 0), ("Crossbow", Power.WeaponType.Crossbow, 1),
                     ("Rifle", Power.WeaponType.Rifle, 3), ("Sword", Power.WeaponType.Sword, 0), ("Knife", Power.WeaponType.ThrowingKnife, 0) })
            ld.allWeapons.Add(Weapon(name, type, ammo));
        defaultWeapon = ld.allWeapons[0]; // what a room equips when the run has no weapon yet
        // The Crossbow unlocks as the last world ends, which only a won run does: LevelManager.OnWorldEnd records a weapon
        // that its world-end counters unlock, and the next hub shows it. The Knife's damage stays far off: every fight
        // moves it, so the post-run recap shows its bar.
        ld.allWeapons[1].unlockCondition = new LifetimeQuest { progressCondition = Achievements.Type.FINISHED_WORLD_2, targetProgress = 1 };
        ld.allWeapons[4].unlockCondition = new LifetimeQuest { progressCondition = Achievements.Type.DEAL_DAMAGE, targetProgress = 500 };

        // Weapon upgrades (boss souls); the first level is the blacksmith's welcome gift.
        const Power.Type WUp = Power.Type.WeaponUpgrade;
        ld.allWeaponUpgrades.Add(PowerOf("WeaponUpgrade_Revolver", WUp, 0, CurrencyType.SoulOfChampion, PowerEffectChangeStat.AdvancedStat.RevolverUpgrade, 1));
        ld.allWeaponUpgrades.Add(PowerOf("WeaponUpgrade_Rifle", WUp, 2, CurrencyType.SoulOfChampion, PowerEffectChangeStat.AdvancedStat.RifleUpgrade, 1));

        // Skins: the default one and two to find.
        ld.defaultSkin.type = Power.Type.Skin;
        foreach (var name in new[] { "Skin_Sailor", "Skin_Moon" })
        {
            var skin = PowerOf(name, Power.Type.Skin);
            skin.skinMaterial = new Material((Shader)null);
            ld.allSkins.Add(skin);
        }

        upgradeShop = Shop("Upgrades", Vector2Int.right);
        weaponShop = Shop("WeaponUpgrades", Vector2Int.right);
        skinShop = Shop("Skins", Vector2Int.left);
        skinShop.categories = new List<MerchantData.Category> { Category(UniversalMerchantItem.State.Owned, MerchantItemPrefab()) };
        skinShop.categories[0].allowEquip = true; // owned skins are worn from here

        runemasterTalk = Talk("Runemaster", 3);
        blacksmithTalk = Talk("Blacksmith", 2);
        tailorTalk = Talk("Tailor", 2);
        wardenTalk = Talk("Warden", 2);

        // The hub's quest is done as it starts: it hands out the weapon altar's reward, then opens the portal.
        hubQuest = Asset<QuestData>();
        hubQuest.progressCondition = Quest.ProgressCondition.TideActivated;
        hubQuest.giveReward = true;

        var bd = boardData;
        bd.weaponPrefab = Pickup<PowerReward>("WeaponPickup", p => p.type = PowerReward.Type.Weapon, p => p.Interact);
        bd.weaponChoiceData.powerSelectMenuTitle = Loc("Pick your weapon");
        bd.weaponChoiceData.name = Loc("Weapon");
        foreach (var q in new[] { bd.commonData, bd.rareData, bd.epicData, bd.favoriteWeaponData })
            q.fxOnSelect ??= AssetPrefab("CardSelectFX").AddComponent<Coffee.UIExtensions.UIParticle>();
        foreach (var c in new[] { bd.powerChoiceData, bd.scrollChoiceData, bd.weaponChoiceData })
            foreach (var r in new[] { c.common, c.rare, c.epic })
                r.fxBehindFrameMaterial ??= new Material((Shader)null);

        unitData.weaponFXPrefab ??= AssetPrefab("WeaponPickupFX");
        var curve = AnimationCurve.Linear(0, 0, 1, 1);
        cameraData.transitionToMerchant = cameraData.transitionFromMerchant = new CameraManager.Transition(curve, curve, curve, 0.5f);
    }

    static Power Weapon(string name, Power.WeaponType type, int ammo)
    {
        var p = PowerOf(name, Power.Type.Weapon);
        p.weaponType = type;
        p.weaponUsesAmmo = ammo > 0;
        p.weaponAmmoCount = ammo;
        var visuals = AssetPrefab(name + "Visuals").AddComponent<WeaponVisuals>();
        visuals.localizedName = Loc(name);
        visuals.pickupFXPrefab = AssetPrefab(name + "PickupFX");
        p.weaponPrefab = p.weaponPrefablvl2 = p.weaponPrefablvl3 = p.weaponPrefablvl4 = visuals;
        p.Bake();
        return p;
    }

    static MerchantData Shop(string name, Vector2Int stepOnClose)
    {
        var m = Asset<MerchantData>();
        m.name = name;
        m.title = Loc(name);
        m.heroMovementOnClose = stepOnClose;
        return m;
    }

    // An NPC's first-encounter dialogue: its lines are localization keys.
    static NPCDialogueData Talk(string npc, int lines)
    {
        var first = Asset<DialogueData>();
        first.name = npc + "_FirstEncounter";
        first.dialogueLines = new List<DialogueLine>();
        for (int i = 1; i <= lines; i++)
            first.dialogueLines.Add(new DialogueLine { text = Loc($"{npc}_First_{i}") });
        var talk = Asset<NPCDialogueData>();
        talk.firstEncounterDialogue = first;
        return talk;
    }
}
