// The engine's part for one combat room: the objects that the room's scene and the persistent
// managers hold, as far as the game's code reads them, with plain data values and blank
// placeholders for art. Data assets are ScriptableObject instances filled here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using ChocDino.UIFX;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EventSystem = UnityEngine.EventSystems.EventSystem;
using Object = UnityEngine.Object;

public static class CombatRoom
{
    public const string SceneName = "W1_Fight_01";

    // What the program and the tests look at once the room is loaded.
    public class Handles
    {
        public Unit hero;
        public Unit gunner;
        public Unit brute;
        public List<Unit> enemies => new List<Unit> { gunner, brute };
    }

    static readonly List<GameObject> roots = new List<GameObject>();
    static Transform prefabs;

    // Registers the room for its scene name and loads it; the handles are filled when it is built.
    public static Handles Load()
    {
        var h = new Handles();
        EngineHost.RegisterScene(SceneName, () => Build(h));
        SceneManager.LoadScene(SceneName);
        return h;
    }

    static void Build(Handles h)
    {
        roots.Clear();
        prefabs = Root("Prefabs").transform; // templates stay under an inactive root, as assets do
        if (SaveManager.instance == null) BuildPersistent();
        BuildRoom(h);
        roots.Where(r => r.transform != prefabs).ToList().ForEach(r => r.SetActive(true));
    }

    // ---------------------------------------------------------------- persistent managers
    static void BuildPersistent()
    {
        var metaData = Asset<MetaData>();
        metaData.achievementData = Asset<PlatformAchievementData>();
        var gameConfig = Asset<GameConfig>();
        gameConfig.metaData = metaData;
        var buildData = Asset<BuildData>();
        buildData.contentContext = BuildData.ContentContext.Full;
        buildData.storeData = Asset<StoreData>();
        buildData.gameConfig = gameConfig;
        var save = Root("SaveManager").AddComponent<SaveManager>();
        save.runtimeSettings = Asset<BuildRuntimeSettings>();
        save.runtimeSettings.currentBuildData = buildData;
        save.save = new Save();
        save.save.currentRun.currentRoom = 1; // the first room of a run, as the hub portal leaves it

        var input = Root("InputManager").AddComponent<InputManager>();
        input.data = Asset<InputManagerData>();
        input.data.pointerWakingUpDuration = 0.1f;
        input.data.firstMoveDelay = 0.3f;
        input.data.heldMoveDelay = 0.15f;
        input.data.cursorMoveDelay = 0.1f;
        input.playerInput = input.gameObject.AddComponent<PlayerInput>();
        input.playerInput.currentControlScheme = "Mouse & Keyboard";
        var go = input.gameObject;
        input.combat = go.AddComponent<InputsCombat>();
        input.dialogue = go.AddComponent<InputsDialogue>();
        input.powerSelect = go.AddComponent<InputsPowerSelect>();
        input.pause = go.AddComponent<InputsPause>();
        input.settings = go.AddComponent<InputsSettings>();
        input.merchant = go.AddComponent<InputsMerchant>();
        input.cheats = go.AddComponent<InputsCheats>();
        input.titleScreen = go.AddComponent<InputsTitleScreen>();
        input.cutscene = go.AddComponent<InputsCutscene>();
        input.uiPrompt = go.AddComponent<InputsUIPrompt>();
        input.credits = go.AddComponent<InputsCredits>();

        Root("SoundManager").AddComponent<SoundManager>();
        Root("RumbleManager").AddComponent<RumbleManager>();
        var music = Root("MusicManager").AddComponent<MusicManager>();
        var playlist = Asset<MusicPlaylistSoundData>();
        playlist.playlist.Add(Asset<MusicSongSoundData>());
        var md = music.musicData = Asset<MusicManagerSoundData>();
        md.mainMenuPlaylist = md.creditsPlaylist = md.world1Playlist = md.world2Playlist = md.world3Playlist = playlist;
        md.world1BossPlaylist = md.world2BossPlaylist = md.world3BossPlaylist = md.hellPlaylist = md.altarPlaylist = md.hubPlaylist = playlist;
    }

