/*
 * Plays sequences of portrait-and-text dialogue lines in a panel that slides up from below.
 * StartDialogue pauses the game, records the dialogue as played, optionally adds a milestone tag,
 * opens the panel and shows the first line after 0.5 s. Pass fades the line out and advances
 * current. Once past the last line, EndDialogue closes the panel, requests a resume and fires
 * OnDialogueEnd. canPass blocks skipping until a line's reveal finishes, and bossIntroDialogue
 * leaves the Dialogue input layer untouched and keeps the HUD hidden on close.
 */
using System;
using System.Collections.Generic;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Renrovio.CoolerTween.TweenXtensions;
using static Renrovio.CoolUtils.ColorUtils;
using static Renrovio.CoolUtils.DelayUtils;
using static Renrovio.CoolUtils.ListUtils;
using static Renrovio.CoolUtils.RandomUtils;
using static Utils;

[Serializable]
public class DialogueLine
{
    public Sprite portrait;
    public UnityEngine.Localization.LocalizedString text;
    public FMODUnity.EventReference soundEvent;
}

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Dialogue Data")]
public class DialogueData : SerializedScriptableObject
{
    /// <summary>
    /// When non-empty, this tag is added once to the lifetime milestone tags as the dialogue
    /// starts.
    /// </summary>
    public string onDialogueAddMilestoneTag;
    public List<DialogueLine> dialogueLines;
}

public class DialogueHolder : MonoBehaviour
{
    [Header("Externals")]
    public DialogueData currentDialogueData;
    /// <summary>
    /// Index of the shown line in currentDialogueData.dialogueLines; StartDialogue resets it to 0.
    /// </summary>
    public int current;

    public bool editState;

    /// <summary>
    /// Set at the end of Start. StartDialogue waits on it, so a dialogue requested earlier still
    /// begins after the panel has been positioned.
    /// </summary>
    public bool init = false;
    public bool open;
    public bool inDialogue;
    public bool canPass;

    public float originalPositionY;

    public UnityEngine.Events.UnityEvent2 OnDialogueEnd;
    public bool bossIntroDialogue;

    [Header("Externals")]
    public TMP_Text text;
    public Image inputIcon;
    public Image portrait;
    public GameObject holder;
    public CanvasGroup canvasGroup;

    public void Start()
    {
        originalPositionY = holder.transform.localPosition.y;
        // Parks the holder 1100 units below its resting height. Open moves it to originalPositionY
        // and Close moves it down 1100 again.
        holder.transform.localPosition += Vector3.down * 1100;

        portrait.SetAlpha(0);
        text.SetAlpha(0);
        inputIcon.SetAlpha(0);
        init = true;
    }
    public void Open()
    {
        if (open)
            return;
        open = true;
        Managers.UI.OnDialogueEnter.Invoke();
        Managers.UI.hUD.Hide();
        holder.SetActive(true);
        holder.MoveLocalYTo(originalPositionY, 0.5f, Style.InExpo);
        canvasGroup.TweenAlphaTo(1, 0.2f);
    }
    public void Close()
    {
        if (!open)
            return;
        open = false;
        if (!bossIntroDialogue)
            Managers.INPUT.SetLayerActive(InputManager.Layer.Dialogue, false);
        Managers.UI.OnDialogueExit.Invoke();

        holder.MoveLocalYBy(-1100, 0.5f, Style.OutBack).ThenDisable(holder);
        canvasGroup.TweenAlphaTo(0, 0.2f);
        if (!bossIntroDialogue)
            Managers.UI.hUD.Show();

        Managers.L.RequestResume();
    }
    public void Pass()
    {
        if (!canPass)
            return;
        canPass = false;

        // current advances at once, but the next line appears only after the 0.3 s fade-out. For a
        // three-line dialogue, reaching 3 ends the dialogue instead.
        current++;
        portrait.TweenAlphaTo(0, 0.3f);
        text.TweenAlphaTo(0, 0.3f);
        inputIcon.TweenAlphaTo(0, 0.3f);

        this.Wait(0.3f, () =>
        {
            if (current >= currentDialogueData.dialogueLines.Count)
            {
                EndDialogue();
                return;
            }
            SetDialogueLine(currentDialogueData.dialogueLines[current]);
        });

        Managers.UI.OnDialoguePassed.Invoke();
    }
    public void StartDialogue(DialogueData data, float delay)
    {
        // After delay seconds this calls the bool overload, so its inDialogue and null checks run
        // at that later time.
        this.Wait(delay, () => StartDialogue(data));
    }
    public void StartUniqueDialogue(DialogueData data)
    {
        // The asset name is the key, so two dialogue assets with the same name count as one.
        if (Managers.S.save.playedDialogues.Contains(data.name))
            return;
        StartDialogue(data);
    }
    public void StartDialogue(DialogueData data, bool isBossDialogue = false)
    {
        // A request made while a dialogue runs is dropped, not queued.
        if (inDialogue)
            return;
        if (data == null)
            return;
        this.When(() => init, () =>
        {
            Managers.L.RequestPause();
            bossIntroDialogue = isBossDialogue;

            inDialogue = true;

            currentDialogueData = data;
            current = 0;

            Managers.S.save.playedDialogues ??= new();
            // The dialogue counts as played as soon as it starts, even if it is never finished.
            Managers.S.save.playedDialogues.AddUnique(data.name);

            if (!data.onDialogueAddMilestoneTag.IsEmpty())
                Managers.S.save.lifetimeAchievements.milestoneTags.AddUnique(data.onDialogueAddMilestoneTag);

            // An empty dialogue exits at once: the pause it just requested is released, and it ends
            // a frame later, once the caller's OnDialogueEnd listeners are in place.
            if (currentDialogueData.dialogueLines.Count == 0)
            {
                Managers.L.RequestResume();
                this.WaitOneFrame(EndDialogue);
                return;
            }

            if (!isBossDialogue)
                Managers.INPUT.SetLayerActive(InputManager.Layer.Dialogue, true);
            // The Standby layer is switched off for every dialogue, boss intro or not.
            Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, false);

            Open();

            this.Wait(0.5f, () =>
            {
                SetDialogueLine(currentDialogueData.dialogueLines[current]);
            });
        });
    }
    /// <summary>
    /// Staggers the reveal. The portrait fades in while sliding 50 units from the left, the text
    /// fades in at 0.3 s, the input icon at 0.5 s, and passing is allowed at 0.6 s. The sound plays
    /// at once when set.
    /// </summary>
    public void SetDialogueLine(DialogueLine line)
    {
        text.text = Utils.Format(line.text.GetLocalizedString());
        portrait.sprite = line.portrait;
        portrait.SetAlpha(0);
        portrait.TweenAlphaTo(1, 0.3f);
        portrait.transform.position -= Vector3.right * 50;
        portrait.MoveXBy(50, 0.4f, Style.InExpo);

        this.Wait(0.3f, () =>
        {
            text.SetAlpha(0);
            text.TweenAlphaTo(1, 0.3f);
        });

        this.Wait(0.5f, () =>
        {
            inputIcon.SetAlpha(0);
            inputIcon.TweenAlphaTo(1, 0.3f);
        });

        this.Wait(0.6f, () => canPass = true);

        if (!line.soundEvent.IsNull)
            SoundUtils.OneShot(line.soundEvent);
    }
    public void EndDialogue()
    {
        // inDialogue is cleared before OnDialogueEnd fires, so a listener can start the next
        // dialogue.
        inDialogue = false;
        Close();
        OnDialogueEnd.Invoke();
    }
}
