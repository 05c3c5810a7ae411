/*
 * Lets the player skip a cutscene by holding an input. StartSkip and CancelSkip set skipping, and
 * each frame UpdateSkipSlider fills the slider while it is held and drains it otherwise. When the
 * slider reaches 1, finishCutsceneTrigger fires once. Start also enables the Cutscene input layer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Renrovio;

public class CutsceneManager : MonoBehaviour
{
	private static CutsceneManager _instance;
	public static CutsceneManager instance { get { return _instance != null ? _instance : (_instance = FindObjectOfType<CutsceneManager>() ?? _instance); } }


	// set in inspector
	[NotNull] public float skipDuration;

	// set in code
	[NotNull] [HideInInspector] public bool editState = false;
	[NotNull] [HideInInspector] public bool skipping = false;
	[NotNull] [HideInInspector] public bool skipped = false;
	[NotNull] [HideInInspector] public EventTrigger finishCutsceneTrigger = null;

	[HideInInspector] public TMP_Text skipText;
	[HideInInspector] public Slider skipSlider;



	public void Awake()
	{
		if (_instance == null) _instance = this;
		if (_instance != this) Destroy(gameObject); // ensure singleton holding true instance
	}

	public void Start()
	{
		skipSlider.value = 0;
		skipText.gameObject.SetActive(false);

		Managers.INPUT.SetLayerActive(InputManager.Layer.Cutscene, true);
	}

	public void Update()
	{
		UpdateSkipSlider();
	}



	public void StartSkip()
	{
		skipping = true;
		skipText.gameObject.SetActive(true);
	}

	public void CancelSkip()
	{
		skipping = false;
		skipText.gameObject.SetActive(false);
	}

	public void UpdateSkipSlider()
	{
		// Once skipped, the slider stops updating, so Skip and its trigger fire only once.
		if (skipped) return;

		// Draining runs three times faster than filling. Example: with skipDuration 2, an empty
		// slider fills after 2 seconds of holding, and a full one drains in about 0.67 seconds.
		var speed = skipping ? +1 : -3;

		skipSlider.value += speed * Time.deltaTime / skipDuration;
		if (skipSlider.value >= 1) Skip();
	}

	public void Skip()
	{
		skipped = true;
		finishCutsceneTrigger.Trigger();
	}
}
