/// <summary>
/// Serializable record pairing a level name with an unlock condition, world and room type.
/// </summary>
[System.Serializable]
public class ProcDifLevel
{
    public string level;
    public LifetimeQuest unlockCondition;
    public ProcDifRoom.World world;
    public ProcDifRoom.Type type;
}