    // ---------------------------------------------------------------- the room
    static void BuildRoom(Handles h)
    {
        Root("EventSystem").AddComponent<EventSystem>();

        // Level
        var level = Root("LevelManager").AddComponent<LevelManager>();
        var ld = level.data = Asset<LevelManagerData>();
        var room = (ProcDifRoom)RuntimeHelpers.GetUninitializedObject(typeof(ProcDifRoom)); // a serialized entry
        room.world = ProcDifRoom.World.World1;
        room.type = ProcDifRoom.Type.Fight;
        room.difficultyMedium = room.difficultyHard = 1;
        ld.procDifRooms = new List<ProcDifRoom> { room };
        ld.defaultSkin = Prefab("DefaultSkin").AddComponent<Power>();
        ld.defaultSkin.skinMaterial = new Material((Shader)null);
        ld.mangoPrefab = Prefab("Mango").AddComponent<Power>();
        level.questCompletedFXPrefab = Prefab("QuestCompletedFX");

        // Board
        var board = Root("BoardManager").AddComponent<BoardManager>();
        var bd = board.data = Asset<BoardManagerData>();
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
        var world = board.world = Asset<WorldData>();
        world.directional = Color.white;
        world.intensity = 1f;
        world.waterPrefab = Prefab("Water");
        board.quest = Asset<QuestData>();
        board.quest.progressCondition = Quest.ProgressCondition.KillEnemies;
        var bt = board.transform;
        board.boardEssentialsHolder = Child("BoardEssentials", bt);
        board.VFXHolder = Child("VFX", bt);
        board.enemyShootHighlightHolder = Child("EnemyShootHighlights", bt);
        board.water = Child("Water", board.boardEssentialsHolder).gameObject;
        board.tileSelector = Child("Quad", Child("TileSelector", bt)).gameObject.AddComponent<MeshRenderer>();
        board.tileCursor = Child("TileCursor", bt);
        Child("Arrow", board.tileCursor);
        board.pathHighlight = Line("PathHighlight", bt);
        board.shootHighlight = Line("ShootHighlight", bt);
        board.shootHighlightCoverBlocking = Line("ShootHighlightCoverBlocking", bt);
        board.spearShootHighlight = Line("SpearShootHighlight", bt);
        board.flankingShootHighlight = Line("FlankingShootHighlight", bt);
        board.bullsEyeShootHighlight = Line("BullsEyeShootHighlight", bt);
        board.enemyShootHighlight = Prefab("EnemyShootHighlight").AddComponent<LineRenderer>();
        board.enemyShootHighlightBlocked = Prefab("EnemyShootHighlightBlocked").AddComponent<LineRenderer>();
        board.moveClickFXPrefab = Prefab("MoveClickFX");

        // A 7 x 7 floor of ground tiles, baked into the grid as the editor leaves it.
        var tilesHolder = Child("Tiles", bt);
        board.grid = new TileGrid();
        for (int x = 0; x < 7; x++)
        {
            var column = new TileGrid.Column(x);
            board.grid.columns.Add(column);
            for (int y = 0; y < 7; y++) column.tiles.Add(BuildTile(x, y, tilesHolder));
        }

        // Portals
        var portals = Root("PortalManager").AddComponent<PortalManager>();
        portals.singlePortal = BuildPortal("SinglePortal", portals.transform, new Vector2Int(0, 6));
        portals.leftPortal = BuildPortal("LeftPortal", portals.transform, new Vector2Int(2, 6));
        portals.rightPortal = BuildPortal("RightPortal", portals.transform, new Vector2Int(4, 6));
        portals.evilPortal = BuildPortal("EvilPortal", portals.transform, new Vector2Int(6, 6));
        portals.openFx = Prefab("PortalOpenFX");

        Root("ControlsManager").AddComponent<ControlsManager>();
        Root("AnalyticsManager").AddComponent<AnalyticsManager>();

        // Units
        var units = Root("UnitManager").AddComponent<UnitManager>();
        var ud = units.data = Asset<UnitManagerData>();
        ud.damageData = Asset<DamageTypeData>();
        ud.damageData.damages = new List<DamageType> { new DamageType { damageID = "base", damageFeedbackColor = Color.white } };
        ud.precisionLossPerTile = 3f;
        ud.delayAfterMiss = 0.3f;
        ud.precisionColors = ud.enemyPrecisionColors = ud.framerateColors =
            new List<UnitManagerData.ColorRange> { new UnitManagerData.ColorRange { minValue = -1, maxValue = 100000 } };
        ud.startTurnFX = Prefab("StartTurnFX");
        ud.attackNextTurnTooltip = new Tooltip.Content { title = "Attacks next turn", description = "This enemy attacks on its next turn." };

        var heroData = UnitDataOf(UnitData.Team.Ally, hp: 5, damage: 2, precision: 95, move: 3);
        h.hero = units.hero = BuildUnit("Hero", heroData, new Vector2Int(1, 1), ai: false);
        var gunnerData = UnitDataOf(UnitData.Team.Enemy, hp: 3, damage: 1, precision: 70, move: 2);
        gunnerData.behavior = Behavior(AIPatternMaker.Pattern.Carabiner, range: 6f);
        h.gunner = BuildUnit("Gunner", gunnerData, new Vector2Int(5, 5), ai: true);
        var bruteData = UnitDataOf(UnitData.Team.Enemy, hp: 4, damage: 1, precision: 90, move: 2);
        bruteData.behavior = Behavior(AIPatternMaker.Pattern.Melee, range: 1.5f);
        h.brute = BuildUnit("Brute", bruteData, new Vector2Int(5, 1), ai: true);

        // Started after the units, whose tiles and positions they read.
        BuildCamera();
        BuildUI();
    }

