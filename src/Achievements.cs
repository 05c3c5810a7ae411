/*
 * Defines the achievement kinds and a serializable container that holds one value per kind. The
 * Type enum names each tracked statistic, and two static lists sort these kinds into two separate
 * groups: cumulativeTypes and highscoreTypes. The container keeps the values in the achievements
 * dictionary keyed by Type, next to an initialized counter and a list of milestone tag strings.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Achievements
{
    /// <summary>
    /// Each member has an explicit number, and the numbers do not follow declaration order:
    /// PLAYED_WITH_KNIFE is 68 while WON_WITH_REVOLVER below it is 35. The number, not the
    /// position, identifies a member, so a new member needs a number no other member uses; the
    /// highest in use is 70.
    /// </summary>
    public enum Type
    {
        NONE = 0,
        KILL_ENEMIES = 1,
        FINISH_LEVELS = 2,
        REACH_LEVEL = 3,
        WIN_RUNS = 4,
        COLLECT_COINS = 5,
        HEAL = 6,
        DEAL_DAMAGE = 7,
        DEAL_DAMAGE_AT_ONCE = 8,
        WALK = 9,
        PICK_UP_POWERS = 10,
        SPEND_MILLISECONDS = 11,
        KILL_ELITES = 12,
        TAKE_DAMAGE = 13,
        HIT_SHOTS = 14,
        MISS_SHOTS = 15,
        COLLECT_MOON_SHARDS = 16,
        PLAYED_RUNS = 17,
        BEAT_ASCENSION = 18,
        FINISHED_WORLD_1 = 19,
        FINISHED_WORLD_2 = 20,
        FINISHED_WORLD_3 = 21,
        COLLECT_BOSS_SOULS = 22,
        REACHED_BOSS_W1 = 23,
        REACHED_BOSS_W2 = 24,
        REACHED_BOSS_W3 = 25,
        STARTED_RUNS = 26,
        REACHED_HELL = 27,
        FINISHED_HELL = 28,
        WAIT = 29,
        BOUGHT_HUB_UPGRADE = 30,
        BOUGHT_SMUGGLER_ITEM = 31,
        PLAYED_WITH_REVOLVER = 32,
        PLAYED_WITH_CROSSBOW = 33,
        PLAYED_WITH_RIFLE = 34,
        PLAYED_WITH_KNIFE = 68,
        PLAYED_WITH_SWORD = 69,
        PLAYED_WITH_CARABINE = 70,
        WON_WITH_REVOLVER = 35,
        WON_WITH_CROSSBOW = 36,
        WON_WITH_RIFLE = 37,
        WON_WITH_KNIFE = 62,
        WON_WITH_SWORD = 63,
        WON_WITH_CARABINE = 64,
        FINISHED_MAP_WITH_ONE_HEART = 38,
        FALLING_STONE_HIT = 39,
        ONE_SHOT_ENEMIES = 40,
        KILLED_ENEMIES_AT_ONCE = 41,
        ENEMIES_KILLING_THEIR_ALLY = 42,
        ENEMIES_KILLING_ALLIES_AT_ONCE = 43,
        MAX_DODGED_SHOTS_WITH_ONE_HEART = 44,
        POWER_REROLLS = 45,
        POWER_SKIPS = 46,
        MAX_REROLL_AND_SKIPS_IN_ONE_RUN = 61,
        USED_ALL_POWERS = 47,
        BOSS_W1_NO_DAMAGE = 48,
        BOSS_W2_NO_DAMAGE = 49,
        BOSS_W3_NO_DAMAGE = 50,
        HELL_NO_DAMAGE = 51,
        FULL_RUN_NO_DAMAGE = 60,
        COINS_CARRIED = 52,
        DIE_WITH_COINS = 53,
        LEVEL_WON_WITHOUT_ATTACKING = 54,
        TURTLE_PET = 55,
        TURTLE_PET_DAYS = 66,
        BOSS_W1_MET = 56,
        BOSS_W2_MET = 57,
        BOSS_W3_MET = 58,
        SKIN_CHANGED = 59,
        FALL_INTO_SEA = 65,
        FIND_SKINS_TOTAL = 67
    }

    /// <summary>
    /// Expression-bodied, so each read builds a fresh list: a caller that changes the returned list
    /// affects no other caller, and a membership check scans the whole list. No type in it also
    /// appears in highscoreTypes.
    /// </summary>
    public static List<Type> cumulativeTypes => new List<Type>()
    {
        Type.KILL_ENEMIES,
        Type.FINISH_LEVELS,
        Type.WIN_RUNS,
        Type.COLLECT_COINS,
        Type.HEAL,
        Type.DEAL_DAMAGE,
        Type.WALK,
        Type.PICK_UP_POWERS,
        Type.SPEND_MILLISECONDS,
        Type.KILL_ELITES,
        Type.TAKE_DAMAGE,
        Type.HIT_SHOTS,
        Type.MISS_SHOTS,
        Type.COLLECT_MOON_SHARDS,
        Type.PLAYED_RUNS,
        Type.FINISHED_WORLD_1,
        Type.FINISHED_WORLD_2,
        Type.FINISHED_WORLD_3,
        Type.COLLECT_BOSS_SOULS,
        Type.REACHED_BOSS_W1,
        Type.REACHED_BOSS_W2,
        Type.REACHED_BOSS_W3,
        Type.STARTED_RUNS,
        Type.REACHED_HELL,
        Type.FINISHED_HELL,
        Type.WAIT,
        Type.BOUGHT_HUB_UPGRADE,
        Type.BOUGHT_SMUGGLER_ITEM,
        Type.PLAYED_WITH_REVOLVER,
        Type.PLAYED_WITH_CARABINE,
        Type.PLAYED_WITH_KNIFE,
        Type.PLAYED_WITH_SWORD,
        Type.WON_WITH_CARABINE ,
        Type.WON_WITH_KNIFE    ,
        Type.WON_WITH_SWORD    ,
        Type.PLAYED_WITH_RIFLE,
        Type.PLAYED_WITH_CROSSBOW,
        Type.WON_WITH_REVOLVER,    
        Type.WON_WITH_CROSSBOW,    
        Type.WON_WITH_RIFLE,       
        Type.FINISHED_MAP_WITH_ONE_HEART,
        Type.FALLING_STONE_HIT,
        Type.ONE_SHOT_ENEMIES,
        Type.ENEMIES_KILLING_THEIR_ALLY,
        Type.POWER_REROLLS,
        Type.POWER_SKIPS,
        Type.BOSS_W1_NO_DAMAGE,
        Type.BOSS_W2_NO_DAMAGE,
        Type.BOSS_W3_NO_DAMAGE,
        Type.HELL_NO_DAMAGE,
        Type.LEVEL_WON_WITHOUT_ATTACKING,
        Type.TURTLE_PET,

        Type.FULL_RUN_NO_DAMAGE,

        Type.SKIN_CHANGED,

        Type.BOSS_W1_MET,
        Type.BOSS_W2_MET,
        Type.BOSS_W3_MET,
        Type.TURTLE_PET_DAYS,
    };

    /// <summary>
    /// Also rebuilt on every read. Together with cumulativeTypes it covers every member except NONE
    /// and FALL_INTO_SEA, which appear in neither list.
    /// </summary>
    public static List<Type> highscoreTypes => new List<Type>()
    {
        Type.REACH_LEVEL,
        Type.DEAL_DAMAGE_AT_ONCE,
        Type.BEAT_ASCENSION,
        Type.ENEMIES_KILLING_ALLIES_AT_ONCE,
        Type.KILLED_ENEMIES_AT_ONCE,
        Type.MAX_DODGED_SHOTS_WITH_ONE_HEART,
        Type.USED_ALL_POWERS,
        Type.COINS_CARRIED,
        Type.DIE_WITH_COINS,
        Type.MAX_REROLL_AND_SKIPS_IN_ONE_RUN,
        Type.FIND_SKINS_TOTAL,
    };

    /// <summary>
    /// Marked ES3NonSerializable, so the ES3 serializer leaves it out of saved data; no other field
    /// in the class carries this mark.
    /// </summary>
    [ES3NonSerializable] public bool editAchievements;

    /// <summary>
    /// Holds one integer per achievement type. Indexing a key that was never added throws
    /// KeyNotFoundException, so reads of kinds that may be absent need TryGetValue or a guard.
    /// </summary>
    public Dictionary<Type, int> achievements;
    public int initialized;
    public List<string> milestoneTags;
}
