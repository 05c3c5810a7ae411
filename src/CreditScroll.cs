/*
 * Scrolls the credits once their layout is ready, then leaves the scene. Start hides the canvas
 * and polls IsInit until the credits height passes 6000. StartScroll then resets the position,
 * enables the tween and blinks the last entry. Update keeps the tween duration tied to fastCredits
 * and calls Finish once the position reaches the content height.
 */
using System.Linq;
using Renrovio.CoolTween;
using Renrovio.CoolUtils;
using RectTransform = UnityEngine.RectTransform;
using UnityEngine;

public class CreditScroll : MonoBehaviour
{
  public TweenPositionYBy tween;
  public RectTransform credits;
  public CanvasGroup canvasGroup;
  public bool fastCredits;
  
  private static CreditScroll _instance;
  public static CreditScroll instance => _instance != null ? _instance : (_instance = FindObjectOfType<CreditScroll>() ?? _instance);
  public void Awake() {
    if (_instance == null) {
      _instance = this;
    }
    // A copy that wakes after one is already registered destroys itself, so the static instance
    // stays unique.
    if (_instance != this) {
      Destroy(gameObject);
    }
  }
  
  public float pos {
    get => credits.anchoredPosition.y;
    set => credits.anchoredPosition = credits.anchoredPosition.WithY(value);
  }
  public float maxPos => credits.sizeDelta.y;

  public bool IsInit() => maxPos > 6000;

  public void Start() {
    Managers.INPUT.SetLayerActive(InputManager.Layer.Credits, true);
    canvasGroup.alpha = 0;
    Managers.UI.transition.FadeOut();
    DelayUtils.When(this, IsInit, StartScroll, 0.1f, 1000);
  }

  public void StartScroll() {
    canvasGroup.alpha = 1;
    pos = 0;
    tween.enabled = true;
    var lastChild = credits.Children().LastOrDefault();
    lastChild.gameObject.SetActive(false);
    // The last entry toggles every 0.2 seconds and ends visible at 1 second.
    0.2f.Wait(this, () => lastChild.gameObject.SetActive(true));
    0.4f.Wait(this, () => lastChild.gameObject.SetActive(false));
    0.6f.Wait(this, () => lastChild.gameObject.SetActive(true));
    0.8f.Wait(this, () => lastChild.gameObject.SetActive(false));
    1f.Wait(this, () => lastChild.gameObject.SetActive(true));
  }

  public void Update() {
    tween.duration = fastCredits ? 0.3f : 1;
    if(IsInit() && pos.IsAboutOrHigherThan(maxPos)) Finish();
  }

  public void Finish() {
    // Credits opened from the title screen fade back to it; from anywhere else they lead to the
    // hub.
    if (Managers.S?.previousScene == "MenuTitle") {
      Managers.UI?.transition?.FadeIn("MenuTitle", false);
      return;
    }
    Managers.L.TransitionToHub();
  }
}