    static Tile BuildTile(int x, int y, Transform holder)
    {
        var go = Child($"Tile ({x},{y})", holder, new Vector3(x, 0, y)).gameObject;
        var tile = go.AddComponent<Tile>();
        tile.pos = new Vector2Int(x, y);
        tile.builder = go.AddComponent<TileBuilder>();
        tile.builder.tile = tile;
        tile.builder.biome = TileBuilder.Biome.Prairie;
        tile.tooltipTrigger = go.AddComponent<TooltipTrigger>();
        tile.baseVisuals = Child("BaseVisuals", go.transform);
        tile.visualsHolder = Child("Visuals", go.transform);
        tile.feedbackRenderer = Child("Feedback", go.transform).gameObject.AddComponent<MeshRenderer>();
        tile.feedbackRenderer2 = Child("Feedback2", go.transform).gameObject.AddComponent<MeshRenderer>();
        return tile;
    }

    static Portal BuildPortal(string name, Transform parent, Vector2Int pos)
    {
        var root = Child(name + "Root", parent, new Vector3(pos.x, 0, pos.y));
        var portal = Child(name, root).gameObject.AddComponent<Portal>();
        portal.trigger = Child("Trigger", portal.transform).gameObject.AddComponent<EventTrigger>();
        portal.trigger.tileArea.oldPosition = new Vector3(pos.x, 0, pos.y); // baked footprint
        Child("Sounds", portal.transform).gameObject.AddComponent<InteractibleSounds>();
        portal.meshRenderer = Child("Mesh", portal.transform).gameObject.AddComponent<MeshRenderer>();
        portal.triggerCollider = Child("TriggerCollider", portal.transform).gameObject;
        portal.triggerCollider.SetActive(false);
        portal.unlockedVisuals = Child("UnlockedVisuals", portal.transform).gameObject;
        portal.unlockedVisuals.SetActive(false);
        return portal;
    }

