/*
 * Runs one board scene. On Awake it claims the singleton slot, reads its tiles from the grid and
 * deactivates the elements of every variant listed on Managers.B. Start sets up the tide map and
 * lighting and defers LateStart by two frames. LateStart initialises fog, portals and the quest,
 * and picks a level variant. During play it spawns reward pickups on tiles, taking prefabs from
 * BoardManagerData and sizes from chances in the save. It also keeps cover feedback markers
 * matched to the hovered tile and visible targets, and sets the tile selector's shader flags.
 * CompleteQuest ends the level: it frees movement, spawns rewards or opens portals, clears enemies
 * and hazards, and unlocks portals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Localization;

using Coffee.UIExtensions;
using FMODUnity;
using FMOD.Studio;
using Sirenix.OdinInspector;

using Renrovio;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Random = UnityEngine.Random;

public class BoardManager : MonoBehaviour
{
    // References
    public UnityEvent OnTideStart;
    public UnityEvent OnTideTurnStart;
    public UnityEvent OnTideTurnEnd;
    public UnityEvent<int> OnActivatedLevelVariant;
    public enum Type
    {
        Fight,
        Hub,
        Other
    }
    public bool isHub;
    public WorldData world;
    public QuestData quest;
    public bool enableFight = true;
    public int survivalDuration;
    public int invisibleActiveEnemies;
    public bool newArcanaInChest;
    public List<Variant> variants;
    public BossData bossData;
    public int defaultDifficulty;
    public BoardManagerData data;

    // Runtime
    public bool editState;
    public bool freeMove;
    public List<SegmentedCover> segmentedCovers;
    public List<Hazard> hazards;
    public bool isFirstLevelOfSession;
    public bool editBakedData;

    // Components
    public GameObject water;
    public TileGrid grid;
    public BoardBuilder builder;

    // Holder
    public Transform coverHolder;
    public Transform coinsHolder;
    public Transform shellCasingsHolder;
    public Transform enemyShootHighlightHolder;
    public Transform boardEssentialsHolder;
    public Transform VFXHolder;
    public Transform interactiblesHolder;
    public Transform propsHolder;
    public Transform tilesHolder;

    // Visuals
    [Space]
    public Renderer tileSelector;
    public Transform tileCursor;
    public LineRenderer pathHighlight;
    public LineRenderer shootHighlight;
    public LineRenderer shootHighlightCoverBlocking;
    public LineRenderer spearShootHighlight;
    public LineRenderer flankingShootHighlight;
    public LineRenderer bullsEyeShootHighlight;

    // Cover Feedback
    public CoverFeedback coverFeedbackPrefab;
    public GameObject coinsLostPrefab;
    public GameObject weaponLostPrefab;
    public GameObject cardLostPrefab;
    public GameObject minorPowerLostPrefab;
    public GameObject scrollLostPrefab;
    public GameObject relicLostPrefab;
    public GameObject defaultDamagedCoverPrefab;
    public GameObject defaultLowCoverPrefab;
    public GameObject defaultDamagedLowCoverPrefab;
    public List<GameObject> instancedDangerousHazardFeedbacks = new();

    // Enemy Feedback
    public LineRenderer enemyShootHighlight;
    public LineRenderer enemyShootHighlightBlocked;
    public GameObject enemyAOEPreviewPrefab;

    // Weapon
    public WeaponVisuals defaultGunPrefab;
    public Power defaultWeapon;

    // Audio
    public GameObject sfxAmbienceAttenuatorPrefab;

    // FX
    public GameObject coinFXPrefab;
    public GameObject moveClickFXPrefab;
    public GameObject shellCasingFXPrefab;

    // Variables
    public List<Tile> tiles = new();
    // Size Utility
    public Vector2Int minTilePosition => new Vector2Int(grid.min, grid.columns.GetLowest<TileGrid.Column, int>(c => c.min));
    public Vector2Int maxTilePosition => new Vector2Int(grid.max, grid.columns.GetHighest<TileGrid.Column, int>(c => c.max));
    public Vector2Int boardSize => maxTilePosition - minTilePosition;

    private static BoardManager _instance;
    public static BoardManager instance
    {
        get
        {
            // Lazily resolves the singleton: the cached reference is reused while it lives, otherwise
            // the scene is searched and a found board cached, so access before Awake still finds
            // the board.
            return _instance = _instance != null ? _instance : FindObjectOfType<BoardManager>() ?? _instance;
        }
    }

    // Functions
    public void Awake()
    {
        if (_instance == null) _instance = this;
        // Any other board finds the slot taken and destroys its own object. Destroy is deferred by
        // Unity, so the rest of Awake still runs for that copy.
        if (_instance != this) Destroy(gameObject);

        // The list is rebuilt from the grid, replacing whatever was serialized in the tiles field.
        tiles = grid.GetAsList();
        hazards = new List<Hazard>();
        Managers.B.variants.ForEach(v => v.SetElementsActive(false));
    }
    public void Start()
    {
        // True only when Start runs on the application's very first frame.
        isFirstLevelOfSession = Time.frameCount == 1;

        Tide.NewMap();
        // A hub reached after a victorious run swaps to the victory lighting, except in demo
        // builds.
        if (isHub && Managers.S.save.lastRunWasVictory && Managers.S.buildData.contentContext != BuildData.ContentContext.Demo)
            world = data.hubVictoryLighting;
        world.Activate();
        // Two frames later, the Start of every object loaded with the scene has already run.
        this.WaitForFrames(2, LateStart);
    }
    public void LateStart()
    {
        Fog.Init();
        Fog.Update();
        Tide.NextStep();

        Managers.PORTALS.Init();
        InitQuest();
        ActivateVariant();

        // The run-start arcana is offered only in room 1 of a fight level, and only when the save
        // enables it.
        if (Managers.S.save.enablePowerAtRunStart && enableFight && Managers.S.currentRun.currentRoom == 1)
            CreateArcana(Managers.HERO.tile);

        // The null-conditionals skip null tiles and tiles without an LDCube.
        if (data.destroyTransparentCubes)
            tiles?.ForEach(t => Destroy(t?.LDCube?.gameObject));
    }
    public void ActivateVariant()
    {
        // With no variants, nothing is activated, saved or reported, and OnActivatedLevelVariant
        // does not fire.
        if (variants == null) return;
        if (variants.Count == 0) return;

        int targetDif = GetTargetDifficulty();

        // A variant already stored in the run is reused by name, so reloading the same room keeps
        // the same layout.
        Variant found = variants.FirstOrDefault(v => v.name == Managers.S.currentRun.currentVariant);

        // Otherwise the candidates are unlocked variants allowed at the current ascension level,
        // taken closest to the target difficulty. For example, a target of 5 against difficulties
        // 3, 6 and 7 picks 6. Shuffling first means ties depend on the random order.
        found ??= variants
            .Where(v => v.unlockCondition.IsFulfilled() && Managers.S.currentRun.ascensionLevel >= v.onlyAtOrAfterCalamityLevel)
            .Shuffle()
            .WithLowest(v => MathUtils.Abs(v.difficulty - targetDif));
        Variant newVariant = found;

        newVariant.Activate();
        // The choice is written to the run and saved right away, so the room keeps it if it is
        // reloaded.
        Managers.S.currentRun.currentVariant = newVariant.name;
        Managers.S.Save();

        Managers.ANALYTICS.level.targetDifficulty = targetDif;
        Managers.ANALYTICS.level.variant = newVariant.name;
        OnActivatedLevelVariant.Invoke(newVariant.difficulty);
    }
    public void UpgradeSomeUnits(int howMany)
    {
        // Only spawners whose prefab belongs to some family line are candidates, and up to howMany
        // are picked at random. Each is bumped one step up its family's list. For example, in
        // family [A, B, C] a B spawner becomes C, while a C spawner stays C. So fewer than howMany
        // may actually change.
        Managers.U
            .spawners
            .Where(s => Managers.U.data.familyLines.Any(l => l.unitList.Contains(s.UnitPrefab)))
            .Shuffle()
            .Take(howMany)
            .ForEach(s =>
            {
                var family = Managers.U.data.familyLines.First(l => l.unitList.Contains(s.UnitPrefab));
                int index = family.unitList.FindIndex(u => u == s.UnitPrefab);
                if(family.unitList.Count > index + 1)
                {
                    s.UnitPrefab = family.unitList[index + 1];
                    s.UpdateVisuals();
                }
            });
    }

    public int GetTargetDifficulty()
    {
        // currentRoom is 1-based and the room list is indexed from 0, hence the minus one.
        return GetDifficultyValue(Managers.L.GetRooms().Get(Managers.S.currentRun.currentRoom - 1));
    }

    /// <summary>
    /// Tutorial rooms use tutorialDifficulty, Hard saves use difficultyHard and any other
    /// difficulty uses difficultyMedium. A null room yields 0.
    /// </summary>
    public int GetDifficultyValue(ProcDifRoom room)
    {
        return room != null ?
            Managers.L.IsTutorialRoom() ? room.tutorialDifficulty :
            Managers.S.save.currentDifficulty != ProcDifRoom.DifficultyValue.Hard ? room.difficultyMedium : room.difficultyHard
            : 0;
    }

    /// <summary>
    /// None, and any reward type not listed (such as PowerUp or Skin), return null. Those two types
    /// are resolved in CreateReward instead.
    /// </summary>
    public EventTrigger GetRewardPrefab(RewardSpawner.Reward reward, int size = 0)
    {
        return reward switch
        {
            RewardSpawner.Reward.None => null,
            RewardSpawner.Reward.Arcana => Managers.B.data.majorPowerPrefab,
            RewardSpawner.Reward.Relic => Managers.B.data.relicsPrefab,
            RewardSpawner.Reward.Coins => GetCoinsPrefab(size),
            RewardSpawner.Reward.MoonShards => GetShardsPrefab(size),
            RewardSpawner.Reward.BossSoul => Managers.B.data.bossSoulPrefab,
            RewardSpawner.Reward.HealthPack => GetMangoPrefab(size),
            RewardSpawner.Reward.ArcanaUpgrade => Managers.B.data.majorPowerUpgradePrefab,
            RewardSpawner.Reward.Scroll => Managers.B.data.parchmentPrefab,
            RewardSpawner.Reward.MinorPower => Managers.B.data.minorPowerPrefab,
            RewardSpawner.Reward.Weapon => Managers.B.data.weaponPrefab,
            RewardSpawner.Reward.FirePower => Managers.B.data.firePowerPrefab,
            RewardSpawner.Reward.IcePower => Managers.B.data.icePowerPrefab,
            RewardSpawner.Reward.ThunderPower => Managers.B.data.thunderPowerPrefab,
            RewardSpawner.Reward.FireScroll => Managers.B.data.fireScrollPrefab,
            RewardSpawner.Reward.IceScroll => Managers.B.data.iceScrollPrefab,
            RewardSpawner.Reward.ThunderScroll => Managers.B.data.thunderScrollPrefab,
            _ => null
        };
    }

    /// <summary>
    /// Sizes 0, 1 and 2 map to small, medium and big, and any other size falls back to small. Coins
    /// also accept -1 for the end-of-level pile.
    /// </summary>
    public EventTrigger GetMangoPrefab(int size) => size switch
    {
        0 => Managers.B.data.mangoPrefab,
        1 => Managers.B.data.mangoMediumPrefab,
        2 => Managers.B.data.mangoBigPrefab,
        _ => Managers.B.data.mangoPrefab
    };

    public EventTrigger GetCoinsPrefab(int size) => size switch
    {
        0 => Managers.B.data.coinsPrefab,
        1 => Managers.B.data.coinsMediumPrefab,
        2 => Managers.B.data.coinsBigPrefab,
        -1 => Managers.B.data.coinsEndOfLevelPrefab,
        _ => Managers.B.data.coinsPrefab
    };

    public EventTrigger GetShardsPrefab(int size) => size switch
    {
        0 => Managers.B.data.moonShardPrefab,
        1 => Managers.B.data.moonShardMediumPrefab,
        2 => Managers.B.data.moonShardBigPrefab,
        _ => Managers.B.data.moonShardPrefab
    };

    public GameObject CreateReward(RewardSpawner.Reward rewardType, Tile tile, string powerUpType = null, bool onAdjacentTile = false)
    {
        // Power-ups and skins have no size: a power-up's prefab comes from the loot data by its
        // type string, and a skin is a random one not yet in save.skinsFound. Note this overload
        // defaults onAdjacentTile to false, while the prefab overload defaults it to true.
        if(rewardType == RewardSpawner.Reward.PowerUp)
        {
            return CreateReward(Managers.B.data.powerUpLootData.GetPowerUp(powerUpType)?.powerUpPrefab, tile, onAdjacentTile);
        }

        if(rewardType == RewardSpawner.Reward.Skin)
        {
            return CreateReward(Managers.B.data.skinPrefabs.Where(sr => !Managers.S.save.skinsFound.Contains(sr.name)).Random().gameObject, tile, onAdjacentTile);
        }

        int size = ComputeRewardSize(rewardType);

        return CreateReward(GetRewardPrefab(rewardType, size).gameObject, tile, onAdjacentTile);
    }

    /// <summary>
    /// The medium and large chances come from the save for coins, mangoes and crystals. Every other
    /// reward has both chances at 0.
    /// </summary>
    public int ComputeRewardSize(RewardSpawner.Reward reward)
    {
        int mediumChance = reward switch
        {
            RewardSpawner.Reward.Coins => Managers.S.save.levelUpMediumCoinCollectibleChance,
            RewardSpawner.Reward.HealthPack => Managers.S.save.levelUpMediumMangoCollectibleChance,
            RewardSpawner.Reward.MoonShards => Managers.S.save.levelUpMediumCrystalCollectibleChance,
            _ => 0,
        };

        int largeChance = reward switch
        {
            RewardSpawner.Reward.Coins => Managers.S.save.levelUpBigCoinCollectibleChance,
            RewardSpawner.Reward.HealthPack => Managers.S.save.levelUpBigMangoCollectibleChance,
            RewardSpawner.Reward.MoonShards => Managers.S.save.levelUpBigCrystalCollectibleChance,
            _ => 0,
        };

        int random = this.Random(101);

        // The large chance is subtracted first, then the medium chance, and the first result below
        // zero picks that size. For example, a roll of 30 with large 10 and medium 25 gives 20,
        // then -5, so the size is medium (1).
        random -= largeChance;
        if (random < 0) return 2;

        random -= mediumChance;
        if (random < 0) return 1;

        return 0;
    }

    public GameObject CreateReward(GameObject prefab, Tile tile, bool onAdjacentTile = true)
    {
        // In adjacent mode, the first neighbour that CanSpawnSomethingOnIt is used. If none
        // qualifies, null is returned and nothing is instantiated.
        Tile tileToUse = onAdjacentTile ? tile.AdjacentTiles().FirstOrDefault(t => t.CanSpawnSomethingOnIt()) : tile;
        if (tileToUse == null) return null;
        var reward = Instantiate(prefab, tileToUse.highPos, Quaternion.identity, interactiblesHolder);
        // Only objects carrying an EventTrigger get the one-unit rise tween.
        if(reward.GetComponent<EventTrigger>()) reward.MoveYBy(1, 1, Style.EaseOutExpo3);
        return reward;
    }
    public EventTrigger CreateRewardWherePossible(EventTrigger prefab, Tile tile)
    {
        // The given tile is used unless it already holds a unique trigger. In that case the first
        // free neighbour without one is used, and null is returned if there is none.
        Tile target = tile.uniqueTrigger == null? tile : tile.AdjacentTiles().FirstOrDefault(t => t.IsFree() && t.uniqueTrigger == null);
        if (target != null)
        {
            var reward = Instantiate(prefab, target.highPos, Quaternion.identity, interactiblesHolder);
            reward.MoveYBy(1, 1, Style.EaseOutExpo3);
            return reward;
        }
        return null;
    }
    public void CreateArcana(Tile tile, Power power = null)
    {
        // This relies on the adjacent-tile default of CreateReward, so the arcana appears next to
        // the given tile. A null power is stored as-is.
        PowerReward arcanaReward = CreateReward(data.majorPowerPrefab.gameObject, tile).GetComponent<PowerReward>();
        arcanaReward.type = PowerReward.Type.Arcana;
        arcanaReward.power = power;
    }
    public void CreateRelic(Tile tile, Power power = null)
    {
        PowerReward relicReward = CreateReward(data.relicsPrefab.gameObject, tile).GetComponent<PowerReward>();
        relicReward.MoveYBy(1, 1, Style.EaseOutExpo3);
        relicReward.type = PowerReward.Type.Relic;
        relicReward.power = power;
    }
    public void CreateArcanaUpgrade(Tile tile, Power power = null)
    {
        PowerReward upgradeReward = CreateReward(data.majorPowerUpgradePrefab.gameObject, tile).GetComponent<PowerReward>();
        upgradeReward.type = PowerReward.Type.ArcanaUpgrade;
        upgradeReward.power = power;
    }
    public void CreateWeapon(Tile tile, Power power = null)
    {
        PowerReward weaponReward = CreateReward(data.weaponPrefab.gameObject, tile).GetComponent<PowerReward>();
        weaponReward.type = PowerReward.Type.Weapon;
        weaponReward.power = power;
    }
    public void UpdateCoverFeedbacks()
    {
        // Mark and sweep: every existing feedback is marked first, AddCoverFeedback unmarks the
        // ones still needed, and the rest are destroyed. In free move nothing is unmarked, so all
        // of them go.
        CoverFeedback.SetOldInstancesForDestroy();
        if (EnableCoverFeedbacks())
        {
            TilesThatNeedCoverFeedbacks().ForEach(AddAdjacentCoverFeedbacks);
        }
        CoverFeedback.DestroyOldInstances();
    }
    public bool EnableCoverFeedbacks() => !freeMove;
    public IEnumerable<Tile> TilesThatNeedCoverFeedbacks()
    {
        // Tiles in Square(1) around the hovered tile that the hero can walk to, plus the tiles of
        // all visible targetables.
        return Managers.CONTROLS.hoveredTile.Square(1).Intersect(Managers.HERO.tilesInWalkRange).Union(Managers.U.visibleTargetables.ToTile());
    }
    public void AddAdjacentCoverFeedbacks(Tile protectedTile)
    {
        // Only cardinal neighbours that are cover tiles get a marker toward the protected tile.
        protectedTile.CardinallyAdjacentTiles().Where(adjacent => adjacent.isCover).ForEach(coverTile => AddCoverFeedback(coverTile, protectedTile));
    }
    public void AddCoverFeedback(Tile coverTile, Tile protectedTile)
    {
        CoverFeedback feedback = CoverFeedback.FindExisting(coverTile, protectedTile);
        if (feedback != null)
        {
            feedback.setForDestroy = false;
        }
        else
        {
            feedback = CoverFeedback.CreateNew(coverTile, protectedTile);
        }
        // The cover shows as broken when the hero can reach the protected tile and that tile lies
        // in the enemies' flanked attack zone. It shows an interior when a unit stands on the
        // protected tile or either tile is hovered, and shows as full when the cover is not
        // see-through.
        feedback.UpdateVisuals(CoverIsBroken(protectedTile), CoverFeedbackHasInterior(coverTile, protectedTile), CoverFeedbackIsFull(coverTile));
    }
    public bool CoverIsBroken(Tile protectedTile) => Managers.HERO.tilesInWalkRange.Contains(protectedTile) && Managers.U.enemyFlankedAttackZone.Contains(protectedTile);
    public bool CoverFeedbackHasInterior(Tile coverTile, Tile protectedTile) => protectedTile.unit != null || coverTile == Managers.CONTROLS.hoveredTile || protectedTile == Managers.CONTROLS.hoveredTile;
    public bool CoverFeedbackIsFull(Tile coverTile) => !coverTile.seeThrough;

    public void InitQuest()
    {
        if (quest.previewTideSlope) Tide.SetTilesAltitude(false);
        // A quest that progresses on tide activation, or that starts the tide early, completes as
        // soon as it is initialised.
        if (quest.progressCondition == Quest.ProgressCondition.TideActivated) CompleteQuest();
        if (quest.startTideEarly) CompleteQuest();
    }
    public void CompleteQuest()
    {
        // Unity's overloaded null check catches a destroyed board, so delayed calls on a destroyed
        // or inactive board do nothing.
        if (this == null || !gameObject.activeInHierarchy) return;
        freeMove = true;
        // Rewards spawn only if the quest gives them, the run is not over and the reward spawner
        // is active. Otherwise the portals open straight away.
        if (quest.giveReward && !Managers.L.RunIsOver() && Managers.PORTALS.rewardSpawner.isActiveAndEnabled)
        {
            Managers.PORTALS.SpawnRewards();
        }
        else
        {
            Managers.PORTALS.OpenPortals();
        }
        if (enableFight && Managers.S.save.endOfMapRegen > 0) Managers.HERO.Heal(Managers.S.save.endOfMapRegen);
        // With startTideEarly, the tide is not activated here.
        if (quest.startTide && !quest.startTideEarly) Tide.Activate();
        Managers.U?.KillAllEnemies(false);
        Managers.U.OnLevelCompleted.Invoke();
        // A copy is iterated, so the loop is unaffected if killing a hazard edits the hazards
        // list.
        hazards.Clone().ForEach(h => h.KillHazard());
        Managers.PORTALS.UnlockPortals();
        if (enableFight) Managers.ANALYTICS.level.turns = Managers.U.currentPhase;
        // The big camera shake comes 0.75 seconds after completion.
        this.Wait(0.75f, () =>
        {
            Managers.CAM.Shake(Managers.CAM.data.bigShake);
        });
    }
    public void ShowTileSelector(Tile tile)
    {
        if (tile == null) return;
        SetSelectorActive(true);
        PlaceTileSelector(tile);
        // Selector flags: enemy when the tile holds an entity, interact when it has a unique
        // trigger, and danger when it lies in the enemy flanked attack zone.
        SetSelectorEnemy(tile.entity != null);
        SetSelectorInteract(tile.uniqueTrigger != null);
        SetSelectorDanger(Managers.U.enemyFlankedAttackZone.Contains(tile));
    }
    public void PlaceTileSelector(Tile tile)
    {
        if (tile == null) return;
        // With the mouse the selector snaps to the tile. Other control schemes tween it over a
        // delay derived from the distance to travel.
        if (Managers.INPUT.controlScheme == InputManager.ControlScheme.Mouse)
        {
            tileSelector.transform.parent.position = tile.highPos;
        }
        else
        {
            tileSelector.transform.parent.MoveTo(tile.highPos, Managers.INPUT.data.GetCursorMoveDelay(tileSelector.transform.parent.position.DistanceTo(tile.highPos)));
        }
    }
    public void HideTileSelector()
    {
        SetSelectorActive(false);
    }
    public void SetSelectorActive(bool active)
    {
        // The shader amount is 0.8 when shown and 0 when hidden. The other flags are 1 or 0.
        tileSelector.material.SetFloat("_Amount", 0.8f * active.ToInt());
    }
    public void SetSelectorEnemy(bool active)
    {
        tileSelector.material.SetFloat("_isOnEnnemy", active.ToInt());
    }
    public void SetSelectorInteract(bool active)
    {
        tileSelector.material.SetFloat("_isOnInteract", active.ToInt());
    }
    public void SetSelectorDanger(bool active)
    {
        tileSelector.material.SetFloat("_isDanger", active.ToInt());
    }

}
