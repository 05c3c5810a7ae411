// The combat area's chapters: a run's combat rooms played as a player would, printing what changes
// (camera, targets and tooltips; spawns, waves, bones and the boss intro; hazards; the tide; powers
// in combat); and the helpers of these rooms' plays in a run (Scenes.Combat.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Chapters
{
    static partial void AddCombat(List<(string, Func<bool>)> c)
    {
        c.Add(("The new run's rooms, from the hub portal to the merchant", RunRooms));
        c.Add(("A run's fight: camera, target cycling, tooltips", () => Standalone(CombatRoom.SceneName)));
        c.Add(("A run's fight: waves, spawners, bones that rise", () => Standalone(CombatRoom.SpawnsScene)));
        c.Add(("A run's fight: hazards, a door, darkness", () => Standalone(CombatRoom.HazardsScene)));
        c.Add(("A run's fight: the tide rises", () => Standalone(CombatRoom.TideScene)));
        c.Add(("The World1 boss: its intro, then the fight", BossFight));
        c.Add(("A run's fight with its powers: explosion on a kill, a bonus on full-health enemies, fire rounds", Powers));
    }

    // What each fight room of a run shows, by its scene.
    static readonly Dictionary<string, Func<bool>> featurePlays = new Dictionary<string, Func<bool>>
    {
        [CombatRoom.SceneName] = CameraAndTargets, [CombatRoom.SpawnsScene] = Waves,
        [CombatRoom.HazardsScene] = Hazards, [CombatRoom.TideScene] = TheTide,
    };
    static readonly HashSet<string> playedInRun = new HashSet<string>();
    static readonly List<string> picked = new List<string>();
    static bool inRun, runGoesOn; // runGoesOn: the run stands at its merchant, for the run's end to go on

    // The run that the hub's portal started: each room as data and the seed chose it, its features
    // shown, then cleared and left, until the merchant's room (the run's end goes on from there).
    public static bool RunRooms()
    {
        if (Managers.B?.isHub == true && !HubNewRun()) return false;
        var level = UnityEngine.Object.FindObjectOfType<LevelManager>();
        if (!Check(level != null && Managers.S.currentRun.currentRoom >= 1 && !Managers.B.isHub, "the hub's portal started a run (its first room)")) return false;
        bool ok = true;
        inRun = true;
        for (int rooms = 0; ok && rooms < 6 && Managers.L.GetCurrentRoomType() != ProcDifRoom.Type.Merchant; rooms++)
        {
            string scene = Scene;
            Show($"Room {Managers.S.currentRun.currentRoom} of {Managers.L.GetRooms().Count}: {scene} ({Managers.L.GetCurrentRoomType()})");
            if (featurePlays.TryGetValue(scene, out var play))
            {
                playedInRun.Add(scene);
                ok &= play();
            }
            else ok &= Player.WaitForHeroTurn() && (Managers.L.GetCurrentRoomType() != ProcDifRoom.Type.PowerReward || PickAPower());
            if (Managers.PORTALS.enteredPortal == null)
                ok &= roomPlays.TryGetValue(scene, out var leave) ? leave() : LeaveByPortal();
            ok &= Check(Player.WaitForNextScene(level), "the next room loaded");
            level = UnityEngine.Object.FindObjectOfType<LevelManager>();
        }
        inRun = false;
        runGoesOn = ok && Managers.L.GetCurrentRoomType() == ProcDifRoom.Type.Merchant;
        return Check(runGoesOn, "the run reached the merchant's room");
    }

    // The power reward: the hero steps on its pickup and picks a card, one of the combat powers
    // when one is offered.
    static bool PickAPower()
    {
        var ui = Managers.UI;
        bool ok = Check(Player.WaitFor(() => Player.Pickups().Any(p => p.GetComponent<PowerReward>()), 120), "the power pickup spawns");
        if (!ok) return false;
        Do("Step on the power pickup");
        Player.StepOn(Player.Pickups().First(p => p.GetComponent<PowerReward>()).tiles.First().pos);
        ok &= Check(Player.WaitFor(() => ui.powers.activeSelf && ui.powerCards.Any(c => c.interactible) && ui.powerCards.All(c => c.interactible || !c.gameObject.activeSelf), 90), "the powers menu opens");
        var offered = ui.powerCards.Where(c => c.gameObject.activeSelf && c.power != null).ToList();
        Show("offered: " + string.Join(" | ", offered.Select(c => c.power.name)));
        var combat = new[] { GameData.powderKeg, GameData.duelist, GameData.fireRounds };
        var card = combat.Select(p => offered.FirstOrDefault(c => c.power == p)).FirstOrDefault(c => c != null) ?? offered.FirstOrDefault();
        if (!Check(card != null, "a card to pick")) return false;
        Do($"Pick {card.power.name}");
        picked.Add(card.power.name);
        Player.PointAtUI(card);
        Player.ClickButton(card.button);
        ok &= Check(Player.WaitFor(() => !ui.powers.activeSelf && Managers.INPUT.TopLayer() == Managers.INPUT.combat, 120), "the menu closes");
        Show("the run's powers: " + string.Join(", ", Managers.S.currentRun.powers.Where(p => p.Value.level > 0).Select(p => p.Key)));
        var trigger = card.power.GetComponent<PowerEffectConditionalTrigger>()?.conditionalTrigger;
        trigger?.OnTrigger?.AddListener(() => Show($"{trigger.powerName} fires on {trigger.triggerCondition}: {trigger.trigger}"));
        return ok;
    }

    // A fight room's features, when the run did not lead there: the game started again in it.
    static bool Standalone(string scene)
    {
        if (playedInRun.Contains(scene)) { Show("played in the run above"); return true; }
        return Outside("this room was not met in the run") || featurePlays[scene]();
    }

    // True (and said) when the run goes on: a chapter outside it would start the game again.
    static bool Outside(string what)
    {
        if (runGoesOn) Show(what + "; the run goes on from its merchant");
        return runGoesOn;
    }

    // The room as the run has just entered it; outside the run, the game is started again straight
    // in that room (the save folder kept).
    public static CombatRoom.Handles Enter(string scene)
    {
        if (!inRun) Game.Restart(scene);
        else EngineHost.Step(2); // the room's objects have started
        return CombatRoom.current;
    }

    // Steps on the portal that opened (the single one, or the left or right one when the next
    // rooms offer a choice).
    public static bool LeaveByPortal()
    {
        var spawner = Managers.PORTALS.rewardSpawner;
        if (Managers.B.quest.giveReward && spawner != null && spawner.isActiveAndEnabled)
        {
            Player.WaitFor(() => spawner.alreadySpawned && Player.Pickups().Count(p => p.transform.parent == spawner.transform) == spawner.spawnedRewardCount, 90);
            TakeAll(); // the portals open once every reward is taken
        }
        Player.WaitFor(() => Managers.PORTALS.allPortals.Any(p => p.open), 60);
        var portal = Managers.PORTALS.allPortals.Where(p => p.open).OrderBy(p => p != Managers.PORTALS.evilPortal).FirstOrDefault(); // the challenge first, when its portal opened
        if (!Check(portal != null, "a portal opened")) return false;
        Do($"Step on the {portal.name} at {portal.tile.pos}");
        Player.StepOn(portal.tile.pos);
        return Check(Managers.PORTALS.enteredPortal == portal, $"the hero entered the {portal.name}");
    }

    // A fight room of a run, played to its clear and left.
    public static bool FightAndLeave()
    {
        Do("Fight the room to its clear");
        return Check(Player.FightUntilClear(), "the room's quest is done") & LeaveByPortal();
    }

    // One move: the hero walks to the tile, then the others play until the hero's next turn.
    static bool Walk(Vector2Int tile)
    {
        Do($"Walk to {tile}");
        return Player.WalkTo(tile) && Player.WaitForHeroTurn();
    }

    public static string Camera()
    {
        var cam = Managers.CAM;
        return $"camera rig at ({cam.camHolder.position.x:0.0}, {cam.camHolder.position.z:0.0}), turned {cam.GetOrientation():0}°, {-cam.camRef.transform.localPosition.z:0.0} away";
    }

    static string Tooltips() => string.Join(" / ", Managers.UI.tooltipsHolder.GetComponentsInChildren<Tooltip>().Select(t => $"{t.title.text}: {t.description.text}"));

    // The hovered enemy cycles, the camera pans, zooms and turns, a hovered enemy shows its
    // tooltip.
    public static bool CameraAndTargets()
    {
        var room = Enter(CombatRoom.SceneName);
        bool ok = Player.WaitForHeroTurn();
        Show(Camera());
        ok &= Player.WaitTurn(); // the enemies telegraph what they do next
        Report(room, "The enemies have shown their next move");

        var seen = new List<Unit>();
        for (int i = 0; i < 3; i++)
        {
            Do("Next enemy");
            Player.Press(Managers.INPUT.NextEnemy);
            var hovered = Managers.CONTROLS.hoveredEntity as Unit;
            var hit = Managers.HERO.attack?.entityHits.FirstOrDefault(h => h.target == (IDamageableEntity)hovered);
            Show($"hovered: {hovered?.name} at {hovered?.tile.pos}, previewed hit {hit?.result} for {hit?.totalDamage} at {Managers.HERO.attack?.displayedPrecision}%; tooltip: {Tooltips()}");
            Check(Tooltips().Contains("Attacks next turn") == hovered.tooltipTrigger.content.Any(), "a hovered enemy shows its tooltip");
            seen.Add(hovered);
        }
        Check(seen[0] != seen[1] && seen[2] == seen[0], "next enemy cycles through both enemies and comes back");
        Do("Previous enemy");
        Player.Press(Managers.INPUT.PreviousEnemy);
        Show($"hovered: {(Managers.CONTROLS.hoveredEntity as Unit)?.name}");
        Check(Managers.CONTROLS.hoveredEntity == (ITargetableEntity)seen[1], "previous enemy goes back one");
        Do("Reset to the hero");
        Player.Press(Managers.INPUT.ResetToHero);
        Show($"hovered tile {Managers.CONTROLS.hoveredPos}, tooltip: '{Tooltips()}'");
        Check(Managers.CONTROLS.hoveredPos == room.hero.tile.pos && Tooltips() == "", "reset puts the cursor back on the hero, the tooltip goes");

        var before = Managers.CAM.camHolder.position;
        Do("Pan the camera to the right");
        Player.Hold(Managers.INPUT.PanCamera, 20, new Vector2(1, 0));
        Show(Camera());
        Check(Managers.CAM.camHolder.position != before, "panning moves the rig");
        float distance = -Managers.CAM.camRef.transform.localPosition.z;
        Do("Zoom in: ten wheel notches, more than the camera allows");
        Player.Hold(Managers.INPUT.ZoomCamera, 10, new Vector2(0, 1));
        EngineHost.Step(20);
        Show(Camera() + $" (zoom {Managers.CAM.targetScroll} of at most {Managers.CAM.data.zoomInMax})");
        Check(-Managers.CAM.camRef.transform.localPosition.z < distance && Managers.CAM.targetScroll == Managers.CAM.data.zoomInMax, "zooming brings the camera closer, up to its limit");
        Do("Turn the camera a quarter turn");
        Player.Hold(Managers.INPUT.OrientCamera, 2, 1f);
        EngineHost.Step(30);
        Show($"{Camera()}, turning to {Managers.CAM.targetOrientation}°");
        Check(Managers.CAM.targetOrientation == 90 && Math.Abs(Mathf.DeltaAngle(Managers.CAM.GetOrientation(), 90)) < 2, "the camera turned a quarter");
        Do("Turn the camera back and let go of the pan");
        Player.Hold(Managers.INPUT.OrientCamera, 2, -1f);
        Player.Press(Managers.INPUT.PanCamera, Vector2.zero);
        EngineHost.Step(30);
        Show(Camera());
        return Check(ok, "the hero got its turn back after each action");
    }

    static string Hp(Unit u) => u == null || u.isDead ? "dead" : $"{u.currentHealth}/{u.GetMaxHealth()} HP";

    // A delayed hazard turns dangerous a turn before it strikes the sentry in its area (and
    // the darkness there); embers burn the hero who starts a turn on them; a door blocks the way
    // until its plate is stepped on; the darkness lowers the previewed precision.
    public static bool Hazards()
    {
        var room = Enter(CombatRoom.HazardsScene);
        var (hero, sentry) = (room.hero, room.units["Sentry"]);
        var events = new List<string>();
        foreach (var hazard in Managers.B.hazards)
        {
            void Told(string what)
            {
                events.Add($"{hazard.name}: {what}");
                Show($"[phase {Managers.U.currentPhase}] {hazard.name} {what}; Hero {Hp(hero)}, {sentry.name} {Hp(sentry)}");
            }
            hazard.OnHazardBecomesDangerous.AddListener(() => Told("turns dangerous"));
            hazard.OnHazardStart.AddListener(() => Told("strikes"));
            hazard.OnElementTouch.AddListener(() => Told("touches"));
            hazard.OnElementDamage.AddListener(() => Told("damages"));
            hazard.OnElementMiss.AddListener(() => Told("is blocked"));
        }
        bool ok = Player.WaitForHeroTurn();
        Report(room, "The hero's first turn");

        Do($"Point at the embers at {CombatRoom.embersPos}");
        Player.PointAt(CombatRoom.embersPos);
        Show($"tooltip: {Tooltips()}");
        Check(Tooltips().StartsWith("Embers"), "the embers tile shows its tooltip");

        var door = CombatRoom.doorPos.ToTile();
        Do($"Click the closed door at {CombatRoom.doorPos}");
        Player.PointAt(CombatRoom.doorPos);
        Player.Click();
        EngineHost.Step(10);
        Show($"the hero stays at {hero.tile.pos}: the door is {(door.door.open ? "open" : "closed")}, free to walk: {door.IsFree()}");
        Check(hero.tile.pos == room.spec.heroPos && !door.IsFree(), "a closed door blocks the way");

        var dark = Player.AimAt(sentry);
        int darkPrecision = hero.attack.displayedPrecision;
        Show($"aiming at {sentry.name} in the darkness at {sentry.tile.pos}: {dark?.result}, precision {darkPrecision}%");

        ok &= Walk(CombatRoom.platePos);
        Show($"the door is {(door.door.open ? "open" : "closed")}, free to walk: {door.IsFree()}");
        Check(door.door.open && door.IsFree(), "the pressure plate opened the door");

        ok &= Walk(CombatRoom.embersPos);
        Report(room, "The hero's next turn, on the embers");
        Check(events.Contains("Embers: touches") && events.Contains("Embers: damages"), "the embers burn the hero who starts a turn on them");

        int sentryHp = sentry.currentHealth;
        ok &= Walk(CombatRoom.doorPos);
        Show($"through the door: the hero stands at {hero.tile.pos}; {sentry.name}: {sentryHp} -> {Hp(sentry)}");
        Check(hero.tile.pos == CombatRoom.doorPos, "the open door lets the hero through");
        Check(events.IndexOf("Rockfall: turns dangerous") < events.IndexOf("Rockfall: strikes") && events.Contains("Rockfall: damages"), "the rockfall turns dangerous a turn before it strikes the sentry");
        Check(sentry.isDead || sentry.currentHealth == sentryHp - 2, "the rockfall took 2 HP");

        if (!sentry.isDead)
        {
            Player.AimAt(sentry);
            Show($"aiming at {sentry.name} after the rocks cleared the darkness: precision {hero.attack.displayedPrecision}%");
            Check(hero.attack.displayedPrecision - darkPrecision >= 30, "the darkness had taken 30 off the precision");
        }
        ok &= FightAndLeave();
        return Check(ok, "the room was cleared and left");
    }

    public static string Board() => string.Join(" | ", Managers.U.enemies.Where(e => e != null).Select(e => $"{e.name.Replace("(Clone)", "")} {e.tile?.pos} {Hp(e)}")
        .Concat(Managers.U.otherTurnEntities.OfType<SkeletonBones>().Select(b => $"bones {b.tile.pos} rise in {b.currentRespawnDelay}"))
        .Concat(Managers.U.spawners.Where(s => s.spotFX != null).Select(s => $"spawn rune {s.tile.pos}")));

    // Three waves; each spawner shows its rune and brings its enemy the turn after the wave
    // before it died; the skeleton's bones rise again after their turns; the quest counts waves.
    public static bool Waves()
    {
        var room = Enter(CombatRoom.SpawnsScene);
        var log = new List<string>();
        Managers.U.OnEnemySpawned.AddListener(() => { log.Add("spawn"); Show($"[phase {Managers.U.currentPhase}] an enemy arrives"); });
        Managers.L.OnWaveFinished.AddListener(() => { log.Add("wave"); Show($"[phase {Managers.U.currentPhase}] wave {Managers.L.currentWave} of {Managers.L.waveCount} is over"); });
        bool ok = Player.WaitForHeroTurn();
        Show($"quest: {Managers.L.mainQuest.progressCondition}, {Managers.L.mainQuest.remainingProgress} waves to go; {Board()}");
        Check(Managers.L.waveCount == 3, "the room counts three waves");

        Do("Shoot at the empty tile where the next wave will come");
        Player.PointAt(new Vector2Int(4, 4));
        Player.Click();
        EngineHost.Step(10);
        Show($"nothing to shoot there: the hero {(room.hero.tile.pos == new Vector2Int(4, 4) ? "walked" : "stays at " + room.hero.tile.pos)}");

        bool rose = false;
        Managers.U.OnEnemySpawned.AddListener(() => rose |= Managers.U.enemies.Any(e => e != null && e.revived));
        ok &= Player.FightThroughWaves();
        Check(log.Count(l => l == "wave") >= 3 && log.Count(l => l == "spawn") >= 2, "each wave ended, and each spawner brought its enemy");
        Check(rose, "the skeleton rose again from its bones");
        ok &= Managers.B.freeMove && LeaveByPortal();
        return Check(ok, "the room was cleared and left");
    }

    // The boss waits for its intro: its dialogue (the player passes each line), its name and
    // title, then the fight.
    public static bool BossFight()
    {
        if (Outside("the World1 boss comes after the merchant: the run's end plays its room (its intro, then the fight)")) return true;
        var room = Enter(CombatRoom.BossScene);
        var boss = room.units["Boss"];
        var intro = UnityEngine.Object.FindObjectOfType<BossIntro>();
        intro.OnIntroStart.AddListener(() => Show($"the intro starts: {boss.name} waits (untargetable: {boss.unTargetable})"));
        intro.OnTitleEnters.AddListener(() => Show($"title: {intro.nameText.text}, {intro.titleText.text}; portrait shown"));
        intro.OnIntroEnd.AddListener(() => Show("the intro ends"));
        Check(Player.WaitFor(() => Managers.UI.dialogueHolder.inDialogue && Managers.HERO.turnState == Unit.TurnState.AWAITING_INPUTS), "the boss speaks as the hero's turn comes");
        int turns = Managers.HERO.turnsPlayed;
        Do("Press Wait while the boss speaks");
        Player.PressWait();
        EngineHost.Step(30);
        Check(Managers.UI.dialogueHolder.inDialogue && Managers.HERO.turnsPlayed == turns && Managers.HERO.turnState == Unit.TurnState.AWAITING_INPUTS,
            "the intro holds the turn: Wait does nothing while the boss speaks");
        Check(BossIntroLines().Count == 2, "the boss speaks its two lines");
        bool ok = Player.WaitForHeroTurn();
        Show($"{boss.name}: {Hp(boss)}, targetable: {!boss.unTargetable}");
        Check(!boss.unTargetable && !Managers.U.waitingForBossIntro, "after its intro the boss fights");
        ok &= Player.FightUntilClear();
        Show($"{boss.name}: {Hp(boss)}");
        return Check(ok && Player.FightUntilClear(), "the boss was beaten");
    }

    static int Drowned() => Managers.S.currentRun.achievements.Get(Achievements.Type.FALL_INTO_SEA);

    // The portal opens at once and the tide rises toward it each phase end: tiles sink, a
    // sentry coming ashore on a sinking tile drowns, and the hero who lingers on one is washed up
    // in front of the reward spawner, counted as a fall into the sea.
    public static bool TheTide()
    {
        var room = Enter(CombatRoom.TideScene);
        var hero = room.hero;
        Managers.B.OnTideTurnStart.AddListener(() => Show($"[phase {Managers.U.currentPhase}] the tide rises: radius {Tide.currentRadius:0.0} around the portal at {Tide.boardCenter}"));
        Managers.U.OnEnemyDeath.AddListener(() => Show($"[phase {Managers.U.currentPhase}] an enemy dies: {Board()}"));
        hero.OnDrown.AddListener(() => Show($"[phase {Managers.U.currentPhase}] the hero's tile sinks: washed up at {hero.tile.pos}, {Hp(hero)}"));
        bool ok = Player.WaitForHeroTurn();
        int tiles = Managers.B.grid.GetAsList().Count, drowned = Drowned();
        Show($"the portal is open: {Managers.PORTALS.singlePortal.open}; {tiles} tiles; the hero at {hero.tile.pos}");
        void Look() => Show($"[phase {Managers.U.currentPhase}] {Managers.B.grid.GetAsList().Count} tiles left; hero at {hero.tile.pos}; {Board()}");
        bool landed = false;
        Managers.U.OnEnemySpawned.AddListener(() => landed = true);
        for (int turn = 0; turn < 10 && Drowned() == drowned; turn++)
        {
            ok &= Player.WaitTurn();
            Look();
        }
        Check(landed && Managers.U.enemies.Count == 0, "the sentry that came ashore drowned");
        Show($"falls into the sea: {Drowned()}");
        Do("Click the sunken tile at (3, 3)");
        Player.PointAt(new Vector2Int(3, 3));
        Player.Click();
        EngineHost.Step(15);
        Check(hero.tile.pos == new Vector2Int(1, 5) && !Managers.B.grid.GetAsList().Any(t => t.pos == new Vector2Int(3, 3)), "a sunken tile is no ground: the hero stays");
        Check(Managers.B.grid.GetAsList().Count < tiles, "tiles sank");
        Check(Drowned() == drowned + 1, "the hero on a sinking tile was washed up and counted");
        return Check(ok && LeaveByPortal(), "the hero left by the portal");
    }

    // The boss's lines as the player passes each one.
    public static List<string> BossIntroLines()
    {
        var lines = Player.ReadDialogue();
        lines.ForEach(l => { Show($"the boss: \"{l}\""); Do("Next line"); });
        return lines;
    }

    // The powers that the run picked at its power reward; outside the run, given through the cheat
    // menu's "Give minor power" list, as a tester would.
    public static void GivePowers(params Power[] powers)
    {
        foreach (var p in powers)
        {
            Do($"Cheat menu: Give minor power, {p.displayName}");
            Player.SetToggle(Managers.UI.cheatMenu.cheatToggle, true);
            Player.Cheat("Give minor power");
            Check(Player.ClickCheatListed(p.displayName), p.displayName + " is listed");
            Player.Press(Managers.INPUT.Cancel); // back to the default cheats
            Player.Press(Managers.INPUT.Cancel); // the panel closes
        }
        Show("the run's powers: " + string.Join(", ", Managers.S.currentRun.powers.Keys));
    }

    // The powers act through the hero's hooks when their condition is met: the bonus damage on
    // an enemy at full health and the fire rounds show in the previewed hit; a kill sets off the
    // explosion, which hurts the sentry beside it.
    public static bool Powers()
    {
        if (Outside($"the run's power, picked at its reward, acted in the rooms above: {string.Join(", ", picked)}")) return true;
        var room = Enter(CombatRoom.SpawnsScene);
        bool ok = Player.WaitForHeroTurn();
        GivePowers(GameData.powderKeg, GameData.duelist, GameData.fireRounds);
        var keg = GameData.powderKeg.GetComponent<PowerEffectConditionalTrigger>().conditionalTrigger;
        var fired = new List<string>();
        keg.OnTrigger.AddListener(() => { fired.Add(keg.powerName); Show($"{keg.powerName} fires on {keg.triggerCondition}: {keg.trigger}"); });
        var (first, second) = (room.units["Raider"], room.units["Sentry"]);

        string Damages(Attack.EntityHit h) => string.Join(" + ", h.damages.Select(d => $"{d.amount} {d.damageType} ({d.source})")) + $" = {h.totalDamage}";
        var hit = Player.AimAt(first);
        Show($"previewed hit on {first.name} ({Hp(first)}): {Damages(hit)}");
        Check(hit.totalDamage == 3 && hit.damages.Any(d => d.source == AttackUtils.DamageSource.Power && d.amount == 1)
            && hit.damages.Single(d => d.source == AttackUtils.DamageSource.BaseAttack).damageType == "fire", "the full-health bonus adds 1 to the 2 of the shot, which is fire");
        ok &= Player.Shoot(second);
        var wounded = Player.AimAt(second);
        Show($"previewed hit on the wounded {second.name} ({Hp(second)}): {Damages(wounded)}");
        Check(second.isDead || wounded.totalDamage == 2, "no full-health bonus on a wounded enemy");

        int secondHp = second.currentHealth;
        Show($"the run's explosion: {Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.ExplosionDamage)} damage, radius {Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.ExplosionRadius)}");
        second.OnTakeDamageImpact.AddListener(d => Show($"{second.name} takes {d}"));
        ok &= Player.Shoot(first);
        Show($"{second.name}, next to it: {secondHp} -> {Hp(second)}");
        if (first.isDead) Check(fired.Contains(keg.powerName) && (second.isDead || second.currentHealth < secondHp), "the kill set off the explosion, which hurt the sentry beside it");
        return Check(ok, "the hero got its turn back after each action");
    }

    // The turret (a chapter of its own after the run's end: the powers chapter above is played
    // inside the run when the run goes on): given through the cheat menu, an owl comes with each of
    // the hero's attacks, up to the run's MaxOwlCount; the owls shoot with the next attacks, their
    // damage in the previewed hit; a move takes one away.
    public static bool Owls()
    {
        Game.Boot(1, CombatRoom.SpawnsScene);
        var player = CombatRoom.current.hero.player;
        bool ok = Player.WaitForHeroTurn();
        GivePowers(GameData.turret);
        int max = Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MaxOwlCount);
        var heard = new HashSet<TurretOwl>();
        int heroDealt = 0;
        Unit enemy = null;
        player.unit.OnAttackImpact.AddListener(h => { heroDealt += h.totalDamage; Show($"the hero's shot hits {enemy.name} for {h.totalDamage}"); });
        string Count() => $"owls {player.currentOwlCount} of {max}, {player.spawnedOwls.Count} spawned";
        bool hurt = false;
        for (int shot = 0; ok && shot <= max; shot++)
        {
            enemy = Managers.U.enemies.Where(e => e != null && !e.isDead && e.isVisible).OrderByDescending(e => e.currentHealth).FirstOrDefault();
            if (!Check(enemy != null, "an enemy to shoot")) return false;
            var hit = Player.AimAt(enemy);
            Show($"previewed on {enemy.name}: {hit.totalPreviewedDamage}, the owls' {hit.totalPreviewedDamage - hit.totalDamage} with the shot's {hit.totalDamage} ({Count()})");
            Check(hit.totalPreviewedDamage - hit.totalDamage == Math.Min(shot, max), "the preview adds one damage per owl");
            foreach (var owl in player.spawnedOwls.Where(heard.Add))
                owl.OnProjectileImpact.AddListener(() => Show($"an owl's shot lands on {owl.projectileTarget.pos}: {enemy.name} {Hp(enemy)}"));
            int hp = enemy.currentHealth;
            heroDealt = 0;
            ok &= Player.Shoot(enemy);
            hurt |= hp - (enemy.isDead ? 0 : enemy.currentHealth) > heroDealt;
            Show(Count());
            Check(player.currentOwlCount == Math.Min(shot + 1, max) && player.spawnedOwls.Count == player.currentOwlCount, "an owl comes with the attack, up to the maximum");
        }
        Check(hurt, "the owls' shots hurt the target");
        var far = new Vector2Int(6, 0);
        Do($"Click {far}, out of the hero's reach");
        Player.PointAt(far);
        Player.Click();
        EngineHost.Step(10);
        Show($"the hero stays at {player.unit.tile.pos}: {Count()}");
        Check(!player.unit.tilesInWalkRange.Contains(far.ToTile()) && player.currentOwlCount == max, "a tile out of reach is no move: the owls stay");
        ok &= Walk(player.unit.tile.pos + new Vector2Int(0, 1));
        Show(Count());
        Check(player.currentOwlCount == max - 1 && player.spawnedOwls.Count == max - 1, "a move takes one owl away");
        return Check(ok, "the hero got its turn back after each action");
    }

    // Consecutive attacks (a chapter of its own, after the owls): momentum, given through the
    // cheat menu, adds one damage per consecutive attack of the hero, none on the first, and a move
    // ends the combo; its icon counts the attacks that add. The target is a crusher of the
    // tutorial's last room, with the cheat menu's "Enemies don't play" on: it outlasts the shots.
    public static bool Combo()
    {
        Game.Boot(1, "Tuto_Fight_Death");
        var (player, crusher) = (CombatRoom.current.hero.player, CombatRoom.current.units["Crusher2"]);
        bool ok = Player.WaitForHeroTurn();
        GivePowers(GameData.momentum);
        Do("Cheat menu: Enemies don't play");
        Player.SetToggle(Managers.UI.cheatMenu.cheatToggle, true);
        Player.SetToggle(Player.CheatToggle("Enemies don't play"), true);
        Player.Press(Managers.INPUT.Cancel); // the panel closes
        var icon = Managers.UI.hUD.powerIconHolder.GetComponentsInChildren<PowerIcon>().Single(i => i.power == GameData.momentum);
        int dealt = 0;
        player.unit.OnAttackImpact.AddListener(h => dealt += h.totalDamage);
        string Multiplier() => System.Text.RegularExpressions.Regex.Replace(icon.text.text, "<.*?>", ""); // as it reads, without its size tags
        string Count() => $"consecutive attacks {player.currentConsecutiveAttackCount}, the icon's multiplier {Multiplier()}";
        Show(Count());
        var bonuses = new List<int>();
        for (int shot = 1; ok && shot <= 4; shot++)
        {
            if (shot == 4)
            {
                ok &= Walk(player.unit.tile.pos + new Vector2Int(1, 0));
                Show("after the move: " + Count());
                Check(player.currentConsecutiveAttackCount == 1 && Multiplier() == "0", "a move ends the combo");
            }
            var hit = Player.AimAt(crusher);
            int bonus = hit.damages.Where(d => d.source == AttackUtils.DamageSource.Power).Sum(d => d.amount);
            dealt = 0;
            ok &= Player.Shoot(crusher);
            Show($"previewed {hit.totalDamage}, the combo's {bonus}; dealt {dealt}; {Count()}");
            Check(dealt == hit.totalDamage, "the damage dealt is the previewed one");
            bonuses.Add(bonus);
        }
        return Check(bonuses.SequenceEqual(new[] { 0, 1, 2, 0 }), "the bonus grows with each shot and is none after the move")
            & Check(ok, "the hero got its turn back after each action");
    }
}
