/*
 * Menu entry that funnels pointer and UI-navigation events into one Select, Deselect and Submit
 * path, so mouse and keyboard or gamepad behave alike. Selecting moves the highlight lines of
 * whichever MenuTitle or LanguageSelection is assigned onto this button and whitens the text.
 * Deselecting restores the color captured at Start and hides those lines. Every path returns early
 * once active is false.
 */
using Renrovio.CoolUtils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonMenuTitle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectHandler, IDeselectHandler, ISubmitHandler
{
  public UnityEvent OnHoverEnter;
  public UnityEvent OnHoverExit;
  public UnityEvent OnClick;
  public MenuTitle menu;
  public LanguageSelection menuLanguage;
  public TMP_Text text;
  public bool active;
  Color baseColor;

  public void Start() {
    baseColor = text.color;
    if(!active) Disable();
  }

  /// <summary>
  /// Dims the text to alpha 0.2 and turns off the Button component; from then on every handler
  /// below returns at its active check.
  /// </summary>
  public void Disable() {
    active = false;
    text.SetAlpha(0.2f);
    GetComponent<Button>().enabled = false;
  }

  public void OnPointerEnter(PointerEventData eventData) => Select();
  public void OnSelect(BaseEventData eventData) => Select();
  
  public void Select() {
    if (!active) return;
    if (menu) menu.SetLinesAtRectTransform(GetComponent<RectTransform>());
    if (menuLanguage) menuLanguage.SetLinesAtRectTransform(GetComponent<RectTransform>());
    text.color = Color.white;
    OnHoverEnter.Invoke();
  }
  
  public void OnPointerExit(PointerEventData eventData) => Deselect();
  public void OnDeselect(BaseEventData eventData) => Deselect();

  public void Deselect() {
    if (!active) return;
    text.color = baseColor;
    if(menu) menu.lines.gameObject.SetActive(false);
    if(menuLanguage) menuLanguage.lines.gameObject.SetActive(false);
    OnHoverExit.Invoke();
  }
  
  public void OnPointerClick(PointerEventData eventData) => Submit();
  public void OnSubmit(BaseEventData eventData) => Submit();

  public void Submit() {
    if (!active) return;
    // Deselect runs first so the highlight lines are hidden and the text color restored before
    // click listeners react.
    Deselect();
    OnClick.Invoke();
  }
}
