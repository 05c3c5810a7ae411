/*
 * Drives a pooled floating panel over an enemy unit or destructible object that shows its health
 * bar, turn delay, next action and status icons. Init binds the box to an entity, anchors it,
 * picks the cast sprite and subscribes to the entity's health events. Disable reverses that and
 * returns the box to Managers.UI.availableAIInfoBox. Setters change state and call SetForUpdate.
 * Update animates the health bar every frame, but it recomputes which elements and icons are
 * visible only when that dirty flag is set. The bar layers three images: the meter for current
 * health, a buffer that drains behind it after damage, and a blinker that previews health after a
 * pending hit.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using Renrovio.CoolerTween.Helper;
using static Renrovio.CoolUtils.TransformUtils;

public class AIInfoBox : AnchoredUI
{
    /// <summary>
    /// The entity this box currently describes; null while the box sits unused in the pool.
    /// </summary>
    [SerializeField, SerializeReference]
    public IDamageableEntity entity;
    [ReadOnly] public bool isHovered = false;
    [ReadOnly] public bool hasLostHp = false;
    [ReadOnly] public bool isBlinking = false;
    /// <summary>
    /// Dirty flag set by SetForUpdate and cleared at the end of Update after the visibility
    /// refresh, so several changes in one frame cost a single refresh.
    /// </summary>
    [ReadOnly] public bool needUpdate = false;
    /// <summary>
    /// Handle to the short meter flash started on damage, kept so that a new hit can cancel the
    /// previous flash before starting its own.
    /// </summary>
    [ReadOnly] public Delay hpBarBlinkDelay;

    public Sprite iconBones;
    public Sprite iconShieldCast;
    public Sprite iconFallingStones;
    public Sprite iconInvoke;
    /// <summary>
    /// The cast sprite the prefab starts with, captured on the first Init so a reused box can be
    /// reset to it before a new entity picks its own icon.
    /// </summary>
    private Sprite iconCast;

    private Image castImageCached;

    [Space, BoxGroup("UNIQUE_RESOURCES")]
    public RectTransform healthBar;
    [BoxGroup("UNIQUE_RESOURCES")]
    public Image healthBarMeter;
    [BoxGroup("UNIQUE_RESOURCES")]
    public Image healthBarBlinker;
    [BoxGroup("UNIQUE_RESOURCES")]
    public Image healthBarBuffer;
    [BoxGroup("UNIQUE_RESOURCES")]
    public TMP_Text healthBarText;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject skull;
    [BoxGroup("UNIQUE_RESOURCES")]
    public TMP_Text damagePreview;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject delay;
    [BoxGroup("UNIQUE_RESOURCES")]
    public TMP_Text delayText;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject idle;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject nextAction;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject moveAction;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject attackAction;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject castAction;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject sleepIcon;
    [BoxGroup("UNIQUE_RESOURCES")]
    public TMP_Text precisionText;
    [BoxGroup("UNIQUE_RESOURCES")]
    public Renrovio.CoolTween.Tween<Vector3> nextActionTween;

    [Space, BoxGroup("UNIQUE_RESOURCES")]
    public GameObject iconsHolder;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject crownIcon;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject blindIcon;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject wakeupIcon;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject armoredIcon;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject bleedIcon;
    [BoxGroup("UNIQUE_RESOURCES")]
    public TMP_Text bleedIconText;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject stunIcon;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject stunProtectionIcon;
    [BoxGroup("UNIQUE_RESOURCES")]
    public GameObject ignoreOnKillIcon;

    public void Init(IDamageableEntity e)
    {
        isHovered = false;
        hasLostHp = false;
        // This runs before isBlinking is cleared because StopBlinkingDamage returns early when the
        // flag is false, and a reused box could still be pulsing from its previous entity.
        StopBlinkingDamage();
        isBlinking = false;
        castImageCached ??= castAction.GetComponent<Image>();
        iconCast ??= castImageCached.sprite;
        entity = e;

        if (e is Unit unit)
        {
            AnchorToUnit(this, unit);
        }
        else if (e is DestructibleObject destructible)
        {
            AnchorToDestructible(this, destructible);
        }

        // The cast icon is reset to the default first, and each later match overwrites it, so the
        // last check that applies wins. For example, a unit with the Invoc cast type and a
        // hazard-spawning attack ends up with iconInvoke.
        castImageCached.sprite = iconCast;
        if (e is SkeletonBones) castImageCached.sprite = iconBones;

        if (e as DestructibleObject is { } d)
        {
            d.OnHealthChanged.AddListener(OnHealthChanged);
            d.OnHealthChangedInstant.AddListener(OnHealthChangedInstant);
        }

        if (e as Unit is { } u)
        {
            u.OnHealthChanged.AddListener(OnHealthChanged);
            u.OnHealthChangedInstant.AddListener(OnHealthChangedInstant);
            // A buff cast gets the shield icon only if one of its stat bonuses grants the
            // PROTECTED status.
            if (u.data.behavior.castType == AIBehavior.CastType.Buff && u.data.behavior.statBonusOnBuffingAction.Any(s => s.type == StatBonusData.StatType.STATUS && s.status == StatBonusData.StatusType.PROTECTED))
            {
                castImageCached.sprite = iconShieldCast;
            }

            if (u.data.behavior.attacks.Any(a => a.attackHasCastFeedback && a.spawnHazardOnProjectileImpact != null))
            {
                castImageCached.sprite = iconFallingStones;
            }

            if (u.data.behavior.castType == AIBehavior.CastType.Invoc)
            {
                castImageCached.sprite = iconInvoke;
            }
        }

        healthBarMeter.gameObject.SetActive(true);
        // The bar width comes from the entity, so entities with more health can have wider bars.
        healthBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, entity.GetHealthbarWidth());
        entity.SetHealth(entity.GetCurrentHealth(), true);
        SetDelay();
        SetNextAction();
        StopBlinkingDamage();
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns the box to the pool. It detaches from the entity's events and clears the entity's
    /// back-reference, so the old entity neither drives nor points to a box that may be
    /// re-initialised for another entity.
    /// </summary>
    public void Disable()
    {
        Managers.UI.availableAIInfoBox.Add(this);
        gameObject.SetActive(false);

        // Unit listeners are removed only when the unit has an ai, because the same block clears
        // ai.infoBox.
        if (entity as Unit is { } u && u.ai)
        {
            u.ai.infoBox = null;
            u.OnHealthChanged.RemoveListener(OnHealthChanged);
            u.OnHealthChangedInstant.RemoveListener(OnHealthChangedInstant);
        }

        if (entity as DestructibleObject is { } d)
        {
            d.infoBox = null;
            d.OnHealthChanged.RemoveListener(OnHealthChanged);
            d.OnHealthChangedInstant.RemoveListener(OnHealthChangedInstant);
        }
        
        entity = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Refreshes the hourglass text and the pulse of the next-action tween. When
    /// displayHourglassOnLastTurn is off, the count is shown one lower, clamped to at least 1. For
    /// example, delayLeft 3 shows "3" with the option on and "2" with it off, and delayLeft 1 shows
    /// "1" either way.
    /// </summary>
    public void SetDelay()
    {
        if (unit != null)
        {
            delayText.text = Managers.U.data.displayHourglassOnLastTurn ? unit.ai.delayLeft.AtLeast(1).ToString() : (unit.ai.delayLeft - 1).AtLeast(1).ToString();
            nextActionTween.enabled = unit.ai.playNextTurn || unit.ai.idle;
            // Idle units pulse on a slower, one-second cycle; units acting next turn pulse every
            // half second.
            nextActionTween.duration = unit.ai.idle ? 1 : 0.5f;
        }
        else if (entity is SkeletonBones bones)
        {
            delayText.text = bones.currentRespawnDelay.ToString();
            nextActionTween.enabled = bones.currentRespawnDelay == 1;
        }
        
        SetForUpdate();
    }

    /// <summary>
    /// Chooses which next-action icon to show. Non-units, idle units and patrolling units hide the
    /// move, attack and precision elements; a respawning bone pile shows only the cast icon, and
    /// only when it is visible and respawns next turn. For an invisible unit, or one not acting
    /// next turn, the method returns without touching the icons or setting the dirty flag, so
    /// whatever was shown before stays.
    /// </summary>
    public void SetNextAction()
    {
        if (unit == null)
        {
            if (entity is SkeletonBones bones)
            {
                moveAction.SetActive(false);
                attackAction.SetActive(false);
                castAction.SetActive(bones.isVisible && bones.currentRespawnDelay == 1);
                precisionText.gameObject.SetActive(false);
            }
            else if (entity is DestructibleObject destructible)
            {
                moveAction.SetActive(false);
                attackAction.SetActive(false);
                castAction.SetActive(false);
                precisionText.gameObject.SetActive(false);
            }
            SetForUpdate();
            return;
        }

        sleepIcon.SetActive(unit.ai.idle && !unit.isBossOrElite);

        if (unit.ai.idle)
        {
            moveAction.SetActive(false);
            attackAction.SetActive(false);
            castAction.SetActive(false);
            precisionText.gameObject.SetActive(false);
            SetForUpdate();
            return;
        }

        if (unit.data.behavior.pattern == AIPatternMaker.Pattern.Patrol)
        {
            moveAction.SetActive(false);
            attackAction.SetActive(false);
            castAction.SetActive(false);
            precisionText.gameObject.SetActive(false);
            SetForUpdate();
            return;
        }

        if (!unit.isVisible)
        {
            return;
        }

        if (!unit.ai.playNextTurn)
        {
            return;
        }

        UnitControllerAI.Action action = unit.ai.nextTurnAction;
        // An attack flagged with cast feedback is shown as a cast, not an attack, and its hit
        // chance is hidden. An attack without current attack data counts as a plain attack.
        bool      showAttack   = action == UnitControllerAI.Action.Attack && (unit.currentAttackData is null || !unit.currentAttackData.attackHasCastFeedback);
        bool      showCast     = action == UnitControllerAI.Action.Cast || (action == UnitControllerAI.Action.Attack && unit.currentAttackData is {attackHasCastFeedback: true});
        moveAction.SetActive(action == UnitControllerAI.Action.Move);
        attackAction.SetActive(showAttack);
        castAction.SetActive(showCast);
        precisionText.gameObject.SetActive(showAttack);
        if (showAttack)
        {
            // The hit chance is computed against the tile currently held in
            // Managers.CONTROLS.enemyTarget.
            SetCrosshairPercent(Managers.CONTROLS.enemyTarget);
        }

        SetForUpdate();
    }


    /// <summary>
    /// Writes the hit chance as a percentage and colours it from the enemyPrecisionColors table. A
    /// negative value from GetPrecision hides the text.
    /// </summary>
    public void SetCrosshairPercent(Tile targetTile)
    {
        int num = GetPrecision(targetTile);
        if (num < 0 || unit == null)
        {
            precisionText.gameObject.SetActive(false);
            return;
        }

        precisionText.text = $"{num}%";
        precisionText.color = Utils.GetColor(Managers.U.data.enemyPrecisionColors, num);
    }


    /// <summary>
    /// Returns -1 when no hit chance applies: no unit, no attack, or an attack mode other than
    /// Tile, AOE or DelayedAOE. Area modes return 0 for tiles outside the unit's attackZone, so the
    /// hit chance is computed only for tiles the area covers.
    /// </summary>
    public int GetPrecision(Tile targetTile)
    {
        if (unit == null || unit.attack == null)
        {
            return -1;
        }

        int result;
        switch (unit.currentAttackData?.attackMode)
        {
            case AIBehavior.AttackMode.Tile:
                result = AttackUtils.GetDisplayedPrecision(unit.attack, Managers.HERO, targetTile);
                break;
            case AIBehavior.AttackMode.AOE:
                result = unit.ai.attackZone.Contains(targetTile) ? AttackUtils.GetDisplayedPrecision(unit.attack, Managers.HERO, targetTile) : 0;
                break;
            case AIBehavior.AttackMode.DelayedAOE:
                result = unit.ai.attackZone.Contains(targetTile) ? AttackUtils.GetDisplayedPrecision(unit.attack, Managers.HERO, targetTile) : 0;
                break;
            default:
                result = -1;
                break;
        }

        return result;
    }


    public void SetIsHovered(bool active)
    {
        // Hover changes are ignored for untargetable bosses and elites, so their box keeps its
        // current hover state.
        if (unit && unit.isBossOrElite && unit.unTargetable)
        {
            return;
        }
        isHovered = active;
        SetForUpdate();
    }

    /// <summary>
    /// Previews a pending hit. The blinker shows the health left after the damage, for example 10
    /// of 20 health with 4 damage gives a fill of 0.3. The meter's alpha pulses and the buffer is
    /// hidden. The isBlinking guard stops repeated calls from stacking more alpha tweens.
    /// </summary>
    public void StartBlinkingDamage(int damage, string damagePreviewString)
    {
        if (isBlinking)
        {
            return;
        }

        isBlinking = true;
        healthBarBlinker.fillAmount = (float)(entity.GetCurrentHealth() - damage) / entity.GetMaxHealth();
        healthBarBlinker.gameObject.SetActive(true);
        healthBarMeter.TweenAlphaTo(0, 1, Style.OneBounce).ThenRestart(-1);
        healthBarBuffer.gameObject.SetActive(false);
        SetForUpdate();
    }

    public void StopBlinkingDamage()
    {
        if (!isBlinking)
        {
            return;
        }

        isBlinking = false;
        healthBarBlinker.gameObject.SetActive(false);
        // Killing the alpha tween leaves the meter at whatever alpha it had, so it is set back to
        // fully opaque.
        healthBarMeter.KillTweens(true);
        healthBarMeter.SetAlpha(1);
        healthBarBuffer.gameObject.SetActive(true);
        SetForUpdate();
    }

    public void SetHasLostHP(bool active)
    {
        hasLostHp = active;
        SetForUpdate();
    }

    public void SetForUpdate()
    {
        needUpdate = true;
    }

    /// <summary>
    /// Health bar animation runs every frame so fills keep moving; visibility of the panel parts
    /// and the icons is recomputed only when something has marked the box dirty.
    /// </summary>
    public override void Update()
    {
        base.Update();
        UpdateHealthBar();
        if (!needUpdate)
        {
            return;
        }

        UpdateHealthAndDelay();
        UpdateIcons();
        needUpdate = false;
    }

    /// <summary>
    /// Moves the bar toward the real health ratio. The meter rises toward it after healing, and the
    /// buffer drains toward it after damage, at 0.7 fill per second. From 1.0 to 0.5 takes about
    /// 0.7 seconds.
    /// </summary>
    public void UpdateHealthBar()
    {
        unit?.OnUpdateHealthBar.Invoke();
        destructible?.OnUpdateHealthBar();
        if (entity == null) return;
        float speed = 0.7f;
        float ratio = (float)entity.GetCurrentHealth() / entity.GetMaxHealth();
        // Small entities at half health or more, and shootable barrels, animate at 3 fill per
        // second instead.
        if (ratio >= 0.5f && entity.GetMaxHealth() < 10) speed = 3f;
        if (entity is ShootableBarrel) speed = 3f;

        if (healthBarMeter.fillAmount.IsClearlyLowerThan(ratio))
        {
            healthBarText.text =  $"{(healthBarMeter.fillAmount * entity.GetMaxHealth()).Round()}/{entity.GetMaxHealth()}";
            healthBarMeter.fillAmount = (healthBarMeter.fillAmount + Time.deltaTime * speed).AtMost(ratio);
        }

        // Whenever the buffer is not draining, the else branch writes the exact current health,
        // which replaces the text the rising-meter branch wrote above.
        if (healthBarBuffer.fillAmount.IsClearlyHigherThan(ratio))
        {
            healthBarText.text =  $"{(healthBarBuffer.fillAmount * entity.GetMaxHealth()).Round()}/{entity.GetMaxHealth()}";
            healthBarBuffer.fillAmount = (healthBarBuffer.fillAmount - Time.deltaTime * speed).AtLeast(ratio);
        }
        else
        {
            healthBarText.text =  $"{entity.GetCurrentHealth()}/{entity.GetMaxHealth()}";
        }
    }

    /// <summary>
    /// Visible entities animate health changes; hidden ones snap both images at once. On a gain,
    /// the buffer is set to current health plus the amount, and the meter then climbs to it in
    /// UpdateHealthBar. On a loss, the meter is set to current health plus the amount and briefly
    /// hidden for 0.05 s as a hit flash, and the buffer then drains down to it.
    /// </summary>
    private void OnHealthChanged(int amount)
    {
        if (entity as TileContent is {isVisible: true})
        {
            if (amount > 0)
            {
                SetHealthBarBuffer(entity.GetCurrentHealth() + amount);
            }

            if (amount < 0)
            {
                healthBarMeter?.gameObject.SetActive(false);
                // Cancelling the earlier flash lets rapid successive hits restart the 0.05 s timer
                // instead of overlapping callbacks.
                hpBarBlinkDelay.Cancel();
                hpBarBlinkDelay = DelayUtils.Wait(this, 0.05f, () =>
                {
                    healthBarMeter?.gameObject?.SetActive(true);
                });
                SetHealthBar(entity.GetCurrentHealth() + amount);
            }
        }
        else
        {
            OnHealthChangedInstant(amount);
        }
    }

    private void OnHealthChangedInstant(int amount)
    {
        SetHealthBar(entity.GetCurrentHealth() + amount);
        SetHealthBarBuffer(entity.GetCurrentHealth() + amount);
    }

    /// <summary>
    /// Takes a health value, not a ratio, and divides it by max health to get the fill. For
    /// example, 15 with a max of 20 gives 0.75.
    /// </summary>
    public void SetHealthBar(int amount)
    {
        if (healthBarMeter)
        {
            healthBarMeter.fillAmount = (float)amount / entity.GetMaxHealth();
        }
    }

    public void SetHealthBarBuffer(int amount)
    {
        if (healthBarBuffer)
        {
            healthBarBuffer.fillAmount = (float)amount / entity.GetMaxHealth();
        }
    }

    public void UpdateHealthAndDelay()
    {
        delay.SetActive(DisplayDelay());
        nextAction.SetActive(DisplayAction());
        healthBar.SetActive(DisplayHealthBar());
        skull.SetActive(DisplaySkull());
    }

    public bool DisplayDelay()
    {
        // Because && binds tighter than ||, this shows the hourglass when the box is hovered and
        // either a non-idle unit has a delay worth showing or a bone pile has more than one turn
        // before it respawns.
        return isHovered && (unit != null && !unit.ai.idle && (Managers.U.data.displayHourglassOnLastTurn || unit.ai.delayLeft > 1) || entity is SkeletonBones bones && bones.currentRespawnDelay > 1);
    }

    public bool DisplayIdle()
    {
        return unit != null && isHovered && unit.ai.idle;
    }

    public bool DisplayAction()
    {
        if (entity as SkeletonBones is { } bones)
        {
            return bones.currentRespawnDelay == 1;
        }
        else
        {
            return unit != null && (unit.ai.playNextTurn || unit.ai.idle);
        }
    }

    public bool DisplayHealthBar()
    {
        // The bar stays visible while hovered, after any HP loss, while a hit is being previewed,
        // or while the buffer and meter still differ during the drain or refill animation.
        if (isHovered) return true;
        if (hasLostHp) return true;
        if (isBlinking) return true;
        if (healthBarBuffer.fillAmount.IsClearlyNot(healthBarMeter.fillAmount)) return true;
        return false;
    }

    /// <summary>
    /// Shows the skull only while previewing a hit whose remaining health is not above zero. For
    /// example, 4 health with a 5-damage preview gives a blinker fill of -0.05, so the skull
    /// appears.
    /// </summary>
    public bool DisplaySkull()
    {
        if (!isBlinking) return false;
        if (healthBarBlinker.fillAmount.IsClearlyHigherThan(0)) return false;
        return true;
    }

    /// <summary>
    /// The holder is evaluated last because DisplayIconsHolder reads the active state of the icons
    /// set on the lines above.
    /// </summary>
    public void UpdateIcons()
    {
        crownIcon.SetActive(DisplayCrownIcon());
        blindIcon.SetActive(DisplayBlindIcon());
        wakeupIcon.SetActive(DisplayWakeupIcon());
        armoredIcon.SetActive(DisplayArmoredIcon());
        bleedIcon.SetActive(DisplayBleedIcon());
        stunIcon.SetActive(DisplayStunIcon());
        stunProtectionIcon.SetActive(DisplayStunProtectionIcon());
        ignoreOnKillIcon.SetActive(DisplayIgnoreOnKillIcon());
        iconsHolder.SetActive(DisplayIconsHolder());
    }

    public bool DisplayCrownIcon()
    {
        if (unit == null) return false;
        // The crown marks elites or bosses only when killing that type of unit is the main quest's
        // progress condition.
        if (unit.data.type == UnitData.Type.Elite && Managers.L.mainQuest.progressCondition == Quest.ProgressCondition.KillElites) return true;
        if (unit.data.type == UnitData.Type.Boss && Managers.L.mainQuest.progressCondition == Quest.ProgressCondition.KillBoss) return true;
        return false;
    }

    public bool DisplayBlindIcon()
    {
        Tile hoveredTile = Managers.CONTROLS.hoveredTileInRange;
        if (hoveredTile == null) return false;
        // The eye icon appears when the hovered in-range tile is beyond the line-of-sight distance
        // from the unit, with IsAboutOrLowerThan allowing a near-equal distance to still count as
        // within sight.
        if (unit?.tile == null || hoveredTile.DistanceTo(unit.tile).IsAboutOrLowerThan(Managers.B.data.lineOfSightDistance)) return false;
        return true;
    }

    public bool DisplayWakeupIcon()
    {
        if (unit == null) return false;
        if (unit.ai == null) return false;
        if (!unit.ai.idle) return false;
        // A sleeping unit shows the wake-up icon when the player hovers any unit of its squad, or
        // a tile whose trigger activates its squad.
        return HoverUnitInSameSquad() || HoverSquadActivationTrigger();
    }

    public bool HoverUnitInSameSquad()
    {
        if (Managers.CONTROLS.hoveredEntity == null) return false;
        Unit u = Managers.CONTROLS.hoveredEntity as Unit;
        if (u == null) return false;
        if (u == unit) return true;
        // The squads are compared by equality, so a hovered unit and this one with no squad (both
        // null) also count as the same squad.
        return u?.ai?.squad == unit?.ai?.squad;
    }

    public bool HoverSquadActivationTrigger()
    {
        Tile hoveredTile = Managers.CONTROLS.hoveredTileInRange;
        if (hoveredTile == null) return false;
        if (hoveredTile.triggers == null || hoveredTile.triggers.Count == 0) return false;
        // Each trigger's squad is found by taking the first persistent listener target of its
        // OnTrigger event and looking for a UnitSquad component on it. Triggers wired to anything
        // else yield null and are skipped by the null-tolerant check below.
        List<UnitSquad> squads = hoveredTile.triggers.NotNull().Select(t => (t.OnTrigger?.GetPersistentTarget(0) as Component)?.GetComponent<UnitSquad>()).ToList();
        if (squads.Count == 0) return false;
        return squads.Any(s => s?.squadMembers?.Contains(unit) == true);
    }

    public bool DisplayArmoredIcon()
    {
        if (unit == null) return false;
        return unit.stats.armor > 0;
    }

    public bool DisplayBleedIcon()
    {
        if (unit == null) return false;
        if (unit.ai.bleedDamage <= 0) return false;
        // This display check also writes the bleed amount into the icon's label.
        bleedIconText.text = unit.ai.bleedDamage.ToString();
        return true;
    }

    public bool DisplayStunIcon()
    {
        if (unit == null) return false;
        return unit.ai.stunFeedback != null;
    }

    public bool DisplayStunProtectionIcon()
    {
        if (unit == null) return false;
        if (unit?.ai == null) return false;
        return !unit.ai.currentlyStunned && unit.ai.stunProtection > 0;
    }

    public bool DisplayIgnoreOnKillIcon()
    {
        if (!isHovered) return false;
        if (entity as SkeletonBones is { } bones) return true;
        if (unit == null) return false;
        if (unit?.ai == null) return false;
        return unit.ignoreOnKill;
    }

    public bool DisplayIconsHolder()
    {
        // Only the first child's children are inspected, and activeSelf is used so an icon counts
        // even while the holder itself is hidden.
        if (iconsHolder.GetChild(0).Children().Any(c => c.gameObject.activeSelf)) return true;
        return false;
    }
}
