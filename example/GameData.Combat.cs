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

    static partial void FillCombat()
    {
        foreach (var scene in new[] { CombatRoom.SpawnsScene, CombatRoom.HazardsScene, CombatRoom.TideScene })
            levelData.procDifLevels.Add(Level(scene, ProcDifRoom.World.World1, ProcDifRoom.Type.Fight));
        levelData.procDifLevels.Add(Level(CombatRoom.BossScene, ProcDifRoom.World.World1, ProcDifRoom.Type.Boss));

        raider = UnitDataOf(UnitData.Team.Enemy, hp: 2, damage: 1, precision: 60, move: 2);
        raider.behavior = Behavior(AIPatternMaker.Pattern.Melee, range: 1.5f);
        sentry = UnitDataOf(UnitData.Team.Enemy, hp: 3, damage: 1, precision: 50, move: 0);
        sentry.behavior = Behavior(AIPatternMaker.Pattern.Carabiner, range: 6f);

        // A skeleton leaves bones that rise again two of their turns later, at half its health.
        skeleton = UnitDataOf(UnitData.Team.Enemy, hp: 2, damage: 1, precision: 60, move: 2);
        skeleton.behavior = Behavior(AIPatternMaker.Pattern.Melee, range: 1.5f);
        skeleton.spawnBonesOnDeath = true;
        skeleton.bonesRespawnDelay = 2;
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
        bossData.bossName = Localized("Gravelord Oskar");
        bossData.bossTitle = Localized("Keeper of the First Shore");
        bossData.bossDialogue = Asset<NPCDialogueData>();
        bossData.bossDialogue.firstEncounterDialogue = Asset<DialogueData>();
        bossData.bossDialogue.firstEncounterDialogue.name = "BossW1Intro";
        bossData.bossDialogue.firstEncounterDialogue.dialogueLines = new List<DialogueLine>
        {
            new DialogueLine { text = Localized("So the shell walks again.") },
            new DialogueLine { text = Localized("This shore is mine. Turn back, or sink.") },
        };

        waves = Asset<QuestData>();
        waves.progressCondition = Quest.ProgressCondition.Waves;
        // The tide room: the portal is open from the start and the tide rises each phase end.
        tideQuest = Asset<QuestData>();
        tideQuest.startTideEarly = true;
        killBoss = Asset<QuestData>();
        killBoss.progressCondition = Quest.ProgressCondition.KillBoss;
        boardData.finalRadius = 1;
        boardData.tideSpeed = 1;

    }

    public static LocalizedString Localized(string text) => new LocalizedString("Combat", text);
}
