using UnityEngine;

[System.Serializable]
public struct LootEffect
{
    /// <summary>
    /// The meaning of loot depends on rewardType, so the two fields must be set together.
    /// </summary>
    public RewardSpawner.Reward rewardType;

    /// <summary>
    /// For weapons and powers it is the name of the reward
    /// For money, this field is used to linearly add / substract money (-100 = -100, 50 = +50) -> Max is (+-65k) with int16
    /// </summary>
    public string loot;
}
