/*
 * Serializable loot entry pairing a reward type with a drops-per-level rate and an optional
 * power-up ID, empty by default.
 */
using System;

[Serializable]
public class LootData
{
    public RewardSpawner.Reward rewardType;
    public string powerUp;
    public float dropsPerLevel;

    public LootData(RewardSpawner.Reward rewardType, float dropsPerLevel, string powerUp = "")
    {
        this.rewardType = rewardType;
        this.dropsPerLevel = dropsPerLevel;
        this.powerUp = powerUp;
    }
}
