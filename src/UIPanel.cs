/*
 * Generic fading UI panel that pauses the game while shown and moves through Closed, Transitioning
 * and Open states. Open and Close start a fade and then hand over to DisableInputs. DisableInputs
 * holds the panel in Transitioning with the Standby input layer active, then settles the state,
 * visibility and the panel's own input layer after the delay. The post-process and HUD hiding
 * chosen on open is stored in usePostProcess, so Close undoes exactly what Open did.
 * UIUpdateGradient fades the scroll edge gradients from where the content sits against the
 * viewport.
 */
using Renrovio;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIPanel : MonoBehaviour
{
    /// <summary>
    /// Default applies post-processing only when opened over combat input, Force always applies it,
    /// and Ignore never does.
    /// </summary>
    public enum PostProcessBehavior
    {
        Default,
        Force,
        Ignore
    }
    public bool editState;
    public UnityEvent OnOpen, OnClose;
    [ShowIf("@editState")]
    public InputManager.Layer inputLayer;
    [ShowIf("@editState")]
    public bool usePostProcess;
    [ShowIf("@editState")]
    public GameObject firstSelected;
    [ShowIf("@editState")]
    public CanvasGroup canvasGroup;
    public enum State
    {
        Closed,
        Transitioning,
        Open
    }
    public State state;

    [ShowIf("@editState")]
    public ScrollRect scrollRect;
    [ShowIf("@editState")]
    public CanvasGroup gradientTop, gradientBottom;

    public void Open() => Open(PostProcessBehavior.Default);
    public void Open(PostProcessBehavior postProcessBehavior)
    {
        // Only a fully closed panel opens, so calls during a transition are dropped.
        if (state != State.Closed)
            return;

        usePostProcess =
            postProcessBehavior switch
            {
                PostProcessBehavior.Force => true,
                PostProcessBehavior.Ignore => false,
                _ => Managers.INPUT?.TopLayer() == Managers.INPUT?.combat
            };

        Managers.L.RequestPause();
        gameObject.SetActive(true);
        // Resets the alpha so the fade always starts from invisible, even after an interrupted
        // close.
        canvasGroup.alpha = 0;
        canvasGroup.TweenAlphaTo(1, 0.25f, Style.OutCubic);

        if (usePostProcess)
        {
            Managers.CAM?.SetCardPostProcessWeightTo(1, 0.3f);
            Managers.UI?.hUD?.Hide(true);
        }
        DisableInputs(0.25f);
        // Starts the list at its top when there is a vertical scrollbar.
        if (scrollRect?.verticalScrollbar != null)
            scrollRect.ScrollTo(1);
        OnOpen.Invoke();
    }
    public void Close()
    {
        // Only a fully open panel closes. Any other state returns before the pause is released.
        if (state != State.Open)
            return;

        canvasGroup.TweenAlphaTo(0, 0.25f, Style.InCubic);

        if (usePostProcess)
        {
            Managers.UI?.hUD?.Show(true);
            Managers.CAM?.SetCardPostProcessWeightTo(0, 0.3f);
        }

        Managers.L.RequestResume(false);
        DisableInputs(0.25f, true);
        OnClose.Invoke();
    }

    public void DisableInputs(float duration, bool thenClose = false)
    {
        // An active transition is not restarted. A call made now is ignored, and its close request
        // is lost.
        if (state == State.Transitioning)
            return;

        state = State.Transitioning;
        canvasGroup.interactable = false;
        Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, true);
        // After the delay, thenClose decides the final state: closing ends Closed, inactive and
        // without its input layer, and opening ends Open, interactable and with the panel's input
        // layer active.
        this.Wait(duration, () =>
        {
            state = thenClose ? State.Closed : State.Open;
            gameObject.SetActive(!thenClose);
            canvasGroup.interactable = !thenClose;
            UIUpdateGradient();
            Managers.INPUT.SetLayerActive(inputLayer, !thenClose);
            Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, false);
        });
    }

    public void UIUpdateGradient()
    {
        if (scrollRect?.verticalScrollbar == null)
            return;

        // Gradients show only while the scrollbar is visible, which means only when the content
        // overflows the viewport.
        gradientBottom.transform.parent.SetActive(scrollRect.verticalScrollbar.isActiveAndEnabled);

        var vpTop = scrollRect.viewport.Top();
        var vpBottom = scrollRect.viewport.Bottom();
        // Places a height on the viewport's span from bottom to top. The bottom gradient grows as
        // the content's bottom drops below the viewport, over the first 0.3 of a viewport height,
        // and the top gradient mirrors this above.
        float PercentOfViewport(float height) => height.Prel(vpBottom, vpTop);
        var cTop = scrollRect.content.Top();
        var cBottom = scrollRect.content.Bottom();

        gradientBottom.alpha = PercentOfViewport(cBottom).Prel(0, -0.3f);
        gradientTop.alpha = PercentOfViewport(cTop).Prel(1, 1.3f);
    }
}
