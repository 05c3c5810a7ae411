/*
 * Covers the screen with a fading image while a scene changes. FadeIn ends the current level,
 * optionally saves, records the scene, fades the image to black over one second and starts an
 * async load that activates the new scene only when loading is nearly done and the delay has
 * passed. FadeOut starts from black and fades the image away, then disables the object.
 */
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class Transition : MonoBehaviour
{
	public Image image;

	public void FadeIn(string sceneName, bool save = true)
	{
		// An active overlay means a transition is already running, so a second FadeIn does
		// nothing.
		if (gameObject == null || gameObject.activeInHierarchy) return;

		Managers.L?.OnLevelEnd?.Invoke(new LevelManager.LevelData(Managers.B?.isHub ?? false, Managers.B?.enableFight ?? false, Managers.B?.world));
		if(save) Managers.S?.Save();
		if (Managers.S) Managers.S.previousScene = SceneManager.GetActiveScene().name;
		Managers.S?.currentRun?.seenLevels?.AddUnique(sceneName);
		
		gameObject.SetActive(true);
		image.SetAlpha(0);
		image.TweenAlphaTo(1, 1);

		Managers.MUSIC?.OnLoadingScreen(sceneName);
		LoadSceneAsync(sceneName, 1f);
	}

	public void SetToBlack()
	{
		gameObject.SetActive(true);
		image.SetAlpha(1);
	}
	
	public void FadeOut()
	{
		SetToBlack();
		this.WaitForFrames(2, () => image.TweenAlphaTo(0, 1.0f).ThenDisable(gameObject));
	}

	public void LoadSceneAsync(string scene, float delay = 0)
	{
		var load = SceneManager.LoadSceneAsync(scene);
		// Unity holds an async load at 0.9 progress while activation is disallowed, which is why
		// the check below waits for 0.9 and not 1.
		load.allowSceneActivation = false;
		var startTime = Time.time;
		// With a delay of 1, activation waits for both the load and one second after the call, so
		// the one-second fade to black finishes first; checked every 0.1 seconds.
		this.When(()=> load.progress >= 0.9f && Time.time > startTime + delay, () =>
		{
			load.allowSceneActivation = true;
			Managers.INPUT.activeLayers.Clear();
		}, 0.1f, 1000);
	}
}
