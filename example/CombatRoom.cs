// The engine's part for a combat room's scene: the objects that a room holds, as far as the game's
// code reads them, with blank placeholders for art. One builder serves every room scene, varied by
// its RoomSpec (board size, hero, enemies, quest, and what else the room holds); the data assets come
// from GameData.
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
using static Kit;
using EventSystem = UnityEngine.EventSystems.EventSystem;
using Object = UnityEngine.Object;

// What one room scene holds besides the common objects.
public class RoomSpec
{
    /// <summary>
    /// The key that Register passes to Kit.Scene, so the room's builder runs when a scene of this
    /// name is loaded.
    /// </summary>
    public string scene;
    /// <summary>
    /// The hero's board cell: x becomes world x and y becomes world z in BuildUnit, so the default
    /// (1, 1) places the hero at world (1, 0, 1).
    /// </summary>
    public Vector2Int heroPos = new Vector2Int(1, 1);
    /// <summary>
    /// Each entry becomes an AI unit stored in Handles.units under its name; two entries with the
    /// same name both get built, but the second replaces the first in the dictionary.
    /// </summary>
    public List<(string name, UnitData data, Vector2Int pos)> enemies = new List<(string, UnitData, Vector2Int)>();
    /// <summary>
    /// When left null, BuildRoom gives the board GameData.killEnemies instead.
    /// </summary>
    public QuestData quest;
    public bool hub; // the Hub scene: BoardManager.isHub, no fight
    /// <summary>
    /// Only matters outside the hub: the board's flag is enableFight &amp;&amp; !hub, so a hub room
    /// never fights even with this left true.
    /// </summary>
    public bool enableFight = true;
    /// <summary>
    /// Invoked with the filled handles after the hero and enemies exist, before the area steps,
    /// camera and UI, so a room's extras can read units and tiles but not the UI.
    /// </summary>
    public Action<CombatRoom.Handles> extras; // the room's own objects, built after the units
}

public static partial class CombatRoom
{
    /// <summary>
    /// The scene that FirstFight builds and that Load registers and loads.
    /// </summary>
    public const string SceneName = "W1_Fight_01";

    // What the program and the tests look at once a room is loaded.
    public class Handles
    {
        /// <summary>
        /// The spec of the room that filled these handles, set by Build before anything is built.
        /// </summary>
        public RoomSpec spec;
        public Unit hero;
        public LevelManager level;
        public BoardManager board;
        public PortalManager portals;
        /// <summary>
        /// Holds the spec's enemies keyed by their names; the hero lives only in the hero field.
        /// </summary>
        public Dictionary<string, Unit> units = new Dictionary<string, Unit>();
        /// <summary>
        /// Returns null when the room has no enemy named exactly "Gunner"; brute below works the
        /// same way.
        /// </summary>
        public Unit gunner => units.GetValueOrDefault("Gunner");
        public Unit brute => units.GetValueOrDefault("Brute");
        /// <summary>
        /// Builds a new list on every read, so changes to the returned list do not touch the
        /// dictionary.
        /// </summary>
        public List<Unit> enemies => units.Values.ToList();
    }

    /// <summary>
    /// The handles of the room built last; Build sets it before BuildRoom runs, and BuildPortal
    /// reads current.spec.hub, so BuildRoom called directly needs current already set with a spec.
    /// </summary>
    public static Handles current;

    // The example's first fight: a ranged Gunner and a melee Brute.
    public static RoomSpec FirstFight() => new RoomSpec
    {
        scene = SceneName,
        enemies = { ("Gunner", GameData.gunner, new Vector2Int(5, 5)), ("Brute", GameData.brute, new Vector2Int(5, 1)) },
    };

    // Registers a room for its scene name.
    public static void Register(Func<RoomSpec> spec) => Kit.Scene(spec().scene, () => Build(spec()));

    // Registers the first fight and loads it; the handles are filled when it is built.
    public static Handles Load()
    {
        // These handles are returned empty and only filled when the scene's registered callback
        // runs Build with this same instance.
        var h = new Handles();
        // The callback captures h, so the build fills the object the caller holds rather than a
        // new one.
        Kit.Scene(SceneName, () => { Build(FirstFight(), h); });
        // The load only starts the scene; the handles are still unfilled when Load returns.
        SceneManager.LoadScene(SceneName);
        return h;
    }

