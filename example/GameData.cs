// The data assets (ScriptableObjects and prefabs kept as assets), built once and shared by every
// scene, as asset files are; built anew after EngineHost.Reset. Plain values. Each area of the game
// fills its own part in its file (GameData.<Area>.cs) through the partial methods at the end.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using static Kit;

public static partial class GameData
{
    /// <summary>
    /// The transform of the inactive "Assets" holder that Ensure creates on each build.
    /// </summary>
    public static Transform assetsRoot;
    public static BuildRuntimeSettings runtimeSettings;
    public static BuildData buildData;
    public static GameConfig gameConfig;
    public static MetaData metaData;
    public static InputManagerData inputData;
    public static MusicManagerSoundData musicData;
    public static LevelManagerData levelData;
    public static BoardManagerData boardData;
    public static WorldData world;
    public static UnitManagerData unitData;
    public static CameraManagerData cameraData;
    public static FeedbackData feedbackData;
    public static PowerData powerData;
    public static QuestData killEnemies;
    public static UnitData hero, gunner, brute;

    /// <summary>
    /// True from the start of a build until a reset. After a reset, the next Ensure replaces every
    /// asset reference with new ones.
    /// </summary>
    static bool built;

    /// <summary>
    /// The static constructor runs once, before the first use of GameData. It subscribes the reset
    /// handler that lets a later Ensure rebuild.
    /// </summary>
    static GameData() => EngineHost.onReset += () => built = false;

    /// <summary>
    /// Call this before reading any field here. It builds everything on the first call and then
    /// does nothing until EngineHost.onReset clears the flag. The order matters. BuildCore comes
    /// first because every Fill reads levelData, boardData or unitData. FillFirstRun creates the
    /// power lists and minorPowerRarity, which FillHub and FillRunEnd add to and PowerOf reads.
    /// FillMeta runs last, so that its demo filter over allMinorPowers also reaches the two powers
    /// FillRunEnd appends, and so that its contentContext replaces the Full set in BuildCore.
    /// </summary>
    public static void Ensure()
    {
        if (built) return;
        // The flag is set before building, so an Ensure reached during the build returns at once
        // instead of starting a second build.
        built = true;
        var holder = new GameObject("Assets");
        holder.SetActive(false); // templates, as assets: never awake
        // Keeps the holder, and with it the shared templates, alive across scene loads.
        Object.DontDestroyOnLoad(holder);
        assetsRoot = holder.transform;
        BuildCore();
        FillTitle();
        FillFirstRun();
        FillHub();
        FillCombat();
        FillRunEnd();
        FillMeta();
    }

