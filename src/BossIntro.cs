/*
 * Runs the boss intro. PlayIntro pauses play and swaps input to the dialogue layer. A frame later
 * it either backs out when no living boss remains, or fills the name, title and portraits from
 * Managers.B.bossData and starts the boss dialogue. When that dialogue ends, or at once if there
 * is none, OnDialogueEnd zooms the camera and starts animations and music. It then schedules
 * PlayTitleAndPortrait, whose last step undoes the pause and input change.
 */
using System.Linq;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Febucci.UI;
using TMPro;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.SceneManagement;

public class BossIntro : MonoBehaviour
{
    public UnityEvent OnIntroStart;
    public UnityEvent OnTitleEnters;
    public UnityEvent OnTitleExits;
    public UnityEvent OnIntroEnd;

    public Image bossPortrait;
    public Image bossPortrait2;
    public CanvasGroup title;
    public TMP_Text nameText;
    public TMP_Text titleText;
    public CanvasGroup holder;

    /// <summary>
    /// Resting positions captured in Start before the elements are pushed off screen; the second
    /// portrait also returns to the first portrait's Y.
    /// </summary>
    float portraitOriginalPositionY;
    float titleOriginalPositionX;

    public void Start()
    {
        portraitOriginalPositionY = bossPortrait.transform.localPosition.y;
        titleOriginalPositionX = title.transform.localPosition.x;
        // With a resting Y of 0 the portrait waits at -1100, the same spot the exit tween sends it
        // back to.
        bossPortrait.transform.localPosition += Vector3.down * 1100;
        bossPortrait2.transform.localPosition += Vector3.down * 1100;
        title.transform.localPosition += Vector3.left * 1100;
        holder.alpha = 0;
    }

    public void PlayIntro()
    {
        // This pause and input swap are undone either in the early exit below or in the last step
        // of PlayTitleAndPortrait.
        Managers.L.RequestPause();
        Managers.INPUT.SetLayerActive(InputManager.Layer.Combat, false);
        Managers.INPUT.SetLayerActive(InputManager.Layer.Dialogue, true);

        DelayUtils.WaitOneFrame(this, () =>
        {
            // Bosses are dead
            if (ListUtils.IsEmpty(Managers.U.bosses) || Managers.U.bosses.All(b => b.currentHealth <= 0 || b.isDead))
            {
                // No living boss to introduce, so the pause and input layers are restored here and
                // nothing else of the intro runs.
                Managers.L.RequestResume();
                Managers.INPUT.SetLayerActive(InputManager.Layer.Combat, true);
                Managers.INPUT.SetLayerActive(InputManager.Layer.Dialogue, false);
                return;
            }

            OnIntroStart.Invoke();
            Managers.UI.hUD.Hide();

            TextFeedback.NewTransient(0.75f).Init(Managers.HERO, "!", TextFeedback.Color.YELLOW).WithSize(50);
            bossPortrait.sprite = Managers.B.bossData.bossDisplayedPortrait;
            // With no second portrait its sprite is left as it was and it is never moved, so it
            // stays hidden below.
            if (Managers.B.bossData.bossDisplayedPortrait2 != null)
            {
                bossPortrait2.sprite = Managers.B.bossData.bossDisplayedPortrait2;
            }
            nameText.text = Managers.B.bossData.bossName.GetLocalizedString();
            titleText.text = Managers.B.bossData.bossTitle.GetLocalizedString();
            if (Managers.B.bossData.portraitIsBlackDuringDialogue)
            {
                Managers.UI.dialogueHolder.portrait.color = Color.clear;
            }

            DialogueData dialogueToPlay = Managers.B.bossData.bossDialogue.ComputeDialogueToPlay();
            if (dialogueToPlay != null)
            {
                Managers.UI.dialogueHolder.StartDialogue(dialogueToPlay, true);
            }
            else
            {
                // With no dialogue the zoom starts at once, and no listener is added for a later
                // dialogue to replay the intro.
                OnDialogueEnd();
                return;
            }

            // One-time listener, so the intro continues only on the first dialogue end after this
            // call.
            MiscUtils.AddOneTimeListener(Managers.UI.dialogueHolder.OnDialogueEnd, OnDialogueEnd);
        });
    }

