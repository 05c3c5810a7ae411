/*
 * Shows a toast that jumps 200 units left and slides back while fading in over 1 s. If asked to,
 * it waits 5 s, slides 200 units further right while fading out, and then destroys its GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using TMPro;

public class LifetimeAchievementVisuals : MonoBehaviour
{
    public TMP_Text labelText;
    public CanvasGroup canvasGroup;

    public void Start()
    {
        canvasGroup.alpha = 0f;
    }

    public void FadeIn(string label, bool withFadeOut)
    {
        labelText.text = label;
        transform.localPosition += 200f * Vector3.left;
        this.MoveLocalXBy(200f, 1f);
        canvasGroup.TweenAlphaTo(1f, 1f);
        // The fade-out is scheduled only while the component is active and enabled. Otherwise the
        // toast stays on screen.
        if (withFadeOut && isActiveAndEnabled) { this.Wait(5, FadeOut); }
    }

    public void FadeOut()
    {
        this.MoveLocalXBy(200f, 1f, Style.EaseOut);
        canvasGroup.TweenAlphaTo(0f, 1f, Style.EaseOut).ThenDestroy(gameObject);
    }
}
