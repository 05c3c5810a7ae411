/*
 * Shows the end-of-run screen. Init sets the outcome text, fades the group in over 1 s, starts
 * blocking raycasts and fills three panels. The left panel counts run stats up from zero, and the
 * middle panel shows the hero's stats and owned major powers. The right panel shows weapon unlock
 * progress, and ClickButton returns to the hub.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using TMPro;
using UnityEngine.SceneManagement;

public class PostRunRecap : MonoBehaviour
{
    public List<Achievements.Type> runRecapStats;
    public CanvasGroup canvasGroup;
    public TMP_Text outcomeText;
    public TMP_Text runRecap;
    public TMP_Text statDamage;
    public TMP_Text statPrecision;
    public TMP_Text statMaxHealth;
    public TMP_Text statEvasion;
    public Transform arcanaHolder;
    public List<QuestRecap> questRecaps;

    public void Init(bool victory)
    {
        outcomeText.text = victory ? "Victory!" : "Defeat";
        canvasGroup.TweenAlphaTo(1f, 1f);
        canvasGroup.blocksRaycasts = true;
        InitLeftPanel();
        InitMiddlePanel();
        InitRightPanel();
    }

    public void InitLeftPanel()
    {
        // Writes one "0" line per stat, so the lines exist before counting starts.
        runRecap.text = this.Numbers(runRecapStats.Count).Select(_ => 0).Join("\n");
        List<int> targetStats = runRecapStats.Select(stat => AchievementUtils.Get(Managers.S.currentRun.achievements, stat)).ToList();
        float progress = 0f;
        this.Wait(1, () =>
        {
            // After a 1 s wait, a value tweens from 0 to 1 over 3 s, and each step writes every
            // stat as its target times that value, rounded. For example, a target of 40 at 0.25
            // shows 10.
            this.TweenFloatTo(() => progress, f =>
            {
                progress = f;
                runRecap.text = this.Numbers(runRecapStats.Count).Select(i => AchievementUtils.AsString((targetStats[i] * f).Round(), runRecapStats[i])).Join("\n");
            }, 1f, 3);
        });
    }

    public void InitMiddlePanel()
    {
        statDamage.text = Managers.HERO.damage.value.ToString();
        statPrecision.text = Managers.HERO.precision.value.ToString();
        statMaxHealth.text = Managers.HERO.maxHealth.value.ToString();
        statEvasion.text = Managers.HERO.evasion.value.ToString();
        // Old icons are removed first, so calling Init again does not duplicate them.
        arcanaHolder.Children().Destroy();
        // Keeps powers with a level above 0 in the current run, converts them and keeps only major
        // powers. The icons are added through the list helper with a 0.5 s step.
        Utils.ToPower(Managers.S.currentRun.powers.Where(p => p.Value.level > 0).Select(p => p.Key).ToList()).Where(p => p.type == Power.Type.MajorPower).ToList().ForEach(p =>
        {
            Managers.UI.hUD.powerIconPrefab.Instantiate(arcanaHolder).SetUp(p);
        }, this, 0.5f);
    }

    public void InitRightPanel()
    {
        // Shows the weapons' unlock conditions that this run moved and that it met or that are
        // still to meet, one per slot in data order, each bar filling 0.5s after the one above.
        // Slots left over are hidden.
        List<LifetimeQuest> quests = Managers.L.data.allWeapons.Select(w => w.unlockCondition)
            .Where(q => q.runProgress > 0 && (q.WasFulfilledThisRun() || !q.IsFulfilled())).ToList();
        // The loop runs over the slots, so any quests beyond the number of slots are not shown.
        for (int i = 0; i < questRecaps.Count; i++)
        {
            questRecaps[i].gameObject.SetActive(i < quests.Count);
            if (i < quests.Count)
            {
                questRecaps[i].SetQuest(quests[i], 1 + 0.5f * i, 2);
            }
        }
    }

    public void ClickButton()
    {
        Managers.L.TransitionToHub();
    }
}