    /// <summary>
    /// Called with no handles from Register, and with the caller's handles from Load.
    /// </summary>
    static void Build(RoomSpec spec, Handles h = null)
    {
        // Register's path passes null here, so it gets fresh handles, which current then exposes.
        h ??= new Handles();
        h.spec = spec;
        // Set before BuildRoom because BuildPortal picks each portal's listener from current.spec.
        current = h;
        // A room that the game starts in (a test's shortcut) is the run's first room, as the hub portal leaves it.
        if (Persistent.builtInThisScene != null) Persistent.builtInThisScene.save.currentRun.currentRoom = 1;
        // Builds into the handles Build just stored in current.
        BuildRoom(h);
    }

    // ---------------------------------------------------------------- the room
    public static void BuildRoom(Handles h)
    {
        // Created first so the scene has an input event system before any UI exists.
        Root("EventSystem").AddComponent<EventSystem>();

        var spec = h.spec;
        // Level
        var level = h.level = Root("LevelManager").AddComponent<LevelManager>();
        level.data = GameData.levelData;
        level.questCompletedFXPrefab = Prefab("QuestCompletedFX");
        // No constructor or field initializer runs, so every field of this Quest starts as zero,
        // false or null.
        level.mainQuest = (Quest)RuntimeHelpers.GetUninitializedObject(typeof(Quest)); // a serialized default, as Unity leaves it

        // Board
        var board = h.board = Root("BoardManager").AddComponent<BoardManager>();
        board.data = GameData.boardData;
        board.world = GameData.world;
        // A spec without a quest falls back to the kill-enemies quest.
        board.quest = spec.quest ?? GameData.killEnemies;
        board.isHub = spec.hub;
        // Example: hub = true with enableFight = true gives false; hub = false keeps the spec's
        // value.
        board.enableFight = spec.enableFight && !spec.hub;
        var bt = board.transform;
        board.boardEssentialsHolder = Child("BoardEssentials", bt);
        board.VFXHolder = Child("VFX", bt);
        board.enemyShootHighlightHolder = Child("EnemyShootHighlights", bt);
        // Water is parented under the essentials holder, so that holder must exist first.
        board.water = Child("Water", board.boardEssentialsHolder).gameObject;
        // The selector's renderer sits on a Quad child of a TileSelector child of the board.
        board.tileSelector = Child("Quad", Child("TileSelector", bt)).gameObject.AddComponent<MeshRenderer>();
        board.tileCursor = Child("TileCursor", bt);
        Child("Arrow", board.tileCursor);
        board.pathHighlight = Line("PathHighlight", bt);
        board.shootHighlight = Line("ShootHighlight", bt);
        board.shootHighlightCoverBlocking = Line("ShootHighlightCoverBlocking", bt);
        board.spearShootHighlight = Line("SpearShootHighlight", bt);
        board.flankingShootHighlight = Line("FlankingShootHighlight", bt);
        board.bullsEyeShootHighlight = Line("BullsEyeShootHighlight", bt);
        // These two are prefabs with a LineRenderer added, unlike the highlight lines above, which
        // are children of the board.
        board.enemyShootHighlight = Prefab("EnemyShootHighlight").AddComponent<LineRenderer>();
        board.enemyShootHighlightBlocked = Prefab("EnemyShootHighlightBlocked").AddComponent<LineRenderer>();
        board.moveClickFXPrefab = Prefab("MoveClickFX");
        // What the hero drops when it dies: its coins and its powers.
        board.coinsLostPrefab = Prefab("CoinsLost");
        board.weaponLostPrefab = Prefab("WeaponLost");
        board.cardLostPrefab = Prefab("CardLost");
        board.minorPowerLostPrefab = Prefab("MinorPowerLost");
        board.scrollLostPrefab = Prefab("ScrollLost");
        board.relicLostPrefab = Prefab("RelicLost");
        board.defaultWeapon = GameData.defaultWeapon;

        // A 7 x 7 floor of ground tiles, baked into the grid as the editor leaves it.
        var tilesHolder = Child("Tiles", bt);
        // The grid is rebuilt for each room; the loops below fill it column by column.
        board.grid = new TileGrid();
        for (int x = 0; x < 7; x++)
        {
            // Column x receives tiles y = 0..6 in order, so columns[x].tiles[y] is the tile at (x,
            // y); the 49 tiles sit at world (x, 0, y).
            var column = new TileGrid.Column(x);
            board.grid.columns.Add(column);
            // BuildUnit does not check positions against this 0..6 range, so a spec cell outside
            // it gets a unit with no tile beneath it.
            for (int y = 0; y < 7; y++) column.tiles.Add(BuildTile(x, y, tilesHolder));
        }

        // Portals
        var portals = h.portals = Root("PortalManager").AddComponent<PortalManager>();
        // The four portals share the far row y = 6, at x = 0, 2, 4 and 6.
        portals.singlePortal = BuildPortal("SinglePortal", portals.transform, new Vector2Int(0, 6));
        portals.leftPortal = BuildPortal("LeftPortal", portals.transform, new Vector2Int(2, 6));
        portals.rightPortal = BuildPortal("RightPortal", portals.transform, new Vector2Int(4, 6));
        portals.evilPortal = BuildPortal("EvilPortal", portals.transform, new Vector2Int(6, 6));
        // Only the evil portal starts inactive; the other three stay active and rely on their own
        // inactive colliders and visuals.
        portals.evilPortal.gameObject.SetActive(false); // until the room's evil portal activates it
        portals.openFx = Prefab("PortalOpenFX");
        portals.teleportFx = Prefab("TeleportFX");
        portals.teleportFxEvil = Prefab("TeleportFXEvil");

        Root("ControlsManager").AddComponent<ControlsManager>();
        Root("AnalyticsManager").AddComponent<AnalyticsManager>();

        // Units
        var units = Root("UnitManager").AddComponent<UnitManager>();
        units.data = GameData.unitData;
        units.powerData = GameData.powerData;
        // The hero is built before any enemy and is not added to h.units.
        h.hero = units.hero = BuildUnit("Hero", GameData.hero, spec.heroPos, ai: false);
        // Enemies are built in list order, each one an AI controller.
        foreach (var (name, data, pos) in spec.enemies) h.units[name] = BuildUnit(name, data, pos, ai: true);
        // Extras run before the area steps, so those steps can see what the room added.
        spec.extras?.Invoke(h);
        AddFirstRun(h);
        AddHub(h);
        AddCombat(h);
        AddRunEnd(h);
        AddMeta(h);

        // Started after the units, whose tiles and positions they read.
        BuildCamera();
        // The UI is built last, after the camera.
        BuildUI();
    }