    static void BuildCamera()
    {
        var cam = Root("CameraManager").AddComponent<CameraManager>();
        var d = cam.data = Asset<CameraManagerData>();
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
        cam.camHolder = Child("CamHolder", cam.transform);
        cam.camHolder.rotation = Quaternion.Euler(55f, 225f, 0f); // orientation 0: the view of the iso grid
        cam.camTarget = Child("CamTarget", cam.transform);
        cam.camRef = Child("Main Camera", cam.camHolder, new Vector3(0, 0, -12)).gameObject.AddComponent<Camera>();
        cam.camRef.gameObject.tag = "MainCamera";
        cam.fogMoveCamera = Child("FogMoveCamera", cam.camRef.transform).gameObject.AddComponent<Camera>();
        cam.terrainCamera = Child("TerrainCamera", cam.camRef.transform).gameObject.AddComponent<Camera>();
        cam.dangerZoneCamera = Child("DangerZoneCamera", cam.camRef.transform).gameObject.AddComponent<Camera>();
        cam.standardVolume = Child("StandardVolume", cam.transform).gameObject.AddComponent<Volume>();
        cam.dangerPostProcess = Child("DangerVolume", cam.transform).gameObject.AddComponent<Volume>();
        cam.directionalLight = Child("Directional Light", cam.transform).gameObject.AddComponent<Light>();
    }

    static void BuildUI()
    {
        var ui = Root("UIManager").AddComponent<UIManager>();
        var t = ui.transform;
        ui.data = Asset<FeedbackData>();
        ui.data.white = Color.white;
        ui.data.red = Color.red;
        ui.data.green = Color.green;
        ui.data.blue = Color.blue;
        ui.data.yellow = Color.yellow;
        ui.transition = Child("Transition", t).gameObject.AddComponent<Transition>();
        ui.transition.image = ui.transition.gameObject.AddComponent<Image>();
        ui.savingText = Text("SavingText", t);
        ui.framerateText = Text("FramerateText", t);
        ui.enemyUIHolder = Child("EnemyUI", t);
        ui.textFeedbackHolder = Child("TextFeedbacks", t);
        ui.precisionCursor = Child("PrecisionCursor", t).gameObject;
        ui.precisionCursor.SetActive(false);
        ui.precisionCursorAnchor = ui.precisionCursor.AddComponent<PrecisionCursor>();
        ui.precisionCursorAnchor.holder = Child("Holder", ui.precisionCursor.transform);
        ui.precisionCursorText = Text("Text", ui.precisionCursorAnchor.holder);
        ui.precisionCursorBackgroundOutline = Child("Background", ui.precisionCursorAnchor.holder).gameObject.AddComponent<OutlineFilter>();

        var cursor = ui.cursorHolder = Child("Cursor", t).gameObject.AddComponent<CursorManager>();
        cursor.cursorHolder = cursor.transform;
        cursor.defaultCursor = Hidden("Default", cursor.transform);
        cursor.attackCursor = Hidden("Attack", cursor.transform);
        cursor.blindCursor = Hidden("Blind", cursor.transform);
        cursor.waitCursor = Hidden("Wait", cursor.transform);
        cursor.tooltipIndicator = Hidden("TooltipIndicator", cursor.transform);

        var hud = ui.hUD = Child("HUD", t).gameObject.AddComponent<HUD>();
        var ht = hud.transform;
        hud.bottomLeftHUD = Child("BottomLeft", ht);
        hud.bottomRightHUD = Child("BottomRight", ht);
        hud.hpHolder = Child("HP", hud.bottomLeftHUD);
        hud.powerIconHolder = Child("PowerIcons", hud.bottomRightHUD);
        hud.weaponIcon = Hidden("WeaponIcon", hud.bottomRightHUD).AddComponent<PowerIcon>();
        hud.weaponIcon.gameObject.AddComponent<Button>();
        hud.powerIconInfoCard = Hidden("PowerInfoCard", ht).AddComponent<PowerCard>();
        hud.critIcon = Child("CritIcon", hud.bottomLeftHUD).gameObject;
        hud.waitHUD = Child("Wait", hud.bottomRightHUD);
        hud.waitButton = Child("WaitButton", hud.waitHUD).gameObject.AddComponent<Button>();
        hud.coins = Text("Coins", ht);
        hud.moonShards = Text("MoonShards", ht);
        hud.bossSouls = Text("BossSouls", ht);
        hud.coinsCG = hud.coins.gameObject.AddComponent<CanvasGroup>();
        hud.moonShardsCG = hud.moonShards.gameObject.AddComponent<CanvasGroup>();
        hud.bossSoulsCG = hud.bossSouls.gameObject.AddComponent<CanvasGroup>();
        hud.runProgression = Text("RunProgression", ht);
        var heart = Prefab("Heart").AddComponent<HeartHPIcon>();
        heart.heartImage = heart.gameObject.AddComponent<Image>();
        hud.hpHeartPrefab = heart.gameObject;

        // Prefabs the UI instantiates: the floating text and the enemy info box.
        var feedback = Prefab("TextFeedback").AddComponent<TextFeedback>();
        feedback.tweener = Child("Tweener", feedback.transform);
        feedback.text = Text("Text", feedback.tweener);
        ui.textFeedbackPrefab = feedback;
        ui.aiInfoBoxPrefab = BuildInfoBoxPrefab();
    }

