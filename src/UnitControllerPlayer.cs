/*
 * Drives the player's unit through combat turns. It resets counters and previews at turn start,
 * builds an attack on a hovered target, and previews the damage: direct, from triggered powers,
 * link-mark propagation, queued enemy attacks on other enemies, and chained death explosions. It
 * then starts attacks or moves on request. Per-turn state lives in public fields that OnTurnStart,
 * OnActionStart and OnTurnEnd reset or roll from this-turn into last-turn, so they expect that
 * order. Hover calls StartAimFeedbacks and StopAimFeedbacks, which create and clear unit.attack,
 * and StartAttackOnUnit needs that attack to exist.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;

public class UnitControllerPlayer : UnitController
{
    public bool editState = false;
    /// <summary>
    /// Cleared in place in OnTurnEnd. GetNewPathTo returns this list, a prefix of it, or another
    /// path, and its last tile is the destination used for the movement-trigger preview.
    /// </summary>
    public List<Tile> currentPath;        // the path to use when we press the move button

    /// <summary>
    /// Incremented on each miss and reset to 0 on any impact. OnTurnEnd combines it with lastAction
    /// to set unit.missedLastTurn.
    /// </summary>
    public int consecutiveMisses = 0;

    public Unit markedUnit = null;
    public bool lowHealthDamageEnabled = false;

    /// <summary>
    /// Both counters go to achievements and are zeroed in the deferred part of OnTurnEnd.
    /// enemyKilledThisTurn is also zeroed at turn start.
    /// </summary>
    public int damageDealtThisTurn = 0;
    public int enemyKilledThisTurn = 0;

    /// <summary>
    /// Speed from the previous OnSetRunSpeed call, compared with the new speed to detect a
    /// slowdown.
    /// </summary>
    public float visualsSpeedLastFrame;

    public bool enemyMissedLastTurn = false;

    public WeaponVisuals weaponVisuals;

    /// <summary>
    /// Cover tile found between the hovered target and the hero while aiming. Its hover visuals are
    /// switched off and the field is nulled when aiming stops or the turn ends.
    /// </summary>
    public Tile currentCoverBlockingAttack;

    public int currentChain = 0;

    public Orb orb = null;
    public bool hasInterruptedThisTurn = false;
    public int currentInterruptChain = 0;

    public int currentFrozenEnemyCount = 0;

    public int currentConsecutiveAttackCount = 0;
    public int currentOwlCount = 0;

    /// <summary>
    /// Created in Start and cleared at every turn start, so OnTurnStart must not run before Start.
    /// </summary>
    public List<IDamageableEntity> hitEntitiesThisTurn;
    public float lastTurnMovement = 0;
    public bool lastTurnUsedAllMovement = false;
    public bool lastMovementAdjacentToEnemy = false;
    public bool lastMovementWasCover = false;
    public List<TurretOwl> spawnedOwls;

    /// <summary>
    /// Recorded by OnActionStart and read in OnTurnEnd for reloading and the missed-last-turn flag.
    /// It is Skip before any action has started.
    /// </summary>
    public PlayerAction lastAction = PlayerAction.Skip;

    public List<Unit> linkMarkedEnemies;

    /// <summary>
    /// The this-turn flag is copied into the last-turn flag and then cleared, inside the deferred
    /// block of OnTurnEnd.
    /// </summary>
    public bool hasLinkMarkedLastTurn = false;
    public bool hasLinkMarkedThisTurn = false;

    public bool coverWasDestroyedLastTurn;

    public List<GameObject> linkMarkLine;
    public TextFeedback movementBuffPreviewText;
    /// <summary>
    /// These are rolled into the matching last-turn flags and cleared at once in OnTurnEnd, not in
    /// its deferred block.
    /// </summary>
    public bool killedACoverThisTurn = false;
    public bool killedACoverLastTurn = false;
    public bool brokeACoverThisTurn = false;
    public bool brokeACoverLastTurn = false;

    /// <summary>
    /// Both lists are replaced with new empty lists at each turn start.
    /// </summary>
    public List<ConditionalTriggerPower> cachedAfterAttackTryTriggers;
    public List<ConditionalTriggerPower> cachedAfterAttackSuccessTriggers;
    public Dictionary<ConditionalEffectPower.EffectCondition, int> cachedAttackConditions;

    public GameObject bullseyeFX;

    public PlayerInfoBox infoBox;

    /// <summary>
    /// Sum of damage amounts received through OnTakeDamageImpact.
    /// </summary>
    public int takenDamagesThisLevel;

    /// <summary>
    /// Raised once per started attack, on units and destructible objects alike.
    /// </summary>
    public int attacksThisLevel;

    /// <summary>
    /// Counts enemy misses taken while at exactly 1 health.
    /// </summary>
    public int dodgesWithOneHPRemaining;

    /// <summary>
    /// Value returned by the conditional crit-chance buff at turn start.
    /// </summary>
    public int cachedCritBuffNextAttack;

    /// <summary>
    /// Filled to the run's maximum in Start and Reload, and lowered by one per attack in
    /// ConsumeAmmo. Both changes are skipped when the current weapon uses no ammo.
    /// </summary>
    public int currentAmmo;

    /// <summary>
    /// Read fresh from the run on every access, so a weapon change alters the ammo rules with no
    /// reset here.
    /// </summary>
    public bool needAmmoToShoot { get => Managers.S.currentRun.currWeaponUsesAmmo; }

    /// <summary>
    /// needUpdateSeeBehind gates CheckUpdateSeebehind, which also waits seeBehindDelay seconds past
    /// lastSeeBehindUpdate.
    /// </summary>
    public bool needUpdateSeeBehind;
    public float lastSeeBehindUpdate;


    [Header("VISUALS REFS")]
    public Transform spearPosition;
    public Transform spearShootingLine;

    public GameObject spearInHand;
    public MeshRenderer cineticMesh;

    public HeroSounds heroSounds;
    public Transform weaponHolder;
    public SkinnedMeshRenderer skinHolder;

    public Vector3 spearPos { get => spearPosition.position; }
    public Vector3 spearShootLinePos { get => spearShootingLine.position; }


    /// <summary>
    /// Takes every power the run holds above level 0, converts them to Power objects, drops nulls,
    /// and keeps weapons. The last weapon in that order wins, and the result is null when there is
    /// none.
    /// </summary>
    public Power currentWeapon
    {
        get => Utils.ToPower(Managers.S.currentRun.powers.Where((p) => p.Value.level > 0).Select((p) => p.Key).ToList()).NotNull().Where((p) => p.type == Power.Type.Weapon).LastOrDefault();
    }

    public Power currentSkin
    {
        // Uses the saved skin when set. It falls back to defaultSkin when the save has none or the
        // conversion yields null.
        get => (Managers.S.save.currentSkin != null ? Utils.ToPower(Managers.S.save.currentSkin) : null) ?? Managers.L.data.defaultSkin;
    }

    public override void Start()
    {
        base.Start();
        hitEntitiesThisTurn = new List<IDamageableEntity>();
        unit.OnFootstep.AddListener(OnFootstep);
        // Weapon visuals are built only when fighting is enabled. InitWeapon repeats this check.
        if(Managers.B.enableFight)
            InitWeapon();
        InitSkin();

        currentConsecutiveAttackCount = 1;

        Managers.CONTROLS.ResetHoveredPos();

        // Ammo starts full for the run's current maximum.
        currentAmmo = Managers.S.currentRun.currAmmoMax;
    }

    public void Update()
    {
        // Goes through the hero's player controller rather than this instance. The refresh itself
        // is throttled inside CheckUpdateSeebehind.
        Managers.HERO.player.CheckUpdateSeebehind();
    }

    public void InitWeapon()
    {
        // Old visuals are destroyed before the fight check, so a call with fighting disabled still
        // removes the previous weapon and leaves none.
        if(weaponVisuals?.gameObject != null)
            Destroy(weaponVisuals.gameObject);

        if (!Managers.B.enableFight) return;

        // Instantiated under weaponHolder. If no prefab is found, the null-conditionals leave
        // weaponVisuals null and skip Init.
        weaponVisuals = GetWeaponsVisuals()?.Instantiate(weaponHolder);
        
        weaponVisuals?.Init();
    }

    public WeaponVisuals GetWeaponsVisuals()
    {
        // The default gun is used when weapons are disabled, when there is no current weapon, or
        // when the weapon returns no prefab.
        if (!Managers.L.data.enableWeapons) return Managers.B.defaultGunPrefab;
        return currentWeapon?.GetCurrentWeaponPrefab() ?? Managers.B.defaultGunPrefab;
    }

    public void InitSkin()
    {
        skinHolder.material = currentSkin.skinMaterial;
    }

    public override void OnTurnStart()
    {
        unit.turnsPlayed++;

        PowerUtilsPlayer.ApplyConditionalMovementBuff();

        hitEntitiesThisTurn.Clear();

        Managers.U.ReloadAttackZones();

        // Snapshot taken before the player acts, so later checks can tell whether an enemy was at
        // full health when this turn began.
        Managers.U.enemiesActive.ForEach((e) => e.wasFullLifeAtPlayerTurnStart = e.currentHealth == e.maxHealth);

        cachedCritBuffNextAttack = PowerUtilsPlayer.ApplyConditionalCriticsChanceBuff();

        Managers.UI?.hUD?.ReloadPowerIcons();
        Managers.UI?.hUD?.UpdateStats();
        PowerUtilsPlayer.OnTurnStart();
    
        unit.UpdatePossiblePaths();
        // Run with no player damage, so the HUD shows only damage expected from queued enemy
        // attacks on other units and the explosion chains they cause.
        AttackUtilsPlayer.PreviewDamageHUD(PreviewEnemyDamageAndDeathTriggers(new Dictionary<IDamageableEntity, int>()), new Dictionary<IDamageableEntity, int>(), new List<Attack.EntityHit>());

        // WAIT A FRAME
        DelayUtils.WaitOneFrame(this, () => {
            SetMoveZone(true);
        });

        // Re-hovers the unit remembered at the last turn end at its current tile, so the hover
        // follows a unit that moved since then.
        if (Managers.CONTROLS.hoveredUnitLastTurn != null)
        {
            Managers.CONTROLS.HoverPos(Managers.CONTROLS.hoveredUnitLastTurn.GetTile().pos);
        }

        Managers.CONTROLS.HoverTile(Managers.CONTROLS.hoveredPos);
        Managers.B.tileCursor.Children()[0].SetActive(true);

        // The wait button comes back only after 0.3 seconds, and only if input is still awaited.
        // An action started in that window keeps it disabled.
        DelayUtils.Wait(this, 0.3f, () => {
            if (unit.turnState == Unit.TurnState.AWAITING_INPUTS)
            {
                Managers.UI.hUD.waitButton.interactable = true;
            }
        });
    
        PowerUtilsPlayer.StopIconPreview();

        hasInterruptedThisTurn = false;
        enemyKilledThisTurn = 0;

        cachedAfterAttackSuccessTriggers = new List<ConditionalTriggerPower>();
        cachedAfterAttackTryTriggers = new List<ConditionalTriggerPower>();

        // Re-enables the combat input layer that OnActionStart may have switched off.
        Managers.INPUT.SetLayerActive(InputManager.Layer.Combat, true);
        Managers.CONTROLS.hoveredEntity?.HoverEnterTarget();
    }

    /// <summary>
    /// Shared teardown for any action the player commits to. It hides the move zone, wait button,
    /// aim feedback, damage preview and tile selector, then records the action for OnTurnEnd.
    /// </summary>
    public void OnActionStart(PlayerAction action)
    {
        PowerUtilsPlayer.StopIconPreview();

        Managers.UI.precisionCursor.SetActive(false);


        SetMoveZone(false);
        Managers.UI.hUD.waitButton.interactable = false;

        AttackUtilsPlayer.SetCurrentAimFeedbacks(false);
        AttackUtilsPlayer.HideDamagePreview();

        Managers.B.HideTileSelector();

        lastAction = action;

        // Combat input is switched off only outside free-move mode. OnMovementRequested handles a
        // request that arrives while a cached path is still being walked in free-move mode.
        if (!Managers.B.freeMove)
            Managers.INPUT.SetLayerActive(InputManager.Layer.Combat, false);
    }

    public override void OnTurnEnd()
    {
        PowerUtilsPlayer.OnTurnEnd();
    
        AttackUtilsPlayer.HideDamagePreview();
        PowerUtilsPlayer.StopIconPreview();

        SetMoveZone(false);

        // Each last-turn flag is copied before its this-turn flag is cleared, so these four
        // assignments must keep this order.
        brokeACoverLastTurn = brokeACoverThisTurn;
        killedACoverLastTurn = killedACoverThisTurn;

        brokeACoverThisTurn = false;
        killedACoverThisTurn = false;

        // A turn that did not end on an attack refills ammo. For example, with 3 of 4 rounds left,
        // a move turn restores 4.
        if (lastAction != PlayerAction.Attack && needAmmoToShoot)
        {
            Reload();
        }

        currentCoverBlockingAttack?.cover?.SetHoverVisuals(false);
        currentCoverBlockingAttack = null;

        // Cleared in place, so every holder of this list reference sees it empty.
        currentPath.Clear();

        unit.DecrementTemporaryStats();

        Managers.UI.hUD?.UpdateStats();

        Managers.UI.precisionCursor?.SetActive(false);

        if (Managers.CONTROLS != null)
        {
            // Remembered so OnTurnStart can re-hover this entity at whatever tile it is on then.
            Managers.CONTROLS.hoveredUnitLastTurn = Managers.CONTROLS.hoveredEntity;
        }

        Managers.CONTROLS?.HoverTile(null, true);

        var tileSelector = Managers.B.tileCursor?.Children()?.FirstOrDefault();
        if (tileSelector != null) tileSelector.SetActive(false);


        AttackUtilsPlayer.SetCurrentAimFeedbacks(false);

        Managers.U.UpdateInvisibleActiveEnemies();

        // Resets and roll-overs wait until no triggers are queued and the turn sequence standby is
        // empty. Damage and kills added while those resolve are therefore still in the achievement
        // totals.
        DelayUtils.When(this, () => Managers.U.queuedTriggers.IsEmpty() && Managers.U.turnSequenceStandby.IsEmpty(), () => {
            AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.DEAL_DAMAGE_AT_ONCE, damageDealtThisTurn);
            AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.KILLED_ENEMIES_AT_ONCE, Managers.HERO.player.enemyKilledThisTurn);

            damageDealtThisTurn = 0;
            enemyKilledThisTurn = 0;

            coverWasDestroyedLastTurn = false;

            enemyMissedLastTurn = false;
            
            hasLinkMarkedLastTurn = hasLinkMarkedThisTurn;

            hasLinkMarkedThisTurn = false;

            foreach (Unit u in Managers.U.visibleEnemies)
            {
                AIInfoBox info = u.ai?.infoBox;
                if (info != null) info.SetForUpdate();
            }

            // True only when the last action was an attack and the streak is above zero. Since any
            // impact zeroes the streak, the final attack resolution was a miss.
            unit.missedLastTurn = lastAction == PlayerAction.Attack && consecutiveMisses > 0;

            // Orientation resets only when the gameplay setting equals 1. A missing setting save
            // leaves it alone.
            if (Managers.S.settingSave?.gameplay?.camOrientReset == 1) Managers.CAM.ResetOrientation();
        });

    }

    /// <summary>
    /// Throttled. For example, with seeBehindDelay 0.5 and the last update at 10.0, nothing happens
    /// before 10.5.
    /// </summary>
    public void CheckUpdateSeebehind()
    {
        if (!needUpdateSeeBehind) return;

        if (Time.time < lastSeeBehindUpdate + Managers.B.data.seeBehindDelay) return;

        TileUtils.UpdateSeebehind();
    }

    public void StartAimFeedbacks(ITargetableEntity target)
    {
        // If the target is out of range or the hero is out of ammo, the hero only turns toward it,
        // shows its tooltip and fires its hover event. No attack is built.
        if (!CanShoot(target))
        {
            unit.LookTowards(target.GetTile());

            if(!Managers.L.paused && target is Unit)
                Managers.UI.SetCurrentToolTipTrigger(((Unit)target).tooltipTrigger);

            (target as Unit)?.OnHoverEnter.Invoke();
            PowerUtilsPlayer.StopIconPreview();

            return;
        }

        // Builds unit.attack, which StartAttackOnUnit and StartAttackOnDestructibleObject require.
        InitializeAttack(target);

        PowerUtilsPlayer.OnHoverEnterEntity(target);

        if (unit.animState == Unit.AnimState.IDLE)
            unit.SetAnimState(Unit.AnimState.AIM);

        unit.LookTowards(target.GetTile());

        if (!Managers.L.paused && target is Unit)
            Managers.UI.SetCurrentToolTipTrigger(((Unit)target).tooltipTrigger);

        AttackUtilsPlayer.SetCurrentAimFeedbacks(true, target);

        (target as Unit)?.OnHoverEnter.Invoke();

        // Finds cover between the target's tile and the hero and highlights it until aiming stops.
        currentCoverBlockingAttack = LOSUtils.ComputeCoverFrom(target.GetTile(), Managers.HERO);
        currentCoverBlockingAttack?.cover?.SetHoverVisuals(true);

        PowerUtilsPlayer.StopIconPreview();
        PowerUtilsPlayer.StartIconPreviewAttack(target);

        Managers.UI.hUD.UpdateStats();

        // Move-zone tiles are refreshed when the target explodes on death. StopAimFeedbacks
        // repeats this when such a target is unhovered during input.
        if(target is Unit u && u.data.onDeathExplodes)
            UpdateMoveZone();
        
    }

    /// <summary>
    /// Builds the player attack toward the target's tile and applies conditional and multi-hit
    /// buffs. It then sums the previewed damage for each visible entity that has an info box, and
    /// hands the sums, the hits and the enemy-side preview to the HUD.
    /// </summary>
    private void InitializeAttack(ITargetableEntity target)
    {
        if (target == null) return;
        
        AttackUtilsPlayer.HideDamagePreview();

        unit.attack = AttackUtilsPlayer.GetPlayerAttack(target.GetTile());
        
        unit.attack.UpdateHits();

        AttackUtils.UpdateConditionalBuffs(unit.attack);
        multipleAttackHitCount = PowerUtilsPlayer.ApplyMultipleAttackBuff();

        // Bullseye feedback starts only when the attack has a precision bonus and the unit is not
        // already in bullseye.
        if (unit.attack.bullsEyePrecisionBonus > 0 && !unit.bullsEye)
        {
            unit.StartBullsEyeFeedbacks();
        }

        PowerUtilsPlayer.CacheConditions();

        // The precision cursor appears only when the hovered target is itself among the attack's
        // direct hits.
        if (unit.attack.entityHits.Any((hit) => hit.target == target))
        {
            Managers.UI.EnablePrecisionCursor(target);
        }

        Dictionary<IDamageableEntity, int> totalPreviewedDamage = new Dictionary<IDamageableEntity, int>();

        // Hits on targets that are invisible or are not ITargetableEntity are dropped before
        // summing.
        var hits = PreviewDamageTriggers(target, unit.attack).Where((hit) => (hit.target as ITargetableEntity)?.GetVisible() ?? false);

        DelayUtils.ForEach(hits, (hit) =>
        {
            if (hit.target.TryGetInfoBox() == null) return;
            // TryAdd seeds 0 so several hits on one entity add up. For example, hits of 3 and 2
            // give 5.
            totalPreviewedDamage.TryAdd(hit.target, 0);
            totalPreviewedDamage[hit.target] += hit.totalPreviewedDamage;
        });

        AttackUtilsPlayer.PreviewDamageHUD(PreviewEnemyDamageAndDeathTriggers(totalPreviewedDamage), totalPreviewedDamage, hits);
    }

    /// <summary>
    /// Clones the attack's hits and appends the preview hits of each trigger condition in a fixed
    /// order. Then it adds link-mark propagation for every hit, triggered ones included. Any
    /// trigger that fires sets triggersMinorPower on the passed attack, which is the live
    /// unit.attack, not the clone.
    /// </summary>
    private List<Attack.EntityHit> PreviewDamageTriggers(ITargetableEntity target, Attack previewedAttack)
    {
        var previewedHits = previewedAttack.entityHits.Clone();
        // Damage types from all hits are gathered so element-based trigger conditions can be
        // checked against them.
        var potentialDamageTypes = previewedAttack?.entityHits.SelectMany((h) => h.damages).Select((d) => d.damageType).ToList();

        previewedHits.AddRange(PowerUtilsPlayer.PreviewDamagesConditionalTrigger(ConditionalTriggerPower.TriggerCondition.OnAttackTry, out bool powerTrigger, target as IDamageableEntity, potentialDamageTypes));
        if (powerTrigger) previewedAttack.triggersMinorPower = true;

        previewedHits.AddRange(PowerUtilsPlayer.PreviewDamagesConditionalTrigger(ConditionalTriggerPower.TriggerCondition.OnAttackSuccess, out powerTrigger, target as IDamageableEntity, potentialDamageTypes));
        if (powerTrigger) previewedAttack.triggersMinorPower = true;

        previewedHits.AddRange(PowerUtilsPlayer.PreviewDamagesConditionalTrigger(ConditionalTriggerPower.TriggerCondition.OnElementDamage, out powerTrigger, target as IDamageableEntity, potentialDamageTypes));
        if (powerTrigger) previewedAttack.triggersMinorPower = true;

        previewedHits.AddRange(PowerUtilsPlayer.PreviewDamagesConditionalTrigger(ConditionalTriggerPower.TriggerCondition.OnElementTouch, out powerTrigger, target as IDamageableEntity, potentialDamageTypes));
        if (powerTrigger) previewedAttack.triggersMinorPower = true;

        previewedHits.AddRange(PowerUtilsPlayer.PreviewDamagesConditionalTrigger(ConditionalTriggerPower.TriggerCondition.AfterAttackTry, out powerTrigger, target as IDamageableEntity, potentialDamageTypes));
        if (powerTrigger) previewedAttack.triggersMinorPower = true;

        previewedHits.AddRange(PowerUtilsPlayer.PreviewDamagesConditionalTrigger(ConditionalTriggerPower.TriggerCondition.AfterAttackSuccess, out powerTrigger, target as IDamageableEntity, potentialDamageTypes));
        if (powerTrigger) previewedAttack.triggersMinorPower = true;

        previewedHits.AddRange(PowerUtilsPlayer.PreviewDamagesConditionalTrigger(ConditionalTriggerPower.TriggerCondition.AfterElementTouch, out powerTrigger, target as IDamageableEntity, potentialDamageTypes));
        if (powerTrigger) previewedAttack.triggersMinorPower = true;

        // Propagated hits go into a separate list because previewedHits is being iterated. They
        // are not propagated again.
        List<Attack.EntityHit> propagatedHits = new List<Attack.EntityHit>();

        previewedHits.ForEach((h) =>
        {
            PowerUtilsPlayer.PreviewPropagationLinkMark(h, out List<Attack.EntityHit> p);
            propagatedHits.AddRange(p);
        });

        previewedHits.AddRange(propagatedHits);

        return previewedHits;
    }

    /// <summary>
    /// Collects damage hits that OnMove or AfterMove triggers would deal if the hero ended on
    /// targetTile. Other trigger results are left out of the preview, and null hits are skipped.
    /// </summary>
    private List<Attack.EntityHit> PreviewMovementTriggers(Tile targetTile)
    {

        List<Attack.EntityHit> previewHits = new List<Attack.EntityHit>();

        DelayUtils.ForEach(Managers.S.currentRun.conditionalTriggers.NotNull().Where((t) => PowerUtilsPlayer.CheckIfConditionTriggers(ConditionalTriggerPower.TriggerCondition.OnMove, null, t, targetTile) || PowerUtilsPlayer.CheckIfConditionTriggers(ConditionalTriggerPower.TriggerCondition.AfterMove, null, t, targetTile)), (power) =>
        {
            switch (power.trigger)
            {
                case ConditionalTriggerPower.TriggerResult.DealDamage:
                    PowerUtilsPlayer.GetAllTargetTilesForTrigger(power, targetTile).ForEach((t) =>
                    {
                        var hitToAdd = PowerUtilsPlayer.ComputePowerTriggerHit(power, t.damageableEntity);
                        if (hitToAdd != null) previewHits.Add(hitToAdd);
                    });
                    break;
            }
        });

        return previewHits;
    }

    /// <summary>
    /// Copies the player's damage and marks who would die. It resolves explosions, then adds
    /// damageToOtherAllies from each surviving enemy queued to attack onto other AI units in its
    /// zone, and resolves explosions again. It returns only damage not dealt by the player. The
    /// caller's dictionary is not modified, but previewedDying flags on units are.
    /// </summary>
    public Dictionary<IDamageableEntity, int> PreviewEnemyDamageAndDeathTriggers(Dictionary<IDamageableEntity, int> previewDamageDealtByPlayer)
    {
        // Every flag is reset first, because previewDeathFromDamage only ever sets it.
        Managers.U.enemies.ForEach((u) => u.previewedDying = false);

        Dictionary<IDamageableEntity, int> previewDamageDealt = new Dictionary<IDamageableEntity, int>();
        Dictionary<IDamageableEntity, int> previewDamageDealtByEnemies = new Dictionary<IDamageableEntity, int>();

        DelayUtils.ForEach(previewDamageDealtByPlayer, (d) =>
        {
            previewDamageDealt.Add(d.Key, d.Value);
        });

        // This first explosion pass only updates previewedDying, so enemies doomed by the player
        // skip their attack below. Its returned damage is discarded and recomputed after enemy
        // attacks are added.
        previewDeathFromDamage(previewDamageDealt);
        PreviewChainingDeathExplosions(previewDamageDealt);

        DelayUtils.ForEach(Managers.U.enemiesActive.Where((u) => u.ai.playNextTurn && u.ai.nextTurnAction == UnitControllerAI.Action.Attack), (u) =>
        {
            if (u.previewedDying) return;
            // Targets are AI units of another team, or any AI unit when friendly fire is on. The
            // friendly-fire flag and damage value are read from this controller's
            // unit.currentAttackData.
            DelayUtils.ForEach(u.ai.attackZone.Where((t) => t.unit?.ai && (t.unit.data.team != u.data.team || (unit.currentAttackData?.friendlyFire ?? false))), (t) => {
                // Skips protected units, the attacker itself, and units whose predicted damage
                // already reaches their health. For example, a unit with 2 health already
                // previewed for 2 is skipped.
                if (t.unit.GetProtected() || t.unit == u || (previewDamageDealt.ContainsKey(t.unit) && t.unit.GetCurrentHealth() <= previewDamageDealt[t.unit])) return;

                previewDamageDealt.TryAdd(t.unit, 0);
                previewDamageDealtByEnemies.TryAdd(t.unit, 0);

                previewDamageDealt[t.unit] += unit.currentAttackData.damageToOtherAllies;
                previewDamageDealtByEnemies[t.unit] += unit.currentAttackData.damageToOtherAllies;
            });
        });

        DelayUtils.ForEach(PreviewChainingDeathExplosions(previewDamageDealt), (p) =>
        {
            previewDamageDealtByEnemies.TryAdd(p.Key, 0);
            previewDamageDealtByEnemies[p.Key] += p.Value;
        });

        return previewDamageDealtByEnemies;
    }

    /// <summary>
    /// Iterates to a stable count. Each pass copies the incoming damage, lets each unit found dead
    /// in the previous pass explode onto its AOE zone, and recomputes who dies. For example: pass 1
    /// has no exploders and finds A dead; pass 2 A kills B; pass 3 finds A and B again and stops.
    /// It returns the explosion damage of the final pass only.
    /// </summary>
    private Dictionary<IDamageableEntity, int> PreviewChainingDeathExplosions(Dictionary<IDamageableEntity, int> previewDamageDealt)
    {
        Dictionary<IDamageableEntity, int> clonedPreviewDamageDealt = new Dictionary<IDamageableEntity, int>();
        Dictionary<IDamageableEntity, int> newPreviewDamageDealt = new Dictionary<IDamageableEntity, int>();
        List<Unit> previouslyPreviewedDeadUnits = new List<Unit>();
        List<Unit> currentlyPreviewedDeadUnits = new List<Unit>();

        do
        {
            clonedPreviewDamageDealt.Clear();
            newPreviewDamageDealt.Clear();

            DelayUtils.ForEach(previewDamageDealt, (p) =>
            {
                clonedPreviewDamageDealt.Add(p.Key, p.Value);
            });

            previouslyPreviewedDeadUnits = currentlyPreviewedDeadUnits.Clone();

            int sourceIndexInPreviewedDeadUnits = -1;

            previouslyPreviewedDeadUnits.ForEach((u) =>
            {
                // Incremented before the explodes check, so it always equals u's position in the
                // list.
                sourceIndexInPreviewedDeadUnits++;

                if (!u.data.onDeathExplodes) return;

                DelayUtils.ForEach(EnemyUtils.GetPossibleAOEAttackZone(u.ai).Where((t) => t.unit?.ai && (t.unit.data.team != u.data.team || (unit.currentAttackData?.friendlyFire ?? false))) , (t) =>
                {
                    // A dead exploder does not damage a dead unit listed before it. Between two
                    // dead units, only the earlier one damages the later.
                    int damagedUnitIndexInPreviewedDeadUnits = previouslyPreviewedDeadUnits.FindIndex((u2) => u2 == t.unit);

                    if (t.unit.GetProtected() || t.unit == u 
                    || (clonedPreviewDamageDealt.ContainsKey(t.unit) && t.unit.GetCurrentHealth() <= clonedPreviewDamageDealt[t.unit])
                    || (damagedUnitIndexInPreviewedDeadUnits != -1 && damagedUnitIndexInPreviewedDeadUnits < sourceIndexInPreviewedDeadUnits))
                        return;

                    clonedPreviewDamageDealt.TryAdd(t.unit, 0);
                    newPreviewDamageDealt.TryAdd(t.unit, 0);

                    clonedPreviewDamageDealt[t.unit] += unit.currentAttackData.damageToOtherAllies;
                    newPreviewDamageDealt[t.unit] += unit.currentAttackData.damageToOtherAllies;

                });
            });

            // Also sets previewedDying on every unit found dead in this pass.
            currentlyPreviewedDeadUnits = previewDeathFromDamage(clonedPreviewDamageDealt);

        } while (previouslyPreviewedDeadUnits.Count != currentlyPreviewedDeadUnits.Count);

        return newPreviewDamageDealt;
    }

    private List<Unit> previewDeathFromDamage(Dictionary<IDamageableEntity, int> damages)
    {
        // Each Unit whose current health is at most its predicted damage is flagged and returned
        // once. Entities that are not Unit are checked but never returned.
        List<Unit> res = new List<Unit>();

        DelayUtils.ForEach(damages, (d) =>
        {
            if (d.Key.GetCurrentHealth() <= d.Value)
            {
                if (d.Key is Unit u)
                {
                    u.previewedDying = true;
                    res.AddUnique(u);
                }
            }
        });

        return res;
    }

    /// <summary>
    /// Undoes StartAimFeedbacks: back to idle, with aim, preview, cover highlight and unit.attack
    /// cleared. It then reruns the enemy-only damage preview that OnTurnStart shows.
    /// </summary>
    public void StopAimFeedbacks(ITargetableEntity previousTarget)
    {
        if (unit.animState == Unit.AnimState.AIM)
        {
            unit.SetAnimState(Unit.AnimState.IDLE);
        }

        AttackUtilsPlayer.SetCurrentAimFeedbacks(false);
        AttackUtilsPlayer.HideDamagePreview();
        PowerUtilsPlayer.StopIconPreview();

        currentCoverBlockingAttack?.cover?.SetHoverVisuals(false);
        currentCoverBlockingAttack = null;


        PowerUtilsPlayer.OnHoverExitEntity(previousTarget);

        // Read before unit.attack is cleared below, since the bullseye bonus comes from it.
        if (unit.attack?.bullsEyePrecisionBonus > 0 && !unit.bullsEye)
        {
            unit.StopBullsEyeFeedbacks();
        }

        unit.attack = null;

        infoBox?.UpdateIcons();

        Managers.UI.hUD.UpdateStats();
        
        AttackUtilsPlayer.PreviewDamageHUD(PreviewEnemyDamageAndDeathTriggers(new Dictionary<IDamageableEntity, int>()), new Dictionary<IDamageableEntity, int>(), new List<Attack.EntityHit>());

        if (unit.turnState == Unit.TurnState.AWAITING_INPUTS)
        {
            if (previousTarget is Unit u && u.data.onDeathExplodes)
                UpdateMoveZone();
        }
    }

    public void Reload()
    {
        if (!needAmmoToShoot) return;
        
        // The reload and use-ammo events fire before the count changes.
        unit.OnReload.Invoke();
        currentAmmo = Managers.S.currentRun.currAmmoMax;
    }

    public void ConsumeAmmo()
    {
        if (!needAmmoToShoot) return;

        unit.OnUseAmmo.Invoke();
        currentAmmo--;
    }

    public bool CanShoot(ITargetableEntity target = null)
    {
        // With the default null target, OutOfRange is true whenever the melee restriction applies,
        // so a bare CanShoot() is then false.
        return !OutOfRange(target) && !OutOfAmmo();
    }

    public bool OutOfRange(ITargetableEntity target)
    {
        // Applies only when the unit data enables the restriction and the run has the melee tag.
        // Then a target at diagonal distance 2 or more is out of range, as is a null target, while
        // distance 1 is in range. Without the restriction nothing is out of range.
        return Managers.U.data.preventAttackingNonMeleeTargetWithMeleeWeapon && Managers.S.currentRun.powerUnlockedTags.Contains("melee") ? target != null ? target.GetTile().DiagDistanceTo(unit?.tile) >= 2 : true : false;
    }

    public bool OutOfAmmo()
    {
        // Only an exact count of 0 blocks shooting, and only for weapons that use ammo.
        return needAmmoToShoot && currentAmmo == 0;
    }

    public void StartAttackOnUnit(Unit otherUnit)
    {
        // Guards run in order: pause, null, same team, untargetable, no attack prepared by
        // StartAimFeedbacks, then range and ammo. Ammo and the action are recorded only after
        // StartAttack.
        if (Managers.L.paused) return;
        if(otherUnit == null) return;
        if (otherUnit.data.team == unit.data.team) return;
        if(otherUnit.unTargetable) return;
        if(unit.attack == null)
        {
            return;
        }

        if (!CanShoot(otherUnit)) return;

        unit.StartAttack();

        ConsumeAmmo();

        OnActionStart(PlayerAction.Attack);
        attacksThisLevel++;
    }

    public void StartAttackOnDestructibleObject(DestructibleObject obj)
    {
        // Only pause and a prepared unit.attack are checked here before attacking.
        if (Managers.L.paused) return;

        if (unit.attack == null)
        {
            return;
        }

        unit.StartAttack();

        ConsumeAmmo();

        OnActionStart(PlayerAction.Attack);
        attacksThisLevel++;
    }

    public void OnMovementRequested()
    {

        // In free-move mode, a request while a cached path remains redirects the walk instead of
        // starting a new one. That branch calls neither the power hooks nor OnActionStart.
        if (Managers.B.freeMove && Managers.HERO.unit.cachedPath.Any())
        {
            OnInterruptMovement();
            Instantiate(Managers.B.moveClickFXPrefab, Managers.B.tileSelector.transform.position, Quaternion.identity, Managers.L.transform);
            return;
        }

        PowerUtilsPlayer.OnMovementStart(currentPath);

        unit.MoveAlongPath(currentPath);
        Instantiate(Managers.B.moveClickFXPrefab, Managers.B.tileSelector.transform.position, Quaternion.identity, Managers.L.transform);

        OnActionStart(PlayerAction.Move);
    }

    public void OnInterruptMovement()
    {
        // Keeps the first tile of the remaining cached path and appends the cheapest path from it
        // to the hovered tile. A null result leaves only that first tile. Duplicates and tiles set
        // for sink are removed. With no cached path, only the possible paths are refreshed.
        Tile lastWalkableTile = unit.cachedPath?.FirstOrDefault();
        unit.UpdatePossiblePaths();

        if (lastWalkableTile == null) return;

        List<Tile> suffix = lastWalkableTile.ToSingletonList();

        if (suffix == null || suffix.IsEmpty()) return;

        suffix.AddRange(Pathfinding.CheapestPathTo(unit, lastWalkableTile, Managers.CONTROLS.hoveredTile, false) ?? new List<Tile>());

        unit.cachedPath.Clear();
        unit.cachedPath = suffix.Distinct().Where((t) => t != null && !t.setForSink).ToList();
    }

    /// <summary>
    /// Draws the path line from the hero's tile, using the cached path while one is being walked
    /// and currentPath otherwise. The trigger damage preview and its icons run only while input is
    /// awaited and outside free-move mode.
    /// </summary>
    public void SetCurrentPathHighlight(bool active)
    {
        PowerUtilsPlayer.StopIconPreview();

        Managers.B.pathHighlight.gameObject.SetActive(active);

        AttackUtilsPlayer.HideDamagePreview();

        if (!active) return;

        var tilesToHighlight = unit.cachedPath.IsEmpty() ? currentPath : unit.cachedPath;
        Managers.B.pathHighlight.Set(tilesToHighlight.Prepend(unit.tile).Select((t) => t.highPos.AddY(0.1f)).ToList());


        if (unit.turnState != Unit.TurnState.AWAITING_INPUTS) return;

        if (!Managers.B.freeMove)
        {
            PowerUtilsPlayer.StartIconPreviewMove();
            Dictionary<IDamageableEntity, int> totalPreviewedDamage = new Dictionary<IDamageableEntity, int>();
            var previewedHits = PreviewMovementTriggers(PathfindingUtils.Destination(currentPath));
            DelayUtils.ForEach(previewedHits, (hit) =>
            {
                if (hit?.target?.TryGetInfoBox() == null) return;
                totalPreviewedDamage.TryAdd(hit.target, 0);
                totalPreviewedDamage[hit.target] += hit.totalPreviewedDamage;
            });

            AttackUtilsPlayer.PreviewDamageHUD(PreviewEnemyDamageAndDeathTriggers(totalPreviewedDamage), totalPreviewedDamage, previewedHits);
        }
        
        UpdateMoveZone();
    }

    /// <summary>
    /// Picks a path to newTile in order of preference. First currentPath if it already ends there,
    /// then its prefix through newTile. Next, currentPath up to a free neighbour of newTile (or up
    /// to fromTile) plus newTile, if walkable and no twistier than the shortest path. Otherwise the
    /// shortest path.
    /// </summary>
    public List<Tile> GetNewPathTo(Tile newTile, Tile fromTile = null)
    {
        if (newTile == PathfindingUtils.Destination(currentPath))
        {
            return currentPath;
        }

        if (currentPath.Contains(newTile))
        {
            // For example, with currentPath A, B, C and newTile B, the result is A, B.
            return currentPath.Take(currentPath.IndexOf(newTile) + 1).ToList();
        }

        List<Tile> shortestPath = unit.possiblePaths.FirstOrDefault((path) => PathfindingUtils.Destination(path) == newTile);

        // Unreachable tiles give an empty list even when an extension of currentPath would reach
        // them.
        if (shortestPath == null) return new List<Tile>();

        // Uses the first tile along currentPath that is a free neighbour of newTile.
        Tile containingTile = currentPath.FirstOrDefault((t) => newTile != null && PathfindingUtils.FreeAdjacentTiles(newTile, unit).Contains(t));

        // If fromTile is not on currentPath, IndexOf gives -1, Take(0) is empty, and the candidate
        // is just newTile.
        if (fromTile != null) containingTile = fromTile;

        if (containingTile != null)
        {
            var potentialOverlappingPath = currentPath.Take(currentPath.IndexOf(containingTile) + 1).Append(newTile).ToList();
            if (PathfindingUtils.IsWithinWalkingDistanceFor(potentialOverlappingPath, unit) && PathfindingUtils.Twistiness(potentialOverlappingPath) <= PathfindingUtils.Twistiness(shortestPath))
            {
                return potentialOverlappingPath;
            }
        }

        return shortestPath;
    }

    public override void OnSetRunSpeed(float speed)
    {
        // A slow text appears when the previous speed is clearly higher than the new one, outside
        // free-move mode.
        if (visualsSpeedLastFrame.IsClearlyHigherThan(speed) && !Managers.B.freeMove)
        {
            TextFeedback.NewTransient(0.75f).Init(unit, Managers.U.data.slowFeedbackText.GetLocalizedString(), TextFeedback.Color.WHITE);
        }

        visualsSpeedLastFrame = speed;
    }

    public override void OnReachNewTile()
    {
        Fog.Update();
        
        // The walk achievement counts each tile only in turn-based movement.
        if(!Managers.B.freeMove)
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.WALK);

        if (PowerUtilsPlayer.HasMovementAttackBuff(this))
        {
            // Sets the FMOD global parameter to the number of tiles left in the cached path.
            RuntimeManager.StudioSystem.setParameterByName("Steps_Left", unit.cachedPath.Count);
        }
    }

    public override void OnFinishMovement()
    {
        unit.tile.OnHeroFinishMovement();
        PowerUtilsPlayer.OnMovementEnd();
    }

    public void SetMoveZone(bool active)
    {
        // Showing is refused in free-move mode or once the tide has started or ended, but hiding
        // always runs.
        if((Managers.B.freeMove || Tide.started || Tide.ended) && active) return;

        List<Tile> tiles = unit.tilesInWalkRange;
        int tileCount = tiles.Count;
        // With no reachable tiles there is nothing to animate, and the earlier zone is left as it
        // was.
        if (tileCount == 0) return;

        if (active)
        {
            // Clears every board tile's zone first, so tiles from an earlier range do not linger.
            Managers.B.tiles.ForEach((t) => t.StopMoveZone());
            for (int i = 0; i < tileCount; i++)
            {
                // Delays stagger from front to back. For example, 4 tiles show at 0, 0.25, 0.5 and
                // 0.75.
                float time = i / (float)tileCount;
                tiles[i].SetMoveZone(true, time, 0.5f);
            }
        } 
        else
        {
            for (int i = tileCount - 1; i >= 0; i--)
            {
                // Hiding runs back to front. With 4 tiles, tile 3 starts at 0 and tile 0 at 0.75.
                float time = (tileCount - 1 - i) / (float)tileCount;
                tiles[i].SetMoveZone(false, time, 0.5f);
            }
        }
    }


    public void UpdateMoveZone()
    {
        foreach(var t in unit.tilesInWalkRange)
        {
            t.UpdateMoveZone();
        }
    }

    public void OnFootstep(Unit.FootStep footstep)
    {
        if (PowerUtilsPlayer.HasMovementAttackBuff(this))
        {
            // Plays the dash step sound at the hero's position only while the movement attack buff
            // is active.
            SoundUtils.OneShot(Managers.HERO.player.heroSounds.dashStep, Managers.HERO.transform.position);
        }
    }

    public override void OnAttackStart(Attack attack)
    {
        PowerUtilsPlayer.OnAttackTry();
    }

    public override void OnAttackAnimEvent()
    {
        weaponVisuals?.AttackAnim();
    }

    public override void OnAttackTry(Attack.EntityHit hit)
    {
        weaponVisuals?.AttackTry();
    }

    public override void OnAttackImpact(Attack.EntityHit hit)
    {
        weaponVisuals?.AttackImpact();
        AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.DEAL_DAMAGE, hit.totalDamage);
        AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.HIT_SHOTS);
        PowerUtilsPlayer.OnElementTouch(hit);
        // Any impact resets the streak, so only misses after the last impact count.
        consecutiveMisses = 0;
    }

    public override void OnAttackMiss(Attack.EntityHit h)
    {
        weaponVisuals?.AttackMiss();
        consecutiveMisses++;
        AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.MISS_SHOTS);
    }

    public override void OnDodge(Attack.EntityHit h)
    {
        PowerUtilsPlayer.OnDodge();
    }

    public override void OnTakeDamageMiss(Unit attacker)
    {
        PowerUtilsPlayer.OnEnemyMiss(attacker);

        // Counts dodges at exactly 1 health and passes the running total, not 1, to the
        // achievement each time.
        if (unit.GetCurrentHealth() == 1)
        {
            dodgesWithOneHPRemaining++;

            AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.MAX_DODGED_SHOTS_WITH_ONE_HEART, dodgesWithOneHPRemaining);
        }
    }

    public override void OnTakeDamageImpact(int i)
    {
        AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.TAKE_DAMAGE, i);

        takenDamagesThisLevel += i;

        Managers.CAM.TriggerRedFlash();
    }

    public override void OnTakeDamageFromSource(Unit source)
    {
        PowerUtilsPlayer.OnTakeDamage(source);
    }

    public override void OnUpdateHealthBar()
    {
        PowerUtilsPlayer.OnUpdateHealthBar();
        Managers.CAM.UpdateRedHalo();
    }

    public override void OnDeathImpact()
    {
        // Marks game over and a lost level and saves before the death animation ends. Defeat
        // itself follows in OnFinishDeathAnim.
        Managers.L.gameOver = true;

        Managers.ANALYTICS.level.deathCoords = unit.tile.pos.ToString();
        Managers.ANALYTICS.FinishLevel(true);

        Managers.S.currentRun.currentLevelIsLose = true;
        Managers.S.Save();
    }

    public override void OnFinishDeathAnim()
    {
        Managers.L.Defeat();

        if(weaponVisuals?.gameObject != null)
            Destroy(weaponVisuals.gameObject);

        // Each prefab from GetDroppedItems is passed to DropItem through DelayUtils.ForEach with
        // this controller.
        DelayUtils.ForEach(GetDroppedItems(), DropItem, this);
    }

    public List<GameObject> GetDroppedItems()
    {
        // One lost-power prefab per held power above level 0, chosen by power type.
        var prefabs = Utils.ToPower(Managers.S.currentRun.powers.Where((p) => p.Value.level > 0).Select((p) => p.Key).ToList()).Select((p) => Power.GetPowerLostPrefab(p.type)).ToList();

        // One coin prefab per 50 coins, rounded with CoinFlipRound. For example, 125 coins gives
        // 2.5 before rounding.
        int coinDropCount = (Managers.S.currentRun.coins / 50f).CoinFlipRound();

        DelayUtils.For(this, coinDropCount, () => prefabs.Add(Managers.B.coinsLostPrefab));

        return prefabs.Shuffle();
    }

    public void DropItem(GameObject prefab)
    {
        // Each drop spawns at the hero's feet with a random yaw, parented to the board transform.
        Quaternion toLootRotation = Quaternion.Euler(0f, RandomUtils.Random(this, 360), 0f);
        var instance = Instantiate(prefab, Managers.HERO.feet, toLootRotation, Managers.B.transform);
        // Renderer.material gives each renderer its own material instance, so the fade below
        // touches only this drop.
        var materials = instance.GetComponentsInChildren<MeshRenderer>().Select((m) => m.material).ToList();

        DelayUtils.Wait(this, 2f, () =>
        {
            // After 2 seconds, _isDestroyed on each material is tweened to 1, and the instance is
            // destroyed when the tween finishes.
            materials.ForEach((m) => m.TweenMaterialParamTo("_isDestroyed", 1f, 1f, Style.ENTER).ThenDestroy(instance));
        });
    }

    /// <summary>
    /// Set in InitializeAttack from the multiple-attack buff. It starts at 1.
    /// </summary>
    public int multipleAttackHitCount = 1;

    /// <summary>
    /// Action recorded by OnActionStart. Skip is the initial value of lastAction.
    /// </summary>
    public enum PlayerAction
    {
        Skip,
        Attack,
        Move,
    }
}
