/*
 * Room asset listing level types with integer weights. GetLevelType makes a fresh weighted random
 * pick of one type on each call.
 */
using System;
using System.Collections.Generic;
using static Renrovio.CoolUtils.RandomUtils;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Levels/Room", fileName = "New Room")]
public class Room : ScriptableObject
{
    [Serializable]
    public class PossibleLevel
    {
        public LevelType type;
        public int weight;
    }

    public List<PossibleLevel> possibleLevels;

    public LevelType GetLevelType() => possibleLevels.WeightedRandom(l => l.type, l => l.weight);
}