    void OnDialogueEnd()
    {
        Managers.CAM.SetCinematicPostProcessWeightTo(1, 0.2f);
        Managers.CAM.InstanceShakeSmall();

        // Delays here start from the dialogue end: camera and animations at 0.3 s, then the title
        // card 2.8 s later, 3.1 s in all.
        DelayUtils.Wait(this, 0.3f, () =>
        {
            // Camera follows the first boss whose data has an intro animation; StopFollowTarget at
            // the end of the intro releases it.
            Managers.CAM.SetFollowTarget(Managers.U.bosses.FirstOrDefault(b => b.data.hasIntroAnim));
            Managers.CAM.BossZoom();
            Managers.U.startedBossIntro = true;
            // In WORLD3 only bosses with an intro animation are started, through
            // DelayUtils.ForEach; elsewhere every boss starts its animation.
            if (Managers.L.GetBiome() == LevelManager.Biome.WORLD3)
            {
                DelayUtils.ForEach(Managers.U.bosses.Where(u => u.data.hasIntroAnim), u =>
                {
                    u.StartBossAnim();
                });
            }
            else
            {
                Managers.U.bosses.ForEach(u =>
                {
                    u.StartBossAnim();
                });
            }
            Managers.MUSIC.PlayBossMusic();
            DelayUtils.Wait(this, 2.8f, PlayTitleAndPortrait);
        });

        // Meeting bosses acheivements
        if (Managers.L.GetCurrentRoomType() == ProcDifRoom.Type.Boss)
        {
            // Counted as soon as the dialogue ends, only in Boss rooms; biomes other than the
            // three listed add nothing.
            switch (Managers.L.GetBiome())
            {
                case LevelManager.Biome.WORLD1:
                    {
                        AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.BOSS_W1_MET);
                        break;
                    }
                case LevelManager.Biome.WORLD2:
                    {
                        AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.BOSS_W2_MET);
                        break;
                    }
                case LevelManager.Biome.WORLD3:
                    {
                        AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.BOSS_W3_MET);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Each Wait is timed from this call, not from the previous step: title in at 0.4 s, sounds and
    /// shake at 0.6 s, second portrait at 1 s, out at 3.6 s, control back at 3.7 s.
    /// </summary>
    void PlayTitleAndPortrait()
    {
        DelayUtils.Wait(this, 0.3f, () => holder.TweenAlphaTo(1, 0.2f));
        bossPortrait.MoveLocalYTo(portraitOriginalPositionY, 0.5f, Style.EaseOut);
        if (Managers.B.bossData.bossDisplayedPortrait2 != null)
        {
            DelayUtils.Wait(this, 1f, () =>
            {
                bossPortrait2.MoveLocalYTo(portraitOriginalPositionY, 0.5f, Style.EaseOut);
            });
        }
        SoundUtils.OneShot(Managers.B.bossData.bossPopUpSound);
        DelayUtils.Wait(this, 0.6f, () => SoundUtils.OneShot(Managers.B.bossData.bossGruntSound));
        bossPortrait.MoveLocalXBy(-50, 3, Style.Linear);
        if (Managers.B.bossData.bossDisplayedPortrait2 != null)
        {
            DelayUtils.Wait(this, 1f, () =>
            {
                bossPortrait2.MoveLocalXBy(-90, 3, Style.Linear);
            });
        }
        DelayUtils.Wait(this, 0.4f, () => title.MoveLocalXTo(titleOriginalPositionX, 0.4f, Style.EaseOut));
        DelayUtils.Wait(this, 0.7f, () => title.MoveLocalXBy(100, 3, Style.Linear));
        DelayUtils.Wait(this, 0.6f, () =>
        {
            SoundUtils.OneShot(Managers.B.bossData.bossNameSlideInSound);
            OnTitleEnters.Invoke();
            Managers.CAM.InstanceShakeMedium();
        });

        DelayUtils.Wait(this, 3.6f, () => // Out
        {
            // Exits 2200 units right of rest, the opposite side from the 1100-unit left offset it
            // entered from.
            title.MoveLocalXTo(titleOriginalPositionX + 2200f, 0.3f, Style.EaseIn);
            SoundUtils.OneShot(Managers.B.bossData.bossNameSlideOutSound);
            OnTitleExits.Invoke();
            Managers.CAM.SetCinematicPostProcessWeightTo(0, 0.5f);
        });

        DelayUtils.Wait(this, 3.6f, () =>
        {
            bossPortrait.MoveLocalYTo(portraitOriginalPositionY - 1100f, 0.2f, Style.EaseIn);
            if (Managers.B.bossData.bossDisplayedPortrait2 != null)
            {
                bossPortrait2.MoveLocalYTo(portraitOriginalPositionY - 1100f, 0.2f, Style.EaseIn);
            }
        });
        DelayUtils.Wait(this, 3.7f, () =>
        {
            // Inner wait puts the fade-out at 4.0 s, after control has already returned at 3.7 s.
            DelayUtils.Wait(this, 0.3f, () => holder.TweenAlphaTo(0, 0.2f));
            Managers.UI.hUD.Show();

            OnIntroEnd.Invoke();
            Managers.L.RequestResume();
            // Cleared only on the full path; the early exit in PlayIntro leaves this flag as it
            // was.
            Managers.U.waitingForBossIntro = false;
            Managers.INPUT.SetLayerActive(InputManager.Layer.Combat, true);
            Managers.INPUT.SetLayerActive(InputManager.Layer.Dialogue, false);

            Managers.CAM.StopFollowTarget();
        });
    }
}
