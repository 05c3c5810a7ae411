/*
 * Drives one HUD icon for a power or weapon. SetUp binds the power, shows its icon and a formatted
 * number, and subscribes the icon to preview and trigger events. A single preview flag is shared
 * by three handlers: BeginTriggerPreview highlights the icon with an outlined background and a
 * shake, BeginNotTriggerPreview dims it, and StopTriggerPreview restores the resting look. Each
 * handler checks the flag first, so repeated calls do nothing. PowerIsTriggered plays a scale pop,
 * and hovering opens the HUD info card and forces a highlight.
 */
using System;
using System.Linq;
using DG.Tweening;
using Renrovio.CoolUtils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PowerIcon : MonoBehaviour
{
    public Image image;
    public Image backgroundImage;
    public Image outline;
    public TMP_Text text;
    public Power power;
    public Sprite outlinedBackground;
    /// <summary>
    /// Captured in Start so that StopTriggerPreview can restore the resting background after the
    /// outlined one has been shown.
    /// </summary>
    Sprite baseBackground;
    public bool isWeapon;
    /// <summary>
    /// Set while either preview, the highlight or the dimmed look, is showing. Begin calls return
    /// early while it is set, and Stop only runs while it is set.
    /// </summary>
    bool previewedTrigger;
    public UnityEvent OnTrigger;
    public UnityEvent OnTriggerBeginPreview;
    public UnityEvent OnTriggerStopPreview;
    public Selectable selectable;

    public void Start()
    {
        baseBackground = backgroundImage.sprite;
        if (!isWeapon)
        {
            // Non-weapon icons start at half opacity, and a trigger preview raises them to full.
            image.SetAlpha(0.5f);
        }
    }

    Tweener tweener;

    public void SetUp(Power p)
    {
        power = p;
        // A weapon power shows the small icon of its current weapon prefab instead of the power's
        // own icon.
        image.sprite = power.type == Power.Type.Weapon ? power.GetCurrentWeaponPrefab().smallIcon : power.smallIcon;
        ReloadDisplayText();

        // Icons bound to a conditional effect follow that effect's own preview events (made here:
        // they are not serialized); the rest fall back to the HUD's generic attack preview.
        bool bound = false;
        power.effects.ForEach((effect) =>
        {
            if (effect is PowerEffectConditionalBonus bonus)
            {
                bound = true;
                (bonus.conditionalEffect.OnStartPreview ??= new()).AddListener(BeginTriggerPreview);
                (bonus.conditionalEffect.OnStopPreview ??= new()).AddListener(StopTriggerPreview);
                (bonus.conditionalEffect.OnTrigger ??= new()).AddListener(PowerIsTriggered);
                (bonus.conditionalEffect.OnStartPreviewNoTrigger ??= new()).AddListener(BeginNotTriggerPreview);
            }
            else if (effect is PowerEffectConditionalTrigger trigger)
            {
                bound = true;
                (trigger.conditionalTrigger.OnStartPreview ??= new()).AddListener(BeginTriggerPreview);
                (trigger.conditionalTrigger.OnStopPreview ??= new()).AddListener(StopTriggerPreview);
                (trigger.conditionalTrigger.OnTrigger ??= new()).AddListener(PowerIsTriggered);
                (trigger.conditionalTrigger.OnStartPreviewNoTrigger ??= new()).AddListener(BeginNotTriggerPreview);
            }
        });
        // Weapon icons get no fallback, so without a conditional effect they only react to hover.
        if (!bound && !isWeapon)
        {
            Managers.UI.hUD.OnPowerIconsStartAttackPreview.AddListener(BeginNotTriggerPreview);
            Managers.UI.hUD.OnPowerIconsStopPreview.AddListener(StopTriggerPreview);
        }
    }

    public void OnHoverEnter()
    {
        Managers.UI.hUD.powerIconInfoCard.gameObject.SetActive(true);
        Managers.UI.hUD.powerIconInfoCard.InitHudPreview(power);
        Managers.UI.hUD.powerIconInfoCard.gameObject.SetActive(true);
        if (isWeapon)
        {
            Managers.UI.hUD.SetStatIconsSelectable(true);
            // Weapon navigation is rebuilt as explicit. It keeps the automatic up, down and left
            // neighbours but sends right to the pause menu's first selected control.
            Navigation nav = selectable.navigation;
            nav.selectOnUp = selectable.FindSelectableOnUp();
            nav.selectOnDown = selectable.FindSelectableOnDown();
            nav.selectOnLeft = selectable.FindSelectableOnLeft();
            nav.selectOnRight = Managers.UI.pauseMenu.firstSelected.GetComponent<Selectable>();
            nav.mode = Navigation.Mode.Explicit;
            selectable.navigation = nav;
        }
        // Hover always shows the highlighted look, even for powers with no trigger condition, and
        // OnHoverExit clears it.
        BeginTriggerPreview();
    }

    public void OnHoverExit()
    {
        Managers.UI.hUD.powerIconInfoCard.gameObject.SetActive(false);
        StopTriggerPreview();
    }

    public void ReloadDisplayText()
    {
        text.SetText(GetDisplayText());
    }

    public string GetDisplayText()
    {
        // A turn counter is blanked at zero, after the main quest is complete, or when fighting is
        // disabled.
        if ((power.powerTextDisplay == Power.HUDPowerTextDisplay.RemainingTurns) && ((power.GetRemainingTurns() == 0) || Managers.L.mainQuest.completed || !Managers.B.enableFight))
        {
            return "";
        }

        // The prefix and suffix are drawn at 80% size around the number, and the joined string
        // then goes through Utils.Format.
        string prefix = power.HUDPrefix.SetSizePercent(80);
        string middle = GetBaseDisplayText();
        string suffix = power.HUDSuffix.SetSizePercent(80);
        return Utils.Format(prefix + middle + suffix);
    }

    string GetBaseDisplayText()
    {
        if (power.type == Power.Type.Weapon)
        {
            return "";
        }

        // XTimes multiplies x by GetMultiplier. With x of 2 and 350 coins under HundredCoins, the
        // text is 6, because coins / 100 is integer division and gives 3. XTimesMax80 caps the
        // same product at 80 and skips HUDMaxValue.
        return power.powerTextDisplay switch
        {
            Power.HUDPowerTextDisplay.None => "",
            Power.HUDPowerTextDisplay.X => $"{MaxValue(power.x)}",
            Power.HUDPowerTextDisplay.XTimes => $"{MaxValue(power.x * GetMultiplier())}",
            Power.HUDPowerTextDisplay.XTimesMax80 => $"{Mathf.Min(80, power.x * GetMultiplier())}",
            Power.HUDPowerTextDisplay.Y => $"{MaxValue(power.y)}",
            Power.HUDPowerTextDisplay.LightningBoltDamage => $"{Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LightningBoltDamage)}",
            Power.HUDPowerTextDisplay.ExplosionDamage => $"{Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.ExplosionDamage)}",
            Power.HUDPowerTextDisplay.RemainingTurns => $"{power.GetRemainingTurns()}",
            Power.HUDPowerTextDisplay.CollisionDamage => $"{Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.CollisionDamage)}",
            Power.HUDPowerTextDisplay.MissingHP => $"{((int)Managers.HERO.maxHealth - Managers.HERO.currentHealth)}",
            _ => ""
        };
    }

    /// <summary>
    /// A HUDMaxValue of zero or below means no cap. Otherwise the value is clamped, so an x of 12
    /// with a max of 10 shows 10.
    /// </summary>
    float MaxValue(float value)
    {
        if (power.HUDMaxValue <= 0)
        {
            return value;
        }
        return Mathf.Min(power.HUDMaxValue, value);
    }

    int GetMultiplier()
    {
        // ConsecutiveAttacks counts the attacks after the first, so a third consecutive attack
        // yields 2. Modes not listed fall back to 1.
        return power.hudMultiplier switch
        {
            Power.HUDMultiplier.HundredCoins => Managers.S.currentRun.coins / 100,
            Power.HUDMultiplier.SkippedBlessing => AchievementUtils.Get(Managers.S.currentRun.achievements, Achievements.Type.POWER_SKIPS),
            Power.HUDMultiplier.ConsecutiveAttacks => Managers.HERO.player.currentConsecutiveAttackCount - 1,
            _ => 1,
        };
    }

    public void BeginTriggerPreview()
    {
        if (previewedTrigger)
        {
            return;
        }
        previewedTrigger = true;
        backgroundImage.sprite = outlinedBackground;
        // A shake that is still running is killed and the rotation reset first, so overlapping
        // punches neither add up nor leave the background tilted.
        if ((tweener != null) && tweener.IsActive() && tweener.IsPlaying())
        {
            tweener.Kill();
        }
        backgroundImage.transform.rotation = Quaternion.identity;
        tweener = backgroundImage.transform.DOPunchRotation(Vector3.forward * 15, 0.1f, 20);
        outline.gameObject.SetActive(true);
        image.SetAlpha(1f);
        OnTriggerBeginPreview.Invoke();
    }

    public void StopTriggerPreview()
    {
        if (!previewedTrigger)
        {
            return;
        }
        previewedTrigger = false;
        backgroundImage.sprite = baseBackground;
        if ((tweener != null) && tweener.IsActive() && tweener.IsPlaying())
        {
            tweener.Kill();
        }
        backgroundImage.transform.rotation = Quaternion.identity;
        tweener = backgroundImage.transform.DOPunchRotation(Vector3.forward * 10, 0.1f, 10);
        outline.gameObject.SetActive(false);
        // The background alpha is reset here because BeginNotTriggerPreview lowers it to 0.3.
        backgroundImage.SetAlpha(1f);
        image.SetAlpha(0.5f);
        OnTriggerStopPreview.Invoke();
    }

    public void BeginNotTriggerPreview()
    {
        if (previewedTrigger)
        {
            return;
        }
        // The dimmed look sets the same flag as the highlight, so a highlight cannot follow it
        // until StopTriggerPreview has run.
        previewedTrigger = true;
        image.SetAlpha(0.1f);
        backgroundImage.SetAlpha(0.3f);
    }


    Tweener tweenerScale;

    public void PowerIsTriggered()
    {
        OnTrigger.Invoke();
        if ((tweenerScale != null) && tweenerScale.IsActive() && tweenerScale.IsPlaying())
        {
            tweenerScale.Kill();
        }
        // Scale resets to full before the punch so every trigger plays a visible pop even if one
        // was already running.
        backgroundImage.transform.localScale = Vector3.one;
        tweenerScale = backgroundImage.transform.DOPunchScale(Vector3.one * 0.4f, 0.2f, 10);
    }
}
