/*
 * Handles an NPC the player can interact with. Start creates its status box one frame later unless
 * noBox is set. UIInteract switches input to Standby, then either invokes OnInteract at once or,
 * after dialogueDelay, plays a dialogue and fires OnInteract when it ends. playedDialogueThisScene
 * limits the dialogue to one play per scene instance.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using TMPro;

public class NPC : MonoBehaviour
{
    public UnityEvent OnInteract;
    public NPCDialogueData dialogues;
    public string id;
    public bool isLocked;
    public bool noBox;
    public bool editState;
    public NPCStatusBox npcStatusBox;
    public float dialogueDelay;
    public bool isHubWarden;

    bool playedDialogueThisScene;

    public void Start()
    {
        if (!noBox) { this.WaitOneFrame(() => npcStatusBox = Managers.UI.InstantiateNPCInfoUI(this)); }
    }

    public void UIInteract()
    {
        // The hub warden ignores interaction until the lifetime PLAYED_RUNS count exceeds one; a
        // count of 1 returns here.
        if (isHubWarden && AchievementUtils.Get(Managers.S.save.lifetimeAchievements, Achievements.Type.PLAYED_RUNS) <= 1) { return; }
        npcStatusBox?.Hide();
        Managers.INPUT.SetLayerActive(InputManager.Layer.Standby);
        if (playedDialogueThisScene || dialogues == null) { OnInteract.Invoke(); return; }
        this.Wait(dialogueDelay, StartDialogue);
    }

    public void StartDialogue()
    {
        // The id is stored as a milestone tag before any dialogue is chosen. NPCStatusBox.Init
        // hides the marker for ids found in that list.
        ListUtils.AddUnique(Managers.S.save.lifetimeAchievements.milestoneTags, id);

        DialogueData dialogue = dialogues.ComputeDialogueToPlay();
        // When there is no dialogue to play, the NPC goes straight to the interaction and the flag
        // stays false, so the next interaction tries again.
        if(dialogue == null) { OnInteract.Invoke(); return; }

        playedDialogueThisScene = true;
        Managers.UI.dialogueHolder.OnDialogueEnd.AddOneTimeListener(OnInteract);
        Managers.UI.dialogueHolder.StartDialogue(dialogue, false);
    }

    public void EndDialogue()
    {
        Managers.UI.dialogueHolder.OnDialogueEnd.RemoveListener(EndDialogue);
        OnInteract.Invoke();
    }
}