    static AIInfoBox BuildInfoBoxPrefab()
    {
        var box = Prefab("AIInfoBox").AddComponent<AIInfoBox>();
        var t = box.transform;
        box.healthBar = Child("HealthBar", t).gameObject.AddComponent<RectTransform>();
        box.healthBarMeter = Child("Meter", box.healthBar).gameObject.AddComponent<Image>();
        box.healthBarBlinker = Child("Blinker", box.healthBar).gameObject.AddComponent<Image>();
        box.healthBarBuffer = Child("Buffer", box.healthBar).gameObject.AddComponent<Image>();
        box.healthBarText = Text("HealthText", box.healthBar);
        box.skull = Child("Skull", t).gameObject;
        box.delay = Child("Delay", t).gameObject;
        box.delayText = Text("DelayText", box.delay.transform);
        box.nextAction = Child("NextAction", t).gameObject;
        box.nextActionTween = box.nextAction.AddComponent<Renrovio.CoolTween.TweenPositionYBy>();
        box.moveAction = Child("Move", box.nextAction.transform).gameObject;
        box.attackAction = Child("Attack", box.nextAction.transform).gameObject;
        box.castAction = Child("Cast", box.nextAction.transform).gameObject;
        box.castAction.AddComponent<Image>();
        box.sleepIcon = Child("Sleep", box.nextAction.transform).gameObject;
        box.precisionText = Text("Precision", box.nextAction.transform);
        box.iconsHolder = Child("Icons", t).gameObject;
        var icons = Child("Row", box.iconsHolder.transform);
        box.crownIcon = Child("Crown", icons).gameObject;
        box.blindIcon = Child("Blind", icons).gameObject;
        box.wakeupIcon = Child("Wakeup", icons).gameObject;
        box.armoredIcon = Child("Armored", icons).gameObject;
        box.bleedIcon = Child("Bleed", icons).gameObject;
        box.bleedIconText = Text("BleedText", box.bleedIcon.transform);
        box.stunIcon = Child("Stun", icons).gameObject;
        box.stunProtectionIcon = Child("StunProtection", icons).gameObject;
        box.ignoreOnKillIcon = Child("IgnoreOnKill", icons).gameObject;
        return box;
    }

    // ---------------------------------------------------------------- units
    static UnitData UnitDataOf(UnitData.Team team, int hp, int damage, int precision, int move)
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

