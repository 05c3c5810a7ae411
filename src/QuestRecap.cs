/*
 * Fills a quest progress bar, moving from the progress before the current run to the current
 * total. With currentProgress 30, runProgress 10 and target 50, the bar starts at 0.4 and, after
 * delay, tweens over duration to 0.6. Each step rewrites both the fill and the rounded "value /
 * target" text.
 */
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestRecap : MonoBehaviour
{
	public Image loadingBarFill;
	public TMP_Text loadingBarText;
	public TMP_Text questLabel;

	public void SetQuest(LifetimeQuest quest, float delay, float duration)
	{
		questLabel.text = quest.GetDescription();
		SetValue(quest.currentProgress-quest.runProgress, quest.GetTargetProgress(), quest.progressCondition);
		var progress = (float)quest.currentProgress-quest.runProgress;
		this.Wait(delay, () => this.TweenFloatTo(() => progress, f => {progress = f; SetValue(progress, quest.GetTargetProgress(), quest.progressCondition);}, quest.currentProgress, duration, Style.EaseOut));
	}

	public void SetValue(float current, int target, Achievements.Type type)
	{
		loadingBarFill.fillAmount = current/target;
		loadingBarText.text = AchievementUtils.AsString(current.Round(), type)+" / "+AchievementUtils.AsString(target, type);
	}
}
