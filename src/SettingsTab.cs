/*
 * Slides one settings page in from the right or out to the left. Enable first activates the page,
 * which makes it interactable and selects firstSelected, then places it 1000 units to the right
 * and moves it back. Disable starts from zero, moves the page left and deactivates it when the
 * tween ends.
 */
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

public class SettingsTab : MonoBehaviour
{
	[TabGroup("Settings", "Tabs")]
	public LocalizedString title;
	[TabGroup("Settings", "Tabs"), Required, ChildGameObjectsOnly]
	public CanvasGroup canvasGroup;
	[TabGroup("Settings", "Tabs"), Required, ChildGameObjectsOnly]
	public RectTransform rectTransform;
	[TabGroup("Settings", "Tabs"), Required, ChildGameObjectsOnly]
	public Selectable firstSelected;

	int distance = 1000;

	public void Enable(float duration) // ENABLE
	{
		SetActive(true);
		rectTransform.anchoredPosition = distance * Vector2.right;
		// The move is scaled by lossyScale.x: for example, -500 at a scale of 0.5.
		this.MoveXBy((-distance) * transform.lossyScale.x, duration, Style.EaseOut);
	}

	public void Disable(float duration) // DISABLE
	{
		rectTransform.anchoredPosition = Vector2.zero;
		this.MoveXBy((-distance) * transform.lossyScale.x, duration, Style.EaseOut).Then(() => SetActive(false));
	}

	public void SetActive(bool active)
	{
		gameObject.SetActive(active);
		canvasGroup.interactable = active;
		if (active)
		{
			EventSystem.current.SetSelectedGameObject(firstSelected.gameObject);
		}
	}
}