    public static Tile BuildTile(int x, int y, Transform holder)
    {
        // Each tile's object is named by its coordinates and placed at world (x, 0, y) under the
        // Tiles holder.
        var go = Child($"Tile ({x},{y})", holder, new Vector3(x, 0, y)).gameObject;
        var tile = go.AddComponent<Tile>();
        tile.pos = new Vector2Int(x, y);
        tile.builder = go.AddComponent<TileBuilder>();
        // The builder gets a back-reference to its tile, and every tile uses the Prairie biome.
        tile.builder.tile = tile;
        tile.builder.biome = TileBuilder.Biome.Prairie;
        tile.tooltipTrigger = go.AddComponent<TooltipTrigger>();
        tile.baseVisuals = Child("BaseVisuals", go.transform);
        tile.visualsHolder = Child("Visuals", go.transform);
        tile.feedbackRenderer = Child("Feedback", go.transform).gameObject.AddComponent<MeshRenderer>();
        tile.feedbackRenderer2 = Child("Feedback2", go.transform).gameObject.AddComponent<MeshRenderer>();
        return tile;
    }

    public static Portal BuildPortal(string name, Transform parent, Vector2Int pos)
    {
        // The root carries the world position and the portal sits on a child of it, so moving the
        // portal object does not move its placement.
        var root = Child(name + "Root", parent, new Vector3(pos.x, 0, pos.y));
        var portal = Child(name, root).gameObject.AddComponent<Portal>();
        portal.trigger = Child("Trigger", portal.transform).gameObject.AddComponent<EventTrigger>();
        // The trigger's footprint is written once here from the same cell as the root.
        portal.trigger.tileArea.oldPosition = new Vector3(pos.x, 0, pos.y); // baked footprint
        portal.trigger.triggerOnce = false; // a step before it opens does nothing; once open, a step enters
        // The listener is chosen once at build time from current.spec.hub; a hub room gets
        // CheckAscensionOrEnter for all four portals.
        portal.trigger.OnTrigger.AddListener(current.spec.hub ? portal.CheckAscensionOrEnter : portal.Enter); // the hub portal first offers the Calamity level
        Child("Sounds", portal.transform).gameObject.AddComponent<InteractibleSounds>();
        portal.meshRenderer = Child("Mesh", portal.transform).gameObject.AddComponent<MeshRenderer>();
        portal.triggerCollider = Child("TriggerCollider", portal.transform).gameObject;
        // The trigger collider and the unlocked visuals both start inactive.
        portal.triggerCollider.SetActive(false);
        portal.unlockedVisuals = Child("UnlockedVisuals", portal.transform).gameObject;
        portal.unlockedVisuals.SetActive(false);
        return portal;
    }