    static AIBehavior Behavior(AIPatternMaker.Pattern pattern, float range)
    {
        var b = new AIBehavior { pattern = pattern };
        b.attacks = new List<AIAttackData> { new AIAttackData { attackMode = AIBehavior.AttackMode.Tile, range = range } };
        b.movement = new TileChoice { selector = new TileChoice.Selector { option = TileChoice.Selector.Option.DistanceToHero } };
        return b;
    }

    static Unit BuildUnit(string name, UnitData data, Vector2Int pos, bool ai)
    {
        var go = Root(name);
        go.transform.position = new Vector3(pos.x, 0, pos.y);
        var unit = go.AddComponent<Unit>();
        unit.data = data;
        unit.tooltipTrigger = go.AddComponent<TooltipTrigger>();
        unit.body = Child("Body", go.transform);
        unit.visuals = Child("Visuals", unit.body).gameObject;
        unit.renderers = new List<Renderer> { Child("Mesh", unit.visuals.transform).gameObject.AddComponent<SkinnedMeshRenderer>() };
        unit.feedbackHolder = Child("Feedbacks", go.transform);
        unit.gunPosition = Child("Gun", unit.body, new Vector3(0.3f, 1f, 0.4f));
        unit.mudFX = Child("MudFX", go.transform).gameObject.AddComponent<ParticleSystem>();

        // The animator sits on the body, with the receiver of its clips' events.
        unit.animator = unit.body.gameObject.AddComponent<Animator>();
        unit.animator.runtimeAnimatorController = Controller();
        unit.body.gameObject.AddComponent<UnitAnimationEvents>().unit = unit;

        if (ai)
        {
            var c = go.AddComponent<UnitControllerAI>();
            c.unit = unit;
            unit.controller = c;
        }
        else
        {
            var c = go.AddComponent<UnitControllerPlayer>();
            c.unit = unit;
            c.weaponHolder = Child("WeaponHolder", unit.body);
            c.skinHolder = unit.renderers[0] as SkinnedMeshRenderer;
            c.heroSounds = go.AddComponent<HeroSounds>();
            unit.controller = c;
        }
        return unit;
    }

    // The events that a unit's clips send, per trigger or state name (see UnitAnimationEvents).
    static RuntimeAnimatorController Controller()
    {
        AnimationEvent E(string f, float time, string s = "") => new AnimationEvent { functionName = f, time = time, stringParameter = s };
        var c = new RuntimeAnimatorController();
        c.events["RUN"] = new List<AnimationEvent> { E("Footstep", 0.1f, "Left"), E("Footstep", 0.35f, "Right") };
        c.events["ATTACK"] = new List<AnimationEvent> { E("AttackImpact", 0.3f) };
        c.events["HURT"] = new List<AnimationEvent> { E("FinishHurt", 0.35f) };
        c.events["DEATH"] = new List<AnimationEvent> { E("FinishDeath", 0.8f) };
        c.events["POWERUP_TO_IDLE"] = new List<AnimationEvent> { E("FinishPowerUp", 0.7f) };
        return c;
    }

    // ---------------------------------------------------------------- helpers
    static GameObject Root(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false); // woken once filled, as a loaded scene is
        roots.Add(go);
        return go;
    }

    static GameObject Prefab(string name) => Child(name, prefabs).gameObject;

    static Transform Child(string name, Transform parent, Vector3 localPos = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        return go.transform;
    }

    static GameObject Hidden(string name, Transform parent)
    {
        var go = Child(name, parent).gameObject;
        go.SetActive(false);
        return go;
    }

    static LineRenderer Line(string name, Transform parent) => Child(name, parent).gameObject.AddComponent<LineRenderer>();

    static TextMeshProUGUI Text(string name, Transform parent) => Child(name, parent).gameObject.AddComponent<TextMeshProUGUI>();

    static T Asset<T>() where T : ScriptableObject
    {
        return ScriptableObject.CreateInstance<T>();
    }
}
