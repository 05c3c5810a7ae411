// The meta area's scenes: the time-to-kill test room (a work-in-progress level). The program's start
// also starts the local replacement of Google Forms (once per process) and points the forms' host
// at it, so that the game's form posts reach it.
using UnityEngine.Networking;

public static partial class Game
{
    static partial void RegisterMeta()
    {
        UnityWebRequest.hostAddresses[GoogleForms.Host] = GoogleForms.Start();
        CombatRoom.Register(CombatRoom.TTKRoom);
    }
}