    public static void BuildCamera()
    {
        var cam = Root("CameraManager").AddComponent<CameraManager>();
        cam.data = GameData.cameraData;
        cam.camHolder = Child("CamHolder", cam.transform);
        // A pitch of 55° and a yaw of 225° give the grid's diagonal view.
        cam.camHolder.rotation = Quaternion.Euler(55f, 225f, 0f); // orientation 0: the view of the iso grid
        cam.camTarget = Child("CamTarget", cam.transform);
        // The main camera sits 12 units back along the holder's local z, so turning the holder
        // swings it around the holder's origin.
        cam.camRef = Child("Main Camera", cam.camHolder, new Vector3(0, 0, -12)).gameObject.AddComponent<Camera>();
        // This tag is what lets Camera.main find this camera.
        cam.camRef.gameObject.tag = "MainCamera";
        // The three extra cameras are children of the main camera, so they follow its position and
        // rotation.
        cam.fogMoveCamera = Child("FogMoveCamera", cam.camRef.transform).gameObject.AddComponent<Camera>();
        cam.terrainCamera = Child("TerrainCamera", cam.camRef.transform).gameObject.AddComponent<Camera>();
        cam.dangerZoneCamera = Child("DangerZoneCamera", cam.camRef.transform).gameObject.AddComponent<Camera>();
        cam.standardVolume = Child("StandardVolume", cam.transform).gameObject.AddComponent<Volume>();
        cam.dangerPostProcess = Child("DangerVolume", cam.transform).gameObject.AddComponent<Volume>();
        cam.cinematicVolume = Child("CinematicVolume", cam.transform).gameObject.AddComponent<Volume>();
        cam.directionalLight = Child("Directional Light", cam.transform).gameObject.AddComponent<Light>();
    }

