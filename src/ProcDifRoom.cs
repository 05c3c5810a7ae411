/*
 * Serializable room template: world, type, medium and hard difficulty, evil-portal settings,
 * rewards and an optional tutorial variant. The Show predicates tell which settings matter for a
 * room type. PortalManager combines ShowEvilPortal with the evilPortal, condition and spawn-rate
 * fields to decide whether the evil portal appears. The static doublePortals flag is shared by
 * every room.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using Renrovio.CoolUtils;
using static Renrovio.CoolUtils.RandomUtils;

[System.Serializable]
public class ProcDifRoom
{
    public enum DifficultyValue
    {
        Medium,
        Hard
    }

    /// <summary>
    /// The numbers of the later members are fixed explicitly, and PowerReward is 4 implicitly. Each
    /// stored enum value is its integer, so renumbering a member changes what existing data means.
    /// </summary>
    public enum Type
    {
        Fight,
        Miniboss,
        Merchant,
        Boss,
        PowerReward,
        WeaponReward = 7,
        RewardUpgrade = 5,
        OptionalFight = 6
    }

    public enum World
    {
        World1,
        World2,
        World3
    }

    public World world;
    public Type type;
    [FormerlySerializedAs("difficulty")]
    public int difficultyMedium;
    public int difficultyHard;

    public bool evilPortal;
    public float evilPortalSpawnRate;
    public LifetimeQuest evilPortalCondition;
    
    public List<RewardSpawner.Reward> rewardBag;
    public RewardSpawner.Reward reward1;
    public RewardSpawner.Reward reward2;

    public bool hasATutorialVersion;
    public string tutorialLevel;
    public int tutorialDifficulty;
    [HideInInspector]
    public List<RewardSpawner.Reward> tutorialRewardBag;

    public static bool doublePortals;

    /// <summary>
    /// Copy constructor. The reward-bag lists are copied by reference, so the copy and the source
    /// share the same lists.
    /// </summary>
    public ProcDifRoom(ProcDifRoom other)
    {
        world = other.world;
        type = other.type;
        difficultyMedium = other.difficultyMedium;
        difficultyHard = other.difficultyHard;
        evilPortal = other.evilPortal;
        evilPortalCondition = other.evilPortalCondition;
        evilPortalSpawnRate = other.evilPortalSpawnRate;
        reward1 = other.reward1;
        reward2 = other.reward2;
        rewardBag = other.rewardBag;
        tutorialDifficulty = other.tutorialDifficulty;
        tutorialLevel = other.tutorialLevel;
        tutorialRewardBag = other.tutorialRewardBag;
        hasATutorialVersion = other.hasATutorialVersion;
    }

    public bool ShowRewards()
    {
        return type == Type.Fight || type == Type.Miniboss || type == Type.Boss || type == Type.OptionalFight;
    }
    
    public bool ShowDifficulty()
    {
        return type == Type.Fight || type == Type.Boss || type == Type.Miniboss;
    }

    /// <summary>
    /// Only fight and miniboss rooms can have an evil portal. ShowEvilPortalParameters also
    /// requires the evilPortal flag.
    /// </summary>
    public bool ShowEvilPortal() => type == Type.Fight || type == Type.Miniboss;

    public bool ShowEvilPortalParameters() => ShowEvilPortal() && evilPortal;

    /// <summary>
    /// Only fights append the medium difficulty. For example, World2 Fight with difficultyMedium 3
    /// gives "World2 Fight 3", and a boss room gives "World1 Boss".
    /// </summary>
    public string DisplayName()
    {
        return $"{world} {type}{(type == Type.Fight ? $" {difficultyMedium}" : "")}";
    }

    /// <summary>
    /// Hue input before Frac is (index + 1) / 3.5: about 0.29, 0.57 and 0.86 for World1 to World3.
    /// </summary>
    public static Color GetWorldColor(World w) =>
        Color.HSVToRGB((((int)w + 1f) / 3.5f).Frac(), 0.75f, 1f);

    /// <summary>
    /// Hue input before Frac is index / 3.7. Fight gives 0 and Miniboss about 0.27, while
    /// WeaponReward (7) gives about 1.89.
    /// </summary>
    public static Color GetTypeColor(Type t) =>
        Color.HSVToRGB((((int)t) / 3.7f).Frac(), 0.75f, 1f);

    public static Color GetDifficultyColor(int i) => Variant.DifficultyColor(i);
}
