/*
 * Stores, as a ScriptableObject asset, a list of achievement entries, each tying an id and icon to
 * a lifetime-quest unlock condition and an optional statistic name.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class PlatformAchievement
{
    public string id;
    public LifetimeQuest unlockCondition;
    public bool useStatistics;
    public string statisticsName;
    public Sprite icon;
}
[CreateAssetMenu(menuName = "Day of the Shell/Data/Achievement Data", fileName = "Platform Achievement Data", order = ~99)]
public class PlatformAchievementData : ScriptableObject
{
    public List<PlatformAchievement> achievements;

}
