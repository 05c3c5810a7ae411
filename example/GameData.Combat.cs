// The combat area's data: the run's World1 Fight levels (spawns and waves, hazards, tide) and its
// World1 Boss level, the enemies they hold (a raider, a skeleton whose bones rise again, a sentry,
// the boss), their quests, the boss's intro data, and the powers that act in combat.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using static Kit;

public static partial class GameData
{
    public static UnitData raider, skeleton, sentry, boss;
    public static QuestData waves, tideQuest, killBoss;
    public static BossData bossData;
    public static Power powderKeg, duelist, fireRounds, turret, momentum;

    static partial void FillCombat()
    {
        foreach (var scene in new[] { CombatRoom.SpawnsScene, CombatRoom.HazardsScene, CombatRoom.TideScene })
            levelData.procDifLevels.Add(Level(scene, ProcDifRoom.World.World1, ProcDifRoom.Type.Fight));
        levelData.procDifLevels.Add(Level(CombatRoom.BossScene, ProcDifRoom.World.World1, ProcDifRoom.Type.Boss));

        raider = UnitDataOf(UnitData.Team.Enemy, hp: 2, damage: 1, precision: 60, move: 2);
        raider.behavior = Behavior(AIPatternMaker.Pattern.Melee, range: 1.5f);
        sentry = UnitDataOf(UnitData.Team.Enemy, hp: 5, damage: 1, precision: 50, move: 0);
        sentry.behavior = Behavior(AIPatternMaker.Pattern.Carabiner, range: 6f);

        // A skeleton leaves bones that rise again on their next turn, at half its health.
        skeleton = UnitDataOf(UnitData.Team.Enemy, hp: 2, damage: 1, precision: 60, move: 2);
        skeleton.behavior = Behavior(AIPatternMaker.Pattern.Melee, range: 1.5f);
        skeleton.spawnBonesOnDeath = true;
        skeleton.bonesRespawnDelay = 1;
        skeleton.bonesHP = 1;
        skeleton.respawnHPMultiplier = 0.5f;
        var bones = AssetPrefab("SkeletonBones").AddComponent<SkeletonBones>();
        bones.visuals = Child("Visuals", bones.transform).gameObject;
        bones.renderers = new List<Renderer> { Child("Mesh", bones.visuals.transform).gameObject.AddComponent<MeshRenderer>() };
        bones.feedbackHolder = Child("Feedbacks", bones.transform);
        skeleton.bones = bones;
        raider.SpawnRune = skeleton.SpawnRune = AssetPrefab("SpawnRune");
        raider.SpawnFX = skeleton.SpawnFX = AssetPrefab("SpawnFX");

        boss = UnitDataOf(UnitData.Team.Enemy, hp: 5, damage: 1, precision: 60, move: 2);
        boss.type = UnitData.Type.Boss;
        boss.hasIntroAnim = true;
        boss.healthBarWidth = 200;
        boss.behavior = Behavior(AIPatternMaker.Pattern.Carabiner, range: 6f);
        bossData = Asset<BossData>();
        bossData.bossName = Loc("Gravelord Oskar");
        bossData.bossTitle = Loc("Keeper of the First Shore");
        bossData.bossDialogue = Asset<NPCDialogueData>();
        bossData.bossDialogue.firstEncounterDialogue = Asset<DialogueData>();
        bossData.bossDialogue.firstEncounterDialogue.name = "BossW1Intro";
        bossData.bossDialogue.firstEncounterDialogue.dialogueLines = new List<DialogueLine>
        {
            new DialogueLine { text = Loc("So the shell walks again.") },
            new DialogueLine { text = Loc("This shore is mine. Turn back, or sink.") },
        };

        unitData.protectedFX ??= AssetPrefab("ProtectedFX"); // a protected unit's shield, which a hazard's blow breaks
        unitData.protectedBurstFX ??= AssetPrefab("ProtectedBurstFX");
        unitData.protectedBrokenFX ??= AssetPrefab("ProtectedBrokenFX");

        waves = Asset<QuestData>();
        waves.progressCondition = Quest.ProgressCondition.Waves;
        // The tide room: the portal is open from the start and the tide rises each phase end.
        tideQuest = Asset<QuestData>();
        tideQuest.startTideEarly = true;
        killBoss = Asset<QuestData>();
        killBoss.progressCondition = Quest.ProgressCondition.KillBoss;
        boardData.finalRadius = 2; // the portal's tile and the shore in front of the reward spawner stay
        boardData.tideSpeed = 1;

        // Powers that act in combat, among the minor powers that rewards and merchants offer.
        unitData.damageData.damages.Add(new DamageType { damageID = "fire", damageFeedbackColor = Color.red });
        unitData.damageData.damages.Add(new DamageType { damageID = "thunder", damageFeedbackColor = Color.yellow });
        powerData.getMarkedFX = AssetPrefab("GetMarkedFX");
        powerData.isMarkedFX = AssetPrefab("IsMarkedFX");
        powerData.markingConnectionLineFX = AssetPrefab("MarkingLineFX");
        powerData.markingConnectionLineFX.AddComponent<LineRenderer>();
        unitData.markFeedbackText = Loc("Marked");
        powerData.explosionFX_3tiles = powerData.explosionFX_5tiles = powerData.explosionFX_7tiles = powerData.explosionFX_9tiles = AssetPrefab("ExplosionFX");
        powderKeg = PowerOf("PowderKeg", Power.Type.MinorPower); // a kill explodes around the enemy (the run's explosion damage and radius)
        var keg = powderKeg.gameObject.AddComponent<PowerEffectConditionalTrigger>();
        keg.conditionalTrigger = new ConditionalTriggerPower
        {
            triggerCondition = ConditionalTriggerPower.TriggerCondition.OnKillEnemy,
            trigger = ConditionalTriggerPower.TriggerResult.Explosion,
            targetParameters = new TargetParameters { effectTarget = EffectTarget.TargetTile },
            conditionThreshold = new PowerEffect.Variable(), chanceTriggeringVariable = new PowerEffect.Variable(),
            amountVariable = new PowerEffect.Variable(), damageTypeVariable = new PowerEffect.VariableType(), dealDamageTypeVariable = new PowerEffect.VariableType(),
        };
        duelist = PowerOf("Duelist", Power.Type.MinorPower); // +1 damage on an enemy at full health
        duelist.gameObject.AddComponent<PowerEffectConditionalBonus>().conditionalEffect = new ConditionalEffectPower
        {
            condition = ConditionalEffectPower.EffectCondition.AttackingFullHealthEnemy,
            bonusType = ConditionalEffectPower.EffectBonus.Damage,
            amountVariable = new PowerEffect.Variable { type = PowerEffect.Variable.Type.CONSTANT, value = 1 },
            conditionThreshold = new PowerEffect.Variable(), damageTypeVariable = new PowerEffect.VariableType { type = PowerEffect.VariableType.Type.CONSTANT, value = "base" },
        };
        fireRounds = PowerOf("FireRounds", Power.Type.MinorPower); // the hero's shots deal fire
        var fire = fireRounds.gameObject.AddComponent<PowerEffectDamageType>();
        fire.damageTypeVariable = new PowerEffect.VariableType { type = PowerEffect.VariableType.Type.CONSTANT, value = "fire" };
        fire.value = new PowerEffect.Variable();
        foreach (var p in new[] { powderKeg, duelist, fireRounds }) p.Bake();
        levelData.allMinorPowers.AddRange(new[] { powderKeg, duelist, fireRounds });

        // The turret: an owl comes with each attack, up to 2; they shoot with the hero's attacks. The
        // owl's attack clip shoots its projectile. It requests a tag that no power here gives, so no
        // roll offers it and the seeded runs roll as before; the cheat menu's list gives it.
        turret = PowerOf("Turret", Power.Type.MinorPower, 100, CurrencyType.Gold, PowerEffectChangeStat.AdvancedStat.MaxOwlCount, 2);
        turret.requestTag = "Owls";
        levelData.allMinorPowers.Add(turret);
        var owl = AssetPrefab("TurretOwl").AddComponent<TurretOwl>();
        owl.animator = owl.gameObject.AddComponent<Animator>();
        owl.animator.runtimeAnimatorController = new RuntimeAnimatorController();
        owl.animator.runtimeAnimatorController.events["ATTACK"] = new List<AnimationEvent> { new AnimationEvent { functionName = nameof(TurretOwl.ShootProjectile), time = 0.2f } };
        powerData.TurretOwl = owl.gameObject;
        powerData.TurretOwlProjectile = AssetPrefab("TurretOwlProjectile").AddComponent<Projectile>();
        powerData.TurretOwlProjectile.speed = 10;
        powerData.TurretOwlProjectile.bullet = Child("Bullet", powerData.TurretOwlProjectile.transform);

        // Momentum: one more damage per consecutive attack (the first gives none; a move ends the
        // combo). Its icon shows its x times the consecutive attacks. A tag that no power gives, as
        // the turret's: only the cheat menu's list gives it.
        momentum = PowerOf("Momentum", Power.Type.MinorPower);
        momentum.requestTag = "Combo";
        (momentum.baseX, momentum.powerTextDisplay, momentum.hudMultiplier) = (1, Power.HUDPowerTextDisplay.XTimes, Power.HUDMultiplier.ConsecutiveAttacks);
        momentum.gameObject.AddComponent<PowerEffectConditionalBonus>().conditionalEffect = new ConditionalEffectPower
        {
            condition = ConditionalEffectPower.EffectCondition.NoCondition,
            bonusType = ConditionalEffectPower.EffectBonus.Damage,
            amountVariable = new PowerEffect.Variable { type = PowerEffect.Variable.Type.CONSECUTIVE_ATTACKS, dynamicFactor = 1 },
            conditionThreshold = new PowerEffect.Variable(), damageTypeVariable = new PowerEffect.VariableType { type = PowerEffect.VariableType.Type.CONSTANT, value = "base" },
        };
        momentum.Bake();
        levelData.allMinorPowers.Add(momentum);
    }
}