    /// <summary>
    /// Creates the assets every area needs and links them in a chain. metaData goes into
    /// gameConfig, gameConfig into buildData, and buildData into runtimeSettings.currentBuildData.
    /// </summary>
    static void BuildCore()
    {
        metaData = Asset<MetaData>();
        metaData.achievementData = Asset<PlatformAchievementData>();
        gameConfig = Asset<GameConfig>();
        gameConfig.metaData = metaData;
        buildData = Asset<BuildData>();
        // This is only a starting value: FillMeta overwrites it with GameData.content.
        buildData.contentContext = BuildData.ContentContext.Full;
        buildData.storeData = Asset<StoreData>();
        buildData.gameConfig = gameConfig;
        runtimeSettings = Asset<BuildRuntimeSettings>();
        runtimeSettings.currentBuildData = buildData;

        inputData = Asset<InputManagerData>();
        inputData.pointerWakingUpDuration = 0.1f;
        inputData.firstMoveDelay = 0.3f;
        inputData.heldMoveDelay = 0.15f;
        inputData.cursorMoveDelay = 0.1f;

        // A single playlist holding one song, assigned to every music slot below.
        var playlist = Asset<MusicPlaylistSoundData>();
        playlist.playlist.Add(Asset<MusicSongSoundData>());
        var md = musicData = Asset<MusicManagerSoundData>();
        md.mainMenuPlaylist = md.creditsPlaylist = md.world1Playlist = md.world2Playlist = md.world3Playlist = playlist;
        md.world1BossPlaylist = md.world2BossPlaylist = md.world3BossPlaylist = md.hellPlaylist = md.altarPlaylist = md.hubPlaylist = playlist;

        // The run's rooms, by position (currentRoom 1..9); each area fills its positions' fields and adds
        // the levels (scenes) that play them.
        var ld = levelData = Asset<LevelManagerData>();
        ProcDifRoom W1(ProcDifRoom.Type type) => Room(ProcDifRoom.World.World1, type);
        ProcDifRoom W2(ProcDifRoom.Type type) => Room(ProcDifRoom.World.World2, type);
        // Nine rooms, where position n sits at index n - 1. For example, Tutorial(2, ...) and
        // rooms[1] both reach the World1 PowerReward. EvilPortalPosition 5 reaches index 4, the
        // last World1 Fight before the Merchant.
        ld.procDifRooms = new List<ProcDifRoom>
        {
            W1(ProcDifRoom.Type.Fight), W1(ProcDifRoom.Type.PowerReward), W1(ProcDifRoom.Type.Fight),
            W1(ProcDifRoom.Type.Fight), W1(ProcDifRoom.Type.Fight), W1(ProcDifRoom.Type.Merchant),
            W1(ProcDifRoom.Type.Boss), W2(ProcDifRoom.Type.Fight), W2(ProcDifRoom.Type.Boss),
        };
        // Only the combat scene to begin with; FillFirstRun and FillRunEnd append the other
        // levels.
        ld.procDifLevels = new List<ProcDifLevel> { Level(CombatRoom.SceneName, ProcDifRoom.World.World1, ProcDifRoom.Type.Fight) };
        ld.defaultSkin = AssetPrefab("DefaultSkin").AddComponent<Power>();
        ld.defaultSkin.skinMaterial = new Material((Shader)null);
        // A bare Power here. FillRunEnd gives it its price, adds its heal effect and bakes it.
        ld.mangoPrefab = AssetPrefab("Mango").AddComponent<Power>();

        var bd = boardData = Asset<BoardManagerData>();
        // Only the Ground floor and the None cover get data: a ground tile costs 1 to leave and
        // moves at normal speed.
        bd.floorDatas[TileBuilder.Floor.Ground] = Asset<TileFloorData>();
        bd.floorDatas[TileBuilder.Floor.Ground].costToExit = 1;
        bd.floorDatas[TileBuilder.Floor.Ground].moveSpeedMultiplier = 1f;
        bd.coverDatas[TileBuilder.Cover.None] = Asset<TileCoverData>();
        bd.coverDatas[TileBuilder.Cover.None].walkable = bd.coverDatas[TileBuilder.Cover.None].seeThrough = true;
        bd.lineOfSightDistance = 8;
        bd.fogGradientStrength = 40;
        bd.deepWaterAltitude = -3f;
        bd.tideSteps = 4;
        bd.seeBehindDelay = 0.2f;
        world = Asset<WorldData>();
        world.directional = Color.white;
        world.intensity = 1f;
        world.waterPrefab = AssetPrefab("Water");
        killEnemies = Asset<QuestData>();
        killEnemies.progressCondition = Quest.ProgressCondition.KillEnemies;

        var ud = unitData = Asset<UnitManagerData>();
        ud.damageData = Asset<DamageTypeData>();
        ud.damageData.damages = new List<DamageType> { new DamageType { damageID = "base", damageFeedbackColor = Color.white } };
        ud.precisionLossPerTile = 3f;
        ud.delayAfterMiss = 0.3f;
        // The chained assignment puts one list instance in all three fields. Its single range runs
        // from -1 to 100000, so nearly any value falls in it.
        ud.precisionColors = ud.enemyPrecisionColors = ud.framerateColors =
            new List<UnitManagerData.ColorRange> { new UnitManagerData.ColorRange { minValue = -1, maxValue = 100000 } };
        ud.startTurnFX = AssetPrefab("StartTurnFX");
        ud.attackNextTurnTooltip = new Tooltip.Content { title = "Attacks next turn", description = "This enemy attacks on its next turn." };

        // The hero is the only Ally here; the enemies below also get a Behavior.
        hero = UnitDataOf(UnitData.Team.Ally, hp: 5, damage: 2, precision: 95, move: 3);
        gunner = UnitDataOf(UnitData.Team.Enemy, hp: 3, damage: 1, precision: 70, move: 2);
        gunner.behavior = Behavior(AIPatternMaker.Pattern.Carabiner, range: 6f);
        brute = UnitDataOf(UnitData.Team.Enemy, hp: 4, damage: 1, precision: 90, move: 2);
        brute.behavior = Behavior(AIPatternMaker.Pattern.Melee, range: 1.5f);

        powerData = Asset<PowerData>();
        powerData.RewardBuffGenericFX = AssetPrefab("RewardBuffGenericFX");

        var d = cameraData = Asset<CameraManagerData>();
        d.heroTargetBodyPart = Unit.BodyPart.FEET;
        d.distanceToHero = -12;
        d.angle = -55; // Start turns the holder by -angle about x: 55 degrees down
        d.forwardOffset = 0.5f;
        d.farSightForwardOffset = 2;
        d.scrollSize = 10;
        d.zoomOutMax = -3;
        d.zoomInMax = 3;
        d.orientationSpeed = 1f;
        d.maxOrientation = 45f;
        d.orientationDamping = 0.01f;
        d.orientationResetTime = 1f;
        d.orientationResetAngle = 5f;
        d.shakeCurve = AnimationCurve.Linear(0, 0, 1, 1);
        d.smallShake = new CameraManager.ShakeParams(0.1f, 0.2f);
        d.mediumShake = new CameraManager.ShakeParams(0.2f, 0.3f);
        d.bigShake = new CameraManager.ShakeParams(0.4f, 0.5f);

        feedbackData = Asset<FeedbackData>();
        feedbackData.white = Color.white;
        feedbackData.red = Color.red;
        feedbackData.green = Color.green;
        feedbackData.blue = Color.blue;
        feedbackData.yellow = Color.yellow;
    }

