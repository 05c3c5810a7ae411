// The run's end (RunEnd): waiting for the scene that an exit loads.
using UnityEngine;
using Object = UnityEngine.Object;

public static partial class Player
{
    // Runs frames until the scene that was active has gone and the next one has woken.
    public static bool WaitForNextScene(LevelManager left, int maxFrames = 30 * 30)
        => WaitFor(() => left == null && Object.FindObjectOfType<UIManager>() != null, maxFrames);
}