    public static void BuildUI()
    {
        var ui = Root("UIManager").AddComponent<UIManager>();
        var t = ui.transform;
        ui.data = GameData.feedbackData;
        ui.transition = Child("Transition", t).gameObject.AddComponent<Transition>();
        // The transition's image is placed on the transition's own object.
        ui.transition.image = ui.transition.gameObject.AddComponent<Image>();
        ui.savingText = Text("SavingText", t);
        ui.framerateText = Text("FramerateText", t);
        ui.enemyUIHolder = Child("EnemyUI", t);
        ui.textFeedbackHolder = Child("TextFeedbacks", t);
        ui.precisionCursor = Child("PrecisionCursor", t).gameObject;
        // The cursor is deactivated before its components are added, so it starts hidden.
        ui.precisionCursor.SetActive(false);
        ui.precisionCursorAnchor = ui.precisionCursor.AddComponent<PrecisionCursor>();
        ui.precisionCursorAnchor.holder = Child("Holder", ui.precisionCursor.transform);
        // The cursor text goes under the anchor's holder, together with the outlined background.
        ui.precisionCursorText = Text("Text", ui.precisionCursorAnchor.holder);
        ui.precisionCursorBackgroundOutline = Child("Background", ui.precisionCursorAnchor.holder).gameObject.AddComponent<OutlineFilter>();

        var cursor = ui.cursorHolder = Child("Cursor", t).gameObject.AddComponent<CursorManager>();
        // The cursor manager is its own holder; the five cursors below are its children.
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
        // Hidden returns a GameObject, so the weapon icon gets its PowerIcon and a Button on that
        // hidden object.
        hud.weaponIcon = Hidden("WeaponIcon", hud.bottomRightHUD).AddComponent<PowerIcon>();
        hud.weaponIcon.gameObject.AddComponent<Button>();
        hud.powerIconInfoCard = Hidden("PowerInfoCard", ht).AddComponent<PowerCard>();
        hud.critIcon = Child("CritIcon", hud.bottomLeftHUD).gameObject;
        hud.waitHUD = Child("Wait", hud.bottomRightHUD);
        hud.waitButton = Child("WaitButton", hud.waitHUD).gameObject.AddComponent<Button>();
        hud.coins = Text("Coins", ht);
        hud.moonShards = Text("MoonShards", ht);
        hud.bossSouls = Text("BossSouls", ht);
        // Each currency text gets a CanvasGroup on the same object, which the HUD stores
        // separately from the text.
        hud.coinsCG = hud.coins.gameObject.AddComponent<CanvasGroup>();
        hud.moonShardsCG = hud.moonShards.gameObject.AddComponent<CanvasGroup>();
        hud.bossSoulsCG = hud.bossSouls.gameObject.AddComponent<CanvasGroup>();
        hud.runProgression = Text("RunProgression", ht);
        hud.calamityProgression = Text("CalamityProgression", ht);
        var heart = Prefab("Heart").AddComponent<HeartHPIcon>();
        heart.heartImage = heart.gameObject.AddComponent<Image>();
        // The HUD keeps the heart prefab's GameObject, not its HeartHPIcon component.
        hud.hpHeartPrefab = heart.gameObject;
        // The lifetime unlock banner: its label and the group it fades; the holder lists the newest first.
        hud.lifetimeAchievementsHolder = Child("LifetimeAchievements", ht);
        var banner = Prefab("LifetimeAchievement").AddComponent<LifetimeAchievementVisuals>();
        banner.labelText = Text("Label", banner.transform);
        banner.canvasGroup = banner.gameObject.AddComponent<CanvasGroup>();
        // The HUD stores the banner prefab as its component, with its label and canvas group
        // already attached.
        hud.lifetimeAchievementVisualsPrefab = banner;

        // Prefabs the UI instantiates: the floating text and the enemy info box.
        var feedback = Prefab("TextFeedback").AddComponent<TextFeedback>();
        feedback.tweener = Child("Tweener", feedback.transform);
        // The feedback text sits under the tweener, so moving the tweener moves the text.
        feedback.text = Text("Text", feedback.tweener);
        ui.textFeedbackPrefab = feedback;
        // The enemy info box prefab is built separately by BuildInfoBoxPrefab.
        ui.aiInfoBoxPrefab = BuildInfoBoxPrefab();
        // Each area's UI step runs after all the common UI exists, so it can reach any field set
        // above.
        AddFirstRunUI(ui);
        AddHubUI(ui);
        AddCombatUI(ui);
        AddRunEndUI(ui);
        AddMetaUI(ui);
    }

    // What each area adds to every room and to its UI (its file: CombatRoom.<Area>.cs).
    static partial void AddFirstRun(Handles h);
    /// <summary>
    /// A partial method with no implementing declaration is removed along with its calls, so an
    /// area without its file adds nothing and builds anyway.
    /// </summary>
    static partial void AddHub(Handles h);
    static partial void AddCombat(Handles h);
    static partial void AddRunEnd(Handles h);
    static partial void AddMeta(Handles h);
    static partial void AddFirstRunUI(UIManager ui);
    static partial void AddHubUI(UIManager ui);
    static partial void AddCombatUI(UIManager ui);
    static partial void AddRunEndUI(UIManager ui);
    static partial void AddMetaUI(UIManager ui);