    // Each area's part of the data (its file: GameData.<Area>.cs).
    static partial void FillTitle();
    static partial void FillFirstRun();
    static partial void FillHub();
    static partial void FillCombat();
    static partial void FillRunEnd();
    static partial void FillMeta();

    // ---------------------------------------------------------------- helpers
    public static ProcDifRoom Room(ProcDifRoom.World world, ProcDifRoom.Type type)
    {
        // GetUninitializedObject runs no constructor and no field initializers, so every field
        // starts as zero or null. The lists, tutorialLevel and evilPortalCondition are filled
        // below so they start empty rather than null.
        var room = (ProcDifRoom)RuntimeHelpers.GetUninitializedObject(typeof(ProcDifRoom)); // a serialized entry
        room.world = world;
        room.type = type;
        // Both difficulties default to 1; FillMeta raises the demo's last room to 2.
        room.difficultyMedium = room.difficultyHard = 1;
        room.rewardBag = new List<RewardSpawner.Reward>();
        room.tutorialRewardBag = new List<RewardSpawner.Reward>();
        room.tutorialLevel = "";
        room.evilPortalCondition = new LifetimeQuest();
        return room;
    }

    /// <summary>
    /// The unlock condition is a LifetimeQuest with its default values.
    /// </summary>
    public static ProcDifLevel Level(string scene, ProcDifRoom.World world, ProcDifRoom.Type type)
        => new ProcDifLevel { level = scene, world = world, type = type, unlockCondition = new LifetimeQuest() };

    /// <summary>
    /// Sets five base stats: health, damage, precision with a "%" suffix, move with " tiles", and
    /// crit at 0%. For example, hp 5 gives maxHealth 5 with an empty suffix. Callers that need more
    /// (behaviour, evasion) set it on the returned asset.
    /// </summary>
    public static UnitData UnitDataOf(UnitData.Team team, int hp, int damage, int precision, int move)
    {
        var d = Asset<UnitData>();
        d.team = team;
        d.delay = 2;
        d.visualsSpeed = 4f;
        d.healthBarWidth = 100;
        d.baseStats = new UnitStats();
        d.baseStats.maxHealth = new Stat(hp, "");
        d.baseStats.damage = new Stat(damage, "");
        d.baseStats.precision = new Stat(precision, "%");
        d.baseStats.moveSpeed = new Stat(move, " tiles");
        d.baseStats.crit = new Stat(0, "%");
        return d;
    }

    /// <summary>
    /// One attack, aimed at tiles within range. Melee callers pass 1.5 and Carabiner callers pass
    /// 6. Movement chooses tiles by their distance to the hero.
    /// </summary>
    public static AIBehavior Behavior(AIPatternMaker.Pattern pattern, float range)
    {
        var b = new AIBehavior { pattern = pattern };
        b.attacks = new List<AIAttackData> { new AIAttackData { attackMode = AIBehavior.AttackMode.Tile, range = range } };
        b.movement = new TileChoice { selector = new TileChoice.Selector { option = TileChoice.Selector.Option.DistanceToHero } };
        return b;
    }
}
