/*
 * Modal tutorial popup that shows a localized text and a video clip while the game is paused.
 * Start stores the holder's resting height and parks it 1100 units above. OpenTutorialBox pauses
 * the game, enables the UI prompt input layer and fills the content, then calls Open after 0.75 s
 * to slide and fade the holder in. Close undoes each step: it slides the holder back up, disables
 * it, resumes and turns off the prompt layer.
 */
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Video;
using DG.Tweening;

public class TutorialBox : MonoBehaviour
{
    public bool editState;
    public UnityEvent OnOpen, OnClose;

    public bool open;
    public float originalPositionY;
    
    public GameObject holder;
    public TMP_Text description;
    public VideoPlayer videoPlayer;
    public GameObject okButton;
    
    public void Start()
    {
        originalPositionY = holder.transform.localPosition.y;
        holder.transform.localPosition += Vector3.up * 1100;
    }
    public void OpenTutorialBox(TutorialBoxData data)
    {
        // Guards against reopening while the box is showing. The flag is set only in Open, after
        // the delay.
        if (open) return;

        Managers.L.RequestPause();
        Managers.INPUT.SetLayerActive(InputManager.Layer.UIPrompt, true);

        description.text = Utils.Format(data.description.GetLocalizedString());
        videoPlayer.clip = data.video;
        this.Wait(0.75f, Open);
    }

    public void Open()
    {
        open = true;
        Managers.CAM.SetCardPostProcessWeightTo(1f, 0.5f);
        holder.SetActive(true);
        this.Wait(0.5f, new(() => Managers.UI.hUD.Hide(false)));
        holder.MoveLocalYTo(originalPositionY, 0.5f, Style.OutCubic);
        holder.TweenAlphaTo(1f, 1f, Style.OutCubic);
        OnOpen.Invoke();
    }
    public void Close()
    {
        if (open == false) return;

        open = false;
        this.Wait(0.5f, new(() => Managers.UI.hUD.Show(false)));
        // Goes back to the parked height used in Start, and the holder is deactivated once the
        // slide ends.
        holder.MoveLocalYTo(originalPositionY + 1100, 0.5f, Style.InCubic)
            .ThenDisable(holder);
        holder.TweenAlphaTo(0f, 1f, Style.InCubic);
        Managers.CAM.SetCardPostProcessWeightTo(0f, 0.5f);
        this.Wait(0.5f, new(() => Managers.UI.hUD.Show(false)));

        // Pairs with the RequestPause in OpenTutorialBox.
        Managers.L.RequestResume(false);
        Managers.INPUT.SetLayerActive(InputManager.Layer.UIPrompt, false);
        OnClose.Invoke();
    }
}