    public static AIInfoBox BuildInfoBoxPrefab()
    {
        // The box is a prefab that the UI instantiates per enemy; its fields point into the
        // prefab's own hierarchy.
        var box = Prefab("AIInfoBox").AddComponent<AIInfoBox>();
        var t = box.transform;
        box.healthBar = Child("HealthBar", t).gameObject.AddComponent<RectTransform>();
        // Meter, blinker and buffer are three images stacked under the health bar, with the health
        // text beside them.
        box.healthBarMeter = Child("Meter", box.healthBar).gameObject.AddComponent<Image>();
        box.healthBarBlinker = Child("Blinker", box.healthBar).gameObject.AddComponent<Image>();
        box.healthBarBuffer = Child("Buffer", box.healthBar).gameObject.AddComponent<Image>();
        box.healthBarText = Text("HealthText", box.healthBar);
        box.skull = Child("Skull", t).gameObject;
        box.delay = Child("Delay", t).gameObject;
        box.delayText = Text("DelayText", box.delay.transform);
        box.nextAction = Child("NextAction", t).gameObject;
        // The tween sits on the next-action object, the parent of the move, attack, cast and sleep
        // icons.
        box.nextActionTween = box.nextAction.AddComponent<Renrovio.CoolTween.TweenPositionYBy>();
        box.moveAction = Child("Move", box.nextAction.transform).gameObject;
        box.attackAction = Child("Attack", box.nextAction.transform).gameObject;
        box.castAction = Child("Cast", box.nextAction.transform).gameObject;
        box.castAction.AddComponent<Image>();
        box.sleepIcon = Child("Sleep", box.nextAction.transform).gameObject;
        box.precisionText = Text("Precision", box.nextAction.transform);
        box.iconsHolder = Child("Icons", t).gameObject;
        // All status icons share one Row under the icons holder; only bleed carries a count text.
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
    public static Unit BuildUnit(string name, UnitData data, Vector2Int pos, bool ai)
    {
        var go = Root(name);
        // Board cell (x, y) becomes world (x, 0, y), matching the tiles.
        go.transform.position = new Vector3(pos.x, 0, pos.y);
        var unit = go.AddComponent<Unit>();
        unit.data = data;
        unit.tooltipTrigger = go.AddComponent<TooltipTrigger>();
        // Leaving a unit's hover forwards to its tooltip trigger's HoverExit.
        unit.OnHoverExit.AddListener(unit.tooltipTrigger.HoverExit);
        unit.body = Child("Body", go.transform);
        unit.visuals = Child("Visuals", unit.body).gameObject;
        // There is exactly one renderer, a SkinnedMeshRenderer; the player branch reads
        // renderers[0] as that type.
        unit.renderers = new List<Renderer> { Child("Mesh", unit.visuals.transform).gameObject.AddComponent<SkinnedMeshRenderer>() };
        unit.feedbackHolder = Child("Feedbacks", go.transform);
        // The gun point is offset from the body, so it turns with the body and not with the root.
        unit.gunPosition = Child("Gun", unit.body, new Vector3(0.3f, 1f, 0.4f));
        unit.mudFX = Child("MudFX", go.transform).gameObject.AddComponent<ParticleSystem>();

        // The animator sits on the body, with the receiver of its clips' events.
        unit.animator = unit.body.gameObject.AddComponent<Animator>();
        unit.animator.runtimeAnimatorController = Controller();
        // The events receiver sits on the body beside the animator, since the clip events in
        // Controller are sent there.
        unit.body.gameObject.AddComponent<UnitAnimationEvents>().unit = unit;

        if (ai)
        {
            // Enemies get an AI controller wired both ways: controller to unit and unit to
            // controller.
            var c = go.AddComponent<UnitControllerAI>();
            c.unit = unit;
            unit.controller = c;
        }
        else
        {
            var c = go.AddComponent<UnitControllerPlayer>();
            c.unit = unit;
            unit.isVisible = true; // as the hero's prefab holds it: SetVisible never changes a player's unit
            // Only the hero gets a weapon holder, a skin reference and hero sounds.
            c.weaponHolder = Child("WeaponHolder", unit.body);
            c.skinHolder = unit.renderers[0] as SkinnedMeshRenderer;
            c.heroSounds = go.AddComponent<HeroSounds>();
            unit.controller = c;
        }
        return unit;
    }

    // The events that a unit's clips send, per trigger or state name (see UnitAnimationEvents).
    public static RuntimeAnimatorController Controller()
    {
        // The local helper builds one event; its string parameter defaults to empty, so only the
        // footsteps carry one.
        AnimationEvent E(string f, float time, string s = "") => new AnimationEvent { functionName = f, time = time, stringParameter = s };
        var c = new RuntimeAnimatorController();
        // The run clip sends two footsteps, Left at 0.1 and Right at 0.35 on the clip's time.
        c.events["RUN"] = new List<AnimationEvent> { E("Footstep", 0.1f, "Left"), E("Footstep", 0.35f, "Right") };
        c.events["ATTACK"] = new List<AnimationEvent> { E("AttackImpact", 0.3f) };
        c.events["HURT"] = new List<AnimationEvent> { E("FinishHurt", 0.35f) };
        // A new controller is built on each call, so no unit shares its events table with another.
        c.events["DEATH"] = new List<AnimationEvent> { E("FinishDeath", 0.8f) };
        c.events["BOSS_INTRO"] = new List<AnimationEvent> { E("FinishIntro", 1f) };
        c.events["POWERUP_TO_IDLE"] = new List<AnimationEvent> { E("FinishPowerUp", 0.7f) };
        return c;
    }
}
