using UnityEngine;

public class TutorialTrigger : MonoBehaviour
{
    public TutorialBoxData data;

    /// <summary>
    /// Static, so the listener is added once for all triggers and persists across instances.
    /// </summary>
    public static bool eventSet;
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
        if (eventSet)
            return;

        Managers.HERO.OnTurnStart.AddListener(SendQueuedData);
        eventSet = true;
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
