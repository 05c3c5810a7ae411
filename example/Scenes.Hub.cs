// The Hub scene: the room builder with the hub's spec (CombatRoom.Hub.cs). It replaces a placeholder
// Hub registered before it.
public static partial class Game
{
    static partial void RegisterHub() => CombatRoom.Register(CombatRoom.Hub);
}
