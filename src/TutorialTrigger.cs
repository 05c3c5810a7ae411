using UnityEngine;

public class TutorialTrigger : MonoBehaviour
{
    public TutorialBoxData data;

    /// <summary>
    /// Static, so the listener is added once for all triggers; kept with the hero it was added to,
    /// since each room's scene brings a new hero.
    /// </summary>
    public static Unit eventSetOn;
    public static TutorialBoxData queuedData;

    public void Trigger()
    {
        // A later trigger overwrites an earlier one before the turn starts; only the last queued
        // box is shown.
        queuedData = data;
        SetEvent();
    }

    public void SetEvent()
    {
        if (eventSetOn == Managers.HERO)
            return;

        Managers.HERO.OnTurnStart.AddListener(SendQueuedData);
        eventSetOn = Managers.HERO;
    }

    public static void SendQueuedData()
    {
        if (queuedData == null)
            return;

        // Clearing after opening means each queued box shows once, on the first turn start after
        // it was queued.
        Managers.UI.tutorialBox.OpenTutorialBox(queuedData);
        queuedData = null;
    }
}
