// The meta part of the data: the platform achievements (their lifetime quests), the config flags of a
// build with analytics, the bug reporter and cheats on, and the demo's content (its own room and
// level lists, read when the build data says Demo).
using System.Collections.Generic;
using System.Linq;

public static partial class GameData
{
    // The content that the build data sends, as a demo build's runtime settings would: set before a
    // (re)start, read when the data is built.
    public static BuildData.ContentContext content = BuildData.ContentContext.Full;

    public const string DemoScene = CombatRoom.SceneName;

    static partial void FillMeta()
    {
        buildData.contentContext = content;
        gameConfig.enableAnalytics = true;
        gameConfig.enableBugReporter = gameConfig.enableBugReporterBackend = true;
        gameConfig.enableCheats = true;

        metaData.achievementData.achievements = new List<PlatformAchievement>
        {
            Achievement("ACH_FIRST_KILL", Goal(Achievements.Type.KILL_ENEMIES, 1), "stat_kills"),
            Achievement("ACH_WALKER", Goal(Achievements.Type.WALK, 10), "stat_tiles_walked"),
            Achievement("ACH_TURTLE_FRIEND", Goal(Achievements.Type.TURTLE_PET, 1)),
            Achievement("ACH_FIRST_VICTORY", Goal(Achievements.Type.WIN_RUNS, 1), "stat_wins"),
            Achievement("ACH_WORLD_TRAVELLER", new LifetimeQuest
            {
                complexValue = true, logicOperator = LogicOperator.And,
                valueA = Goal(Achievements.Type.FINISHED_WORLD_1, 1), valueB = Goal(Achievements.Type.FINISHED_WORLD_2, 1),
            }),
            Achievement("ACH_HOARDER", Goal(Achievements.Type.COLLECT_COINS, 100000), "stat_coins"), // no playthrough reaches it
        };

        // The demo: two World1 fights; the second (a harder one) is its last room.
        var last = Room(ProcDifRoom.World.World1, ProcDifRoom.Type.Fight);
        last.difficultyMedium = last.difficultyHard = 2;
        levelData.procDifRoomsDemo = new List<ProcDifRoom> { Room(ProcDifRoom.World.World1, ProcDifRoom.Type.Fight), last };
        levelData.procDifLevelsDemo = new List<ProcDifLevel> { Level(DemoScene, ProcDifRoom.World.World1, ProcDifRoom.Type.Fight) };
        foreach (var power in levelData.allMinorPowers.Skip(1)) power.hideInDemo = true; // the demo offers its first minor power only
    }

    static LifetimeQuest Goal(Achievements.Type type, int target) => new LifetimeQuest { progressCondition = type, targetProgress = target };

    static PlatformAchievement Achievement(string id, LifetimeQuest condition, string stat = null)
        => new PlatformAchievement { id = id, unlockCondition = condition, useStatistics = stat != null, statisticsName = stat };
}
