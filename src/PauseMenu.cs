/*
 * Runs the pause overlay. Start records the panel's resting height and pushes it 1100 units up.
 * Open and Close slide it in and out over 0.5 s, request pause or resume and toggle the Pause
 * input layer. inAnim blocks both methods for those 0.5 s so they cannot overlap. fromCombat is
 * recorded at Open and decides whether Close restores the combat HUD and post-processing.
 * RestartRun and Quit hand their actions to confirmPopup.
 */
using UnityEngine;
using UnityEngine.UI;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using DG.Tweening;
using UnityEngine.Events;

public class PauseMenu : MonoBehaviour
{
    public bool editState;
    public UnityEvent OnOpen;
    public UnityEvent OnClose;
    public UnityEvent OnHoverAnyButton;
    public UnityEvent OnUnhoverAnyButton;
    public bool open;
    public bool inAnim;
    public float originalPositionY;
    public bool isQuitting;
    public bool fromCombat;
    public GameObject holder;
    public CanvasGroup canvasGroup;
    public GameObject firstSelected;
    public ConfirmPopup confirmPopup;

    public void Start()
    {
        // Without a holder, originalPositionY keeps its serialized value and nothing is moved.
        if (holder == null) { return; }
        originalPositionY = holder.transform.localPosition.y;
        holder.transform.localPosition += 1100 * Vector3.up;
    }
    public void Open()
    {
        if(open || inAnim) { return; }
        inAnim = true;
        open = true;
        Managers.L.RequestPause();
        // This is read before the Pause layer is activated on the next line, so it reflects the
        // layer that was on top when the pause was requested.
        fromCombat = Managers.INPUT?.TopLayer() == Managers.INPUT?.combat;
        Managers.INPUT.SetLayerActive(InputManager.Layer.Pause);
        holder.SetActive(true);
        holder.MoveLocalYTo(originalPositionY, 0.5f, Renrovio.CoolerTween.Style.EaseOutBack);
        holder.TweenAlphaTo(1f, .5f);
        if (fromCombat)
        {
            // The card post-process weight rises to 1 over 0.3 s and the HUD hides. Close reverses
            // both only when the same flag is set.
            Managers.CAM?.SetCardPostProcessWeightTo(1f, 0.3f);
            Managers.UI?.hUD?.PauseHide();
        }
        Managers.UI?.hUD?.UpdateResourceAlpha();
        this.Wait(0.5f, () => inAnim = false);
        OnOpen.Invoke();

        // Stat icons become selectable only while no weapon power is set. Close always turns them
        // off, and HoverButton turns them off when a weapon is set.
        if (Managers.UI.hUD.weaponIcon.power == null) { Managers.UI.hUD.SetStatIconsSelectable(true); }
    }

    public void Close()
    {
        if (!open || inAnim) { return; }
        inAnim = true;
        open = false;
        Managers.INPUT.SetLayerActive(InputManager.Layer.Pause, false);
        // The target is the same 1100-unit offset that Start applied.
        holder.MoveLocalYTo(originalPositionY + 1100, 0.5f, Renrovio.CoolerTween.Style.EaseOutBack).ThenDisable(holder);
        canvasGroup.TweenAlphaTo(0f, .5f, Renrovio.CoolerTween.Style.EaseOut);
        Managers.UI?.hUD?.UpdateResourceAlphaFast();
        if (fromCombat) 
        {
            Managers.UI?.hUD?.PauseShow();
            Managers.CAM?.SetCardPostProcessWeightTo(0f, 0.3f);
        }
        this.Wait(0.5f, () => inAnim = false);
        // Resume is requested right away, while the panel is still sliding out.
        Managers.L.RequestResume();
        OnClose.Invoke();
        Managers.UI.hUD.SetStatIconsSelectable(false);
    }

    public void HoverButton()
    {
        OnHoverAnyButton.Invoke();
        if (Managers.UI.hUD.weaponIcon.power != null) { Managers.UI.hUD.SetStatIconsSelectable(false); }
    }

    public void UnhoverButton()
    {
        OnUnhoverAnyButton.Invoke();
    }
    public void Resume()
    {
        Close();
    }
    public void OpenSettings()
    {
        Managers.UI?.settings?.uiPanel?.Open();
    }
    public void RestartRun()
    {
        confirmPopup?.SetAction(() =>
        {
            Managers.INPUT.SetLayerActive(InputManager.Layer.Pause, false);
            // A tutorial run that has a current run restarts through TransitionNewRun. Any other
            // case fades to the Hub and, outside the hub, also counts a played run and reports a
            // give-up to analytics.
            if (Managers.S?.currentRun != null && Managers.L != null && Managers.L.IsTutorialRun()) { Managers.L.TransitionNewRun(Managers.UI?.transition, true, true); }
            else
            {
                Managers.UI?.transition?.FadeIn("Hub");
                if (Managers.B?.isHub == true) { return; }
                if (Managers.S is not null) { AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.PLAYED_RUNS); }
                if (Managers.ANALYTICS) { Managers.ANALYTICS.level.isGiveUp = true; Managers.ANALYTICS.FinishLevel(true); }
            }
        });
    }
    public void Quit()
    {
        // Once a quit is confirmed, further Quit calls are ignored; nothing here resets
        // isQuitting.
        if (isQuitting) { return; }
        confirmPopup.SetAction(() =>
        {
            Managers.INPUT.SetLayerActive(InputManager.Layer.Pause, false);
            isQuitting = true;
            Managers.UI?.transition?.FadeIn("MenuTitle");
        });
        confirmPopup.DisplaySubtitle(true);
    }
}
