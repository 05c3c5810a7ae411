/*
 * A developer cheat panel for the game. Start shows it only when the build config enables cheats,
 * and something else polls ExternalUpdate each frame to handle the function-key shortcuts. Most
 * public methods are wired to UI buttons, toggles or sliders. They either write flags into the
 * shared cheat save (Managers.S.cheats) or hand OpenCustomCheats a list of items, a label function
 * and an action factory, so the chosen entry's action runs only when picked. The build generators
 * chain helpers: GenerateBuild walks rooms through GetRoomRewards and GeneratePower, and
 * GenerateMacroBuild grants currency for a playtime and then buys upgrades until none is
 * affordable.
 */
using Renrovio.CoolUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CheatControls : MonoBehaviour
{

    public void Start()
    {
        // The panel's visibility follows enableCheats, while the dev panel is always hidden at
        // start.
        this.gameObject.SetActive(Managers.S.buildData.gameConfig.enableCheats);
        Managers.UI.dev.gameObject.SetActive(false);
    }

    public void ExternalUpdate()
    {
        // Managers.S is null-checked before its config is read, so an early call before the
        // managers exist returns instead of throwing.
        if (Managers.S == null || !Managers.S.buildData.gameConfig.enableCheats)
        {
            return;
        }

        // Because this method is called from outside rather than by Unity, an inactive panel would
        // still be polled, and this guard stops the shortcuts then.
        if (gameObject == null || !gameObject.activeInHierarchy)
        {
            return;
        }
        UpdateVideoControls();
    }

    public void UpdateVideoControls()
    {
        // Every shortcut is gated by videoControlsEnabled, set through ToggleVideoControls. Each
        // key is tested separately, so several keys pressed on one frame all take effect.
        if (!Managers.S.cheats.videoControlsEnabled)
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.F1))
        {
            Managers.UI.gameObject.ToggleActive();
        }
        if (Input.GetKeyDown(KeyCode.F2))
        {
            Managers.UI.hUD.gameObject.ToggleActive();
        }
        if (Input.GetKeyDown(KeyCode.F3))
        {
            Managers.UI.cheatControls.gameObject.ToggleActive();
        }
        if (Input.GetKeyDown(KeyCode.F4))
        {
            Managers.UI.dev.gameObject.ToggleActive();
        }
        if (Input.GetKeyDown(KeyCode.F5))
        {
            // Each F5 press flips the flag, so pressing it twice restores the previous state.
            Managers.CAM.disableCameraReset = !Managers.CAM.disableCameraReset;
        }
        if (Input.GetKeyDown(KeyCode.F6))
        {
            Managers.HERO.DeathImpact(null, 0f);
        }
    }

    public void EraseAchievement()
    {
        Managers.S.EraseAllAchievements();
    }

    public void ForceNextTurn()
    {
        Managers.U.playingEntity.FinishTurn(true);
    }

    public void ToggleEnemiesDontPlay(bool input)
    {
        Managers.S.cheats.enemiesDontPlay = input;
    }

    public void ToggleHeroCantDrown(bool input)
    {
        Managers.S.cheats.heroCantDrown = input;
    }

    public void SetGameSpeed(float input)
    {
        // The slider value is rounded to pick a preset: 1 gives 0.1, 2 gives 0.25, 3 gives 0.5,
        // and anything else (0, 4, negatives) gives normal speed 1. For example 2.4 rounds to 2
        // and gives 0.25.
        CheatSave save = Managers.S.cheats;
        switch (input.Round())
        {
            default:
                save.gameSpeed = 1;
                break;
            case 1:
                save.gameSpeed = 0.1f;
                break;
            case 2:
                save.gameSpeed = 0.25f;
                break;
            case 3:
                save.gameSpeed = 0.5f;
                break;
        }
        // Time.timeScale is read back from the saved setting, so the engine speed always matches
        // what was stored.
        Time.timeScale = Managers.S.cheats.gameSpeed;
    }
    public void ToggleVideoControls(bool input)
    {
        Managers.S.cheats.videoControlsEnabled = input;
    }

    public void RestartLevel()
    {
        // Reloads the current scene by reloading its own name through the fade transition.
        Managers.UI.transition.FadeIn(SceneManager.GetActiveScene().name, false);
    }

    public void NextRoom()
    {
        Managers.L.CompleteLevel();
    }

    public void GoToHub()
    {
        Managers.UI.transition.FadeIn("Hub", false);
    }

    public void GoToRoom()
    {
        // Rooms are labelled with DisplayName, and a null room gives a null label. On pick, the
        // room's index is looked up again with IndexOf and stored one-based, so the third room
        // (index 2) sets currentRoom to 3. A duplicated room resolves to its first occurrence.
        Managers.UI.cheatMenu.OpenCustomCheats(Managers.L.GetRooms(), r => r?.DisplayName(), r => () =>
        {
            Managers.S.currentRun.currentRoom = Managers.L.GetRooms().IndexOf(r) + 1;
            Managers.UI.transition.FadeIn(Managers.L.GetProceduralDifficultyLevel(false), true);
        });
    }

    /// <summary>
    /// Pairs a level with one difficulty value so that a single menu entry can target that
    /// difficulty.
    /// </summary>
    public struct LevelWithVariant
    {
        public ProcDifLevel level;
        public int variant;

        public LevelWithVariant(ProcDifLevel level, int variant)
        {
            this.level = level;
            this.variant = variant;
        }
    }

    public void GoToLevel()
    {
        // Offers the distinct scene names of all levels, with null entries dropped. Picking one
        // increments currentRoom rather than setting it, so each jump advances the run counter by
        // one.
        Managers.UI.cheatMenu.OpenCustomCheats(Managers.L.GetAllLevels().NotNull().Select(r => r.level).Distinct(), s => s, s => () =>
        {
            Managers.S.currentRun.currentRoom++;
            Managers.UI.transition.FadeIn(s, true);
        });
    }

    public void GoToLevelVariant(ProcDifRoom.World world)
    {
        // Only Fight and Miniboss levels of the requested world are listed. Each is expanded into
        // fixed difficulty values: World1 gets 1, 2, 3; World2 gets 9, 10, 12; World3 gets 21, 23;
        // any other world gets none. A pair is then kept only if some procDifRooms entry has that
        // difficultyMedium and the level's type.
        Managers.UI.cheatMenu.OpenCustomCheats(
            Managers.L.GetAllLevels().Where(l => (l.type == ProcDifRoom.Type.Fight || l.type == ProcDifRoom.Type.Miniboss) && world == l.world)
                .NotNull().Distinct().SelectMany((Func<ProcDifLevel, IEnumerable<LevelWithVariant>>)(r =>
                {
                    List<LevelWithVariant> list = new List<LevelWithVariant>();
                    switch (r.world)
                    {
                        case ProcDifRoom.World.World1:
                            list.Add(new(r, 1));
                            list.Add(new(r, 2));
                            list.Add(new(r, 3));
                            break;
                        case ProcDifRoom.World.World2:
                            list.Add(new(r, 9));
                            list.Add(new(r, 10));
                            list.Add(new(r, 12));
                            break;
                        case ProcDifRoom.World.World3:
                            list.Add(new(r, 21));
                            list.Add(new(r, 23));
                            break;
                    }
                    return list.AsEnumerable();
                })).Where(l => Managers.L.data.procDifRooms.FindIndex(r => r.difficultyMedium == l.variant && r.type == l.level.type) != -1),
            s => (s.level.level + " diff: " + s.variant),
            s => () =>
        {
            // This lookup matches on difficulty alone, so the first room with that
            // difficultyMedium sets the one-based room index, whatever its type.
            Managers.S.currentRun.currentRoom = Managers.L.data.procDifRooms.FindIndex(r => r.difficultyMedium == s.variant) + 1;
            Managers.UI.transition.FadeIn(s.level.level, true);
        });
    }

    public void GoToWipLevel()
    {
        // Offers build scenes that no level uses, apart from the hub and title, and loads the pick
        // without touching currentRoom.
        Managers.UI.cheatMenu.OpenCustomCheats(GetAllScenes().NotNull().Where(LevelIsWip).Distinct(), s => s, s => () =>
        {
            Managers.UI.transition.FadeIn(s, true);
        });
    }

    public List<string> GetAllScenes()
    {
        // Collects names from build settings by index, stripped of folder and extension, so a path
        // ending in "Hub.unity" yields "Hub".
        List<string> names = new();
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            names.Add(Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i)));
        }
        return names;
    }

    public bool LevelIsWip(string level)
    {
        // A scene counts as WIP only if no level references it and it is neither "Hub" nor
        // "MenuTitle".
        if (Managers.L.GetAllLevels().NotNull().Select(r => r.level).Distinct().Contains(level))
        {
            return false;
        }

        return (level == "Hub" || level == "MenuTitle") ? false : true;
    }

    public void UnlockCalamity()
    {
        // For calamity i the action passes i to WIN_RUNS and i - 1 to BEAT_ASCENSION, so "Calamity
        // 3" passes 3 and 2. Picking entries repeatedly calls these again each time.
        Managers.UI.cheatMenu.OpenCustomCheats(this.Numbers(1f, 13f), i => $"Calamity {i}",
            i => () =>
            {
                Managers.S.AddToAchievement(Achievements.Type.WIN_RUNS, i);
                Managers.S.AddToAchievement(Achievements.Type.BEAT_ASCENSION, i - 1);
            });
    }

    public void AddCoins(int amount)
    {
        Managers.L.AddCoins(amount);
    }

    /// <summary>
    /// The crystals button feeds the moon shard currency, and the souls button below feeds boss
    /// souls.
    /// </summary>
    public void AddCrystals(int amount)
    {
        Managers.L.AddMoonShards(amount);
    }

    public void AddSouls(int amount)
    {
        Managers.L.AddBossSouls(amount);
    }

    public void SpawnCollectible()
    {
        // Spawns the chosen reward type on the hero's current tile, chosen from a fixed list of
        // eight reward types.
        Managers.UI.cheatMenu.OpenCustomCheats(new List<RewardSpawner.Reward> { RewardSpawner.Reward.Weapon, RewardSpawner.Reward.MinorPower, RewardSpawner.Reward.Scroll, RewardSpawner.Reward.Coins, RewardSpawner.Reward.MoonShards, RewardSpawner.Reward.HealthPack, RewardSpawner.Reward.BossSoul, RewardSpawner.Reward.Skin },
            r => r.ToString(), r => () =>
        {
            Managers.B.CreateReward(r, Managers.HERO.tile, "", true);
        });
    }

    public void GiveWeapon()
    {
        // When WIP weapons are enabled, their pool replaces the regular weapon list rather than
        // being added to it.
        GivePower(Managers.S.buildData.gameConfig.enableWipWeapons ? Managers.L.data.allWipWeapons : Managers.L.data.allWeapons);
    }

    public void GiveMinorPower()
    {
        GivePower(Managers.L.data.allMinorPowers);
    }

    public void GiveScroll()
    {
        GivePower(Managers.L.data.allParchments);
    }

    public void GiveHubUpgrade()
    {
        GivePower(Managers.L.data.allUpgrades);
    }

    public void EquipSkin()
    {
        GivePower(Managers.L.data.allSkins);
    }

    public void GivePower(List<Power> powers)
    {
        // Uses the overload that also takes an icon. Weapons are labelled by their localized name,
        // which is null if none is set, and other powers by displayName. The action is the power's
        // ActivateWithMinQuality method itself.
        Managers.UI.cheatMenu.OpenCustomCheats(powers.NotUnityNull(),
        p => {
            if (p.type == Power.Type.Weapon)
            {
                return p.powerNameLoc?.GetLocalizedString().Format();
            }
            return p.displayName;
        }, p => p.ActivateWithMinQuality, p => p.smallIcon);
    }

    public void UnlockSkin()
    {
        // Lists skin names not yet in skinsFound, excluding the default skin. The label turns each
        // name back into its power for display, and picking adds the name to skinsFound.
        Managers.UI.cheatMenu.OpenCustomCheats(Managers.L.data.allSkins.NotNull().Select(s => s.name).Except(Managers.S.save.skinsFound).Except(Managers.L.data.defaultSkin.name),
            s => s.ToPower().displayName, s => () =>
            {
                Managers.S.save.skinsFound.Add(s);
            });
    }

    public void UnlockWeapon()
    {
        // Only weapons with an unlock condition that is not yet fulfilled are listed. Picking adds
        // the condition's full target progress to the lifetime achievements.
        Managers.UI.cheatMenu.OpenCustomCheats(Managers.L.data.allWeapons.NotNull().Where(w => w.unlockCondition != null && !w.unlockCondition.IsFulfilled()), s => s.displayName,
            w => () =>
        {
            AchievementUtils.Add(Managers.S.save.lifetimeAchievements, w.unlockCondition.progressCondition, w.unlockCondition.targetProgress);
        });

    }

    public void GenerateBuild()
    {
        // Labels and actions are passed as two separate lists matched by position, and the action
        // at position i calls GenerateBuild(i).
        Managers.UI.cheatMenu.OpenCustomCheats(Managers.L.GetRooms().Select(r => r?.DisplayName()).ToList(),
            this.Numbers(Managers.L.GetRooms().Count).Select<int, Action>(i => () =>
        {
            GenerateBuild(i);
        }).ToList());
    }

    public void GenerateBuild(int room)
    {
        // Current powers are cleared first, so the generated build replaces the run's build
        // instead of stacking on it.
        Managers.S.save.currentRun.ClearPowers();

        // Each index from Numbers(room) is mapped to a reward type, None is removed, and a Weapon
        // is prepended so the build always starts with one. ToList forces the lazy GeneratePower
        // calls, so the powers are activated here and not only when logged.
        var generatedRewards = this.Numbers(room).Select(GetRoomRewards).Except(RewardSpawner.Reward.None).Prepend(RewardSpawner.Reward.Weapon)
            .Select(GeneratePower)
            .ToList();
        // The log indexes GetRooms() with room, so room must be a valid room index.
        Debug.Log($"Generating {generatedRewards.Count} rewards for room {room} " +
            $"({Managers.L.GetRooms()[room].DisplayName()}) : {generatedRewards.Join(", ")}");
    }

    public void CustomBuilds()
    {
        Managers.UI.cheatMenu.OpenCustomCheats(Managers.L.data.cheatBuildData, c => c.buildName, c => () =>
        {
            Managers.S.save.currentRun.ClearPowers();
            c.weapon.Equip();
            c.powers.ForEach(p => p.Activate());
        });
    }

    public RewardSpawner.Reward GetRoomRewards(int roomIndex)
    {
        // Dedicated reward rooms map directly. Merchants draw a random merchant item type, where
        // unlisted types give None. Other rooms check their reward bag in priority order:
        // MinorPower, then Scroll, then Relic.
        ProcDifRoom room = Managers.L.GetRooms()[roomIndex];
        if (room.type == ProcDifRoom.Type.PowerReward)
        {
            return RewardSpawner.Reward.MinorPower;
        }
        if (room.type == ProcDifRoom.Type.WeaponReward)
        {
            return RewardSpawner.Reward.Weapon;
        }
        if (room.type == ProcDifRoom.Type.Merchant)
        {
            return Managers.L.data.inRunMerchantItems.Random() switch
            {
                InRunItem.Type.MinorPower => RewardSpawner.Reward.MinorPower,
                InRunItem.Type.Scroll => RewardSpawner.Reward.Scroll,
                InRunItem.Type.Relic => RewardSpawner.Reward.Relic,
                _ => RewardSpawner.Reward.None,
            };
        }
        if (room.rewardBag.Contains(RewardSpawner.Reward.MinorPower))
        {
            return RewardSpawner.Reward.MinorPower;
        }
        if (room.rewardBag.Contains(RewardSpawner.Reward.Scroll))
        {
            return RewardSpawner.Reward.Scroll;
        }
        if (room.rewardBag.Contains(RewardSpawner.Reward.Relic))
        {
            return RewardSpawner.Reward.Relic;
        }
        return RewardSpawner.Reward.None;
    }

    public string GeneratePower(RewardSpawner.Reward reward)
    {
        // Only weapons, minor powers and scrolls have pools here. Relic and other types pick from
        // an empty list, which is why the pick and its name are null-conditional, and the returned
        // name may be null.
        IEnumerable<Power> pickingFrom = reward switch
        {
            RewardSpawner.Reward.Weapon => (Managers.S.buildData.gameConfig.enableWipWeapons ? Managers.L.data.allWipWeapons : Managers.L.data.allWeapons).NotNull().Where(p => p.CanActivate()),
            RewardSpawner.Reward.MinorPower => Managers.L.data.allMinorPowers.NotNull().Where(p => p.CanActivate()),
            RewardSpawner.Reward.Scroll => Managers.L.data.allParchments.NotNull().Where(p => p.CanActivate()),
            _ => new List<Power>(),
        };
        Power power = pickingFrom.Random();
        power?.ActivateWithMinQuality();
        return power?.displayName;
    }

    public void GenerateMacroBuild()
    {
        // Union drops any hour value the two ranges share. The label uses "hour" only for exactly
        // 1.
        Managers.UI.cheatMenu.OpenCustomCheats(this.Numbers(1f, 26f).Union(this.Numbers(11).Select(i => 10 * i + 30)),
            i => $"{i.ToString()} {(i == 1 ? "hour" : "hours")}", i => () =>
        {
            GenerateMacroBuild(i);
        });
    }

    public void GenerateMacroBuild(int playthroughHours)
    {
        // Crystals accrue at rising rates per hour band: 4, 8, 10, 13 and then 15. Reading Clamp
        // as bounding to its range and AtLeast as a floor, 10 hours gives 4*2 + 8*5 + 10*3 + 0 + 0
        // = 78.
        int crystals = 0;
        crystals += 4 * playthroughHours.Clamp(0, 2);
        crystals += 8 * (playthroughHours.Clamp(2, 7) - 2);
        crystals += 10 * (playthroughHours.Clamp(7, 12) - 7);
        crystals += 13 * (playthroughHours.Clamp(12, 19) - 12);
        crystals += 15 * (playthroughHours.AtLeast(19) - 19);

        // Souls start after two hours at 1.14 per hour, rounded, so 10 hours gives 8 * 1.14 =
        // 9.12, which rounds to 9.
        int souls = ((playthroughHours.AtLeast(0) - 2).AtLeast(0) * 1.14f).Round();
        Managers.L.AddMoonShards(crystals);
        Managers.L.AddBossSouls(souls);
        // Integer division credits worlds at different rates, so 10 hours counts 5, 2 and 1
        // finishes for worlds 1 to 3.
        AchievementUtils.Add(Managers.S.save.lifetimeAchievements, Achievements.Type.FINISHED_WORLD_1, playthroughHours / 2);
        AchievementUtils.Add(Managers.S.save.lifetimeAchievements, Achievements.Type.FINISHED_WORLD_2, playthroughHours / 4);
        AchievementUtils.Add(Managers.S.save.lifetimeAchievements, Achievements.Type.FINISHED_WORLD_3, playthroughHours / 6);

        List<string> activatedUpgrades = new();
        Power upgrade = GetPossibleUpgrade();
        // The loop ends only when GetPossibleUpgrade returns null, that is, once activation and
        // payment leave no revealed, unowned, affordable upgrade.
        this.While(() => upgrade != null,
            () =>
            {
                upgrade.Activate();
                upgrade.PayCost();
                Managers.S.save.purchasedUpgrades++;
                activatedUpgrades.Add(upgrade.name);
                upgrade = GetPossibleUpgrade();
            });
        Debug.Log($"Generating hub upgrades for {playthroughHours} hours ({crystals} crystals) : {activatedUpgrades.Stringify()}");

        List<string> activatedWeaponUpgrades = new();
        Power weaponUpgrade = GetPossibleWeaponUpgrade();
        // The same buy-until-nothing-is-affordable loop as above, here for weapon upgrades.
        this.While(() => weaponUpgrade != null,
            () =>
            {
                weaponUpgrade.Activate();
                weaponUpgrade.PayCost();
                activatedWeaponUpgrades.Add(weaponUpgrade.name);
                weaponUpgrade = GetPossibleWeaponUpgrade();
            });
        Debug.Log($"Generating weapon upgrades for {playthroughHours} hours ({souls} boss souls) : {activatedWeaponUpgrades.Stringify()}");
        
        // Introduce to all weapons
        if (Managers.S.buildData.gameConfig.enableWipWeapons)
        {
            foreach (Power power in Managers.L.data.allWipWeapons)
            {
                // TryAdd leaves existing weapon levels untouched and sets level 4 only for weapon
                // types with no entry yet.
                Managers.S.save.weaponLevel.TryAdd(power.weaponType, 4);
            }
        }

        // Hub unlockables refresh their visibility so the newly bought upgrades show without
        // reloading.
        DelayUtils.ForEach(
            Managers.B.interactiblesHolder.GetComponentsInChildren<Unlockable>(),
            u => u.UpdateVisible());
    }

    public Power GetPossibleUpgrade()
    {
       // Candidates must be revealed, not demo-hidden when only demo content is used, unlocked,
       // still at level 0, and affordable. One of them is picked at random.
       return Managers.L.data.allUpgrades.NotUnityNull().Where(p => p.IsRevealed()).Where(p => !p.hideInDemo || !Managers.S.buildData.onlyUseDemoContent())
            .Where(p => p.IsUnlocked() && p.GetCurrentLevel() == 0 && p.CanAfford()).Distinct().Random();
    }

    public Power GetPossibleWeaponUpgrade()
    {
        // Same filter as hub upgrades but without the demo check.
        return Managers.L.data.allWeaponUpgrades.NotUnityNull()
             .Where(p => p.IsRevealed())
             .Where(p => p.IsUnlocked() && p.GetCurrentLevel() == 0 && p.CanAfford()).Distinct().Random();
    }

    public void HealOneHp()
    {
        Managers.HERO.Heal(1);
    }

    public void TakeOneDamage()
    {
        Managers.HERO.TakeDamage(1, AttackUtils.DamageSource.Cheat, null, TextFeedback.Color.RED);
    }

    public void ToggleDealOneDamage(bool input)
    {
        Managers.S.cheats.dealOneDamage = input;
    }

    public void KillAllEnemies()
    {
        Managers.U.KillAllEnemies(false);
    }

    public void OpenPortal()
    {
        // Enemies are killed before the quest completes, so the level can finish even mid-fight.
        Managers.U.KillAllEnemies(false);
        Managers.L.CompleteQuest();
    }

    public void OpenEvilPortal()
    {
        // The evil portal is activated before the normal completion and opened after it, keeping
        // that order around OpenPortal.
        Managers.PORTALS.ActivateEvilPortal();
        OpenPortal();
        Managers.PORTALS.evilPortal.Open();
    }

    public void ToggleDodgeEverything(bool input)
    {
        Managers.S.cheats.dodgeEverything = input;
    }

    public void ToggleMoveEverywhere(bool input)
    {
        Managers.S.cheats.moveEverywhere = input;
    }

    public void ToggleOneShotEveryone(bool input)
    {
        Managers.S.cheats.oneShotEveryone = input;
    }

    public void ToggleAllOfTheAbove(bool input, List<Toggle2> toggles)
    {
        // Every given toggle is set to the same value, with the toggle list supplied by the
        // caller.
        toggles.ForEach(t => t.isOn = input);
    }
}
