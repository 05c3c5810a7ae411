/*
 * Applies the hero's power effects in tile-based, turn-based combat and feeds the run's
 * conditional triggers. Game code calls its hooks at each combat event: hover, attack try, success
 * and miss, element damage, kill, move, wait, turn and phase end, and cover and stun changes.
 * Hard-coded powers are read from the run's advanced stats and applied on the spot. Conditional
 * triggers pass CheckIfConditionTriggers, are queued on Managers.U.queuedTriggers, and run later
 * through ComputeTriggerPowerOn* and the Trigger* methods, every path of which ends by calling
 * CallbackEndQueuedTrigger. OnAttackTry must come first in an attack, because it rebuilds
 * cachedDamageList and caches the After* trigger lists that later hooks replay. The class also
 * serves the power draft (rarity bag, Pick) and the HUD previews of which powers would fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Febucci.UI.Effects;
using FMODUnity;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.UI;
using ChocDino.UIFX;
using DG.Tweening;
using Object = UnityEngine.Object;

public static class PowerUtilsPlayer
{
    #region Data
    
    /// <summary>
    /// The single unit currently marked by TrySetMark, or null when nothing is marked; TrySetMark
    /// compares against it to skip an unchanged target and to unmark the previous unit before
    /// marking a new one.
    /// </summary>
    public static Unit                  markedUnit;
    /// <summary>
    /// True while the low-health damage state is on; UpdateBeggar reads it so EnableBeggar and
    /// DisableBeggar each run once per crossing of the 25% health line instead of on every health
    /// update.
    /// </summary>
    public static bool                  lowHealthDamageEnabled;
    /// <summary>
    /// Looping FX spawned by EnableBeggar; DisableBeggar fades it out over 2 seconds, destroys it
    /// and clears this reference.
    /// </summary>
    public static GameObject            ongoingLowHealthFX;

    /// <summary>
    /// Damage types of the hero's current attack, rebuilt by cacheDamageList at each OnAttackTry
    /// and passed to most trigger calls. It is never null, so an attack with no hits leaves it
    /// empty, and an empty list makes every trigger that requires a specific damage type fail,
    /// whereas a null list skips that check entirely.
    /// </summary>
    private static List<string> cachedDamageList = new List<string>();

    // Refill the power rarity mixed bag if empty, then take its first quality
    public static Power.PowerQuality GetMixedBagPowerQuality()
    {
        // The bag is refilled only when empty, so the run keeps drawing from one shuffled bag
        // until every quality in it has been handed out; index 0 exists after a refill only when
        // the configured bag size is above zero.
        TryRefillPowerQualityMixedBag();
        
        // Taking and removing the first element is a draw without replacement: a bag built as 1
        // Epic, 3 Rare and 6 Common yields exactly one Epic over its ten draws, in shuffled order.
        var quality = Managers.S.currentRun.powerRarityMixedBag[0];
        Managers.S.currentRun.powerRarityMixedBag.RemoveAt(0);
        return quality;
    }
    
    // Refill the power rarity mixed bag if empty
    public static void TryRefillPowerQualityMixedBag()
    {
        // A run with no bag yet gets an empty list here, which the Any check below then treats as
        // needing a refill.
        if(Managers.S.currentRun.powerRarityMixedBag == null)
            // Create a new
            Managers.S.currentRun.powerRarityMixedBag = new();

        // Not refilling when bag is not empty
        if(Managers.S.currentRun.powerRarityMixedBag.Any()) 
            return;
        
        // Epic and rare counts are percentages of the configured bag size: the save's chance bonus
        // plus the level data's base value, divided by 100, times the bag size, rounded with
        // CoinFlipRound. With a bag of 20, an epic total of 10 and a rare total of 30, the
        // products are 2 and 6; if they round to those values, commons take the remaining 12.
        var epicCount = MathUtils.CoinFlipRound((Managers.S.save.epicPowerChance + Managers.L.data.baseEpicPowers) / 100f * Managers.L.data.powerRarityMixedBag);
        var rareCount = MathUtils.CoinFlipRound((Managers.S.save.rarePowerChance + Managers.L.data.baseRarePowers) / 100f * Managers.L.data.powerRarityMixedBag);
        // Commons are whatever is left, so the three counts add up to the bag size.
        var commonCount = Managers.L.data.powerRarityMixedBag - epicCount - rareCount;

        var bagRefill = new List<Power.PowerQuality>();

        // Each count is handed to For together with an Add of its quality, so the list is built as
        // epics, then rares, then commons before it is shuffled.
        Managers.L.For(epicCount, () => bagRefill.Add(Power.PowerQuality.Epic));
        Managers.L.For(rareCount, () => bagRefill.Add(Power.PowerQuality.Rare));
        Managers.L.For(commonCount, () => bagRefill.Add(Power.PowerQuality.Common));

        // Shuffling before the append hides that build order, so draws from index 0 come out in
        // random order.
        Managers.S.currentRun.powerRarityMixedBag.AddRange(bagRefill.Shuffle());
    }
    
    /// <summary>
    /// Maps a power quality to its card material from the power data; any quality other than
    /// Common, Rare or Epic yields null, so callers must handle a null material.
    /// </summary>
    public static Material GetPowerQualityMaterial(Power.PowerQuality quality)
    {
        switch(quality)
        {
            case Power.PowerQuality.Common: return Managers.U.powerData.commonCardMaterial;
            case Power.PowerQuality.Rare:   return Managers.U.powerData.rareCardMaterial;
            case Power.PowerQuality.Epic:   return Managers.U.powerData.epicCardMaterial;
            default:                        return null;
        }
    }

    /// <summary>
    /// Base merchant frame sprite for a quality; the hover and active variants below use the same
    /// switch, and all three return null for an unlisted quality.
    /// </summary>
    public static Sprite GetMerchantFrame(Power.PowerQuality quality)
    {
        switch (quality)
        {
            case Power.PowerQuality.Common: return Managers.U.powerData.commonInRunMerchantFrameBase;
            case Power.PowerQuality.Rare:   return Managers.U.powerData.rareInRunMerchantFrameBase;
            case Power.PowerQuality.Epic:   return Managers.U.powerData.epicInRunMerchantFrameBase;
            default:                        return null;
        }
    }
    
    /// <summary>
    /// Hover variant of the merchant frame, with the same mapping and null default as
    /// GetMerchantFrame.
    /// </summary>
    public static Sprite GetMerchantFrameHover(Power.PowerQuality quality)
    {
        switch (quality)
        {
            case Power.PowerQuality.Common: return Managers.U.powerData.commonInRunMerchantFrameHover;
            case Power.PowerQuality.Rare:   return Managers.U.powerData.rareInRunMerchantFrameHover;
            case Power.PowerQuality.Epic:   return Managers.U.powerData.epicInRunMerchantFrameHover;
            default:                        return null;
        }
    }
    
    /// <summary>
    /// Active variant of the merchant frame; null for any quality outside the three handled.
    /// </summary>
    public static Sprite GetMerchantFrameActive(Power.PowerQuality quality)
    {
        switch (quality)
        {
            case Power.PowerQuality.Common: return Managers.U.powerData.commonInRunMerchantFrameActive;
            case Power.PowerQuality.Rare:   return Managers.U.powerData.rareInRunMerchantFrameActive;
            case Power.PowerQuality.Epic:   return Managers.U.powerData.epicInRunMerchantFrameActive;
            default:                        return null;
        }
    }
    
    /// Builds a power draw with the specified qualities in order with specified amount if provided
    public static List<Power> Pick(this List<Power> possiblePowers, List<Power.PowerQuality> qualities, int amount = 999)
    {
        // One power is picked per quality, so the result holds at most as many entries as
        // qualities taken; the default amount of 999 in practice means every quality in the list.
        var result = new List<Power>();

        // Except(result) is evaluated per quality against the growing result, so a power picked
        // for an earlier slot cannot be picked again. A Common slot accepts only powers whose
        // minimum rarity is Common; a Rare or Epic slot accepts any upgradable power or one whose
        // minimum rarity equals that slot. For [Epic, Common], the first pick may be an upgradable
        // common-rarity power and the second a different common one.
        qualities.Take(amount)
            .ForEach(q => result.Add(possiblePowers
                .Except(result)
                .RandomWhere(p => q == Power.PowerQuality.Common ? p.minimumRarity == Power.PowerQuality.Common : p.canUpgrade || p.minimumRarity == q)));

        return result;
    }

    #endregion

    #region Hooks

    #region Actions and Turns

    /// <summary>
    /// Called when the Power FX was triggered, typically used to create projectiles
    /// </summary>
    public static void OnActivatePower()
    {
        // Creates the orb only if the OrbDamage stat is nonzero and no orb exists yet, so repeated
        // activations never stack orbs.
        TryCreateOrb();
    }

    /// <summary>
    /// Called when a level starts, after its intro: the new level's hero gets its power projectiles
    /// </summary>
    public static void OnLevelStart()
    {
        // Same guarded orb creation as OnActivatePower, so a level start with an orb already
        // present does nothing.
        TryCreateOrb();
    }

    public static void OnHoverEnterEntity(ITargetableEntity other)
    {
        // Hovering an enemy that is link-marked shows the connection lines between all marked
        // enemies.
        if (other is Unit { ai: { isLinkMarked: true } })
            SetMarkLineRenderer(true);

        // The flanking flag follows the precomputed attack's flankingBonus each time an entity is
        // hovered, so moving from a flanked target to one that is not flanked clears it even
        // before the exit hook runs.
        Managers.HERO.unit.SetFlanking(Managers.HERO.unit.attack.flankingBonus);

        // Without flanking, the camera and spear stay in their normal state; only the lines below
        // switch them on.
        if (!Managers.HERO.unit.attack.flankingBonus)
            return;
        
        // Transition to flanking mode
        Managers.CAM.SetFlankingPostProcessWeightTo(1f, 0.2f);
        // The spear appears by tweening its dissolve from 1 to 0 over 0.2 seconds; see
        // ActivateSpear.
        Managers.HERO.player.ActivateSpear();
    }
    
    public static void OnHoverExitEntity(ITargetableEntity other)
    {
        // Exit always hides the mark lines and leaves flanking mode whatever was hovered, so enter
        // and exit calls need not be paired by target.
        SetMarkLineRenderer(false);
        
        Managers.HERO.unit.SetFlanking(false);
        // Transition out of flanking mode
        Managers.CAM.SetFlankingPostProcessWeightTo(0f, 0.5f);
        // DeactivateSpear returns early when the spear is already inactive, so repeated exits do
        // nothing more.
        Managers.HERO.player.DeactivateSpear();
    }

    public static void OnHoverEnterTileInRange(Tile tile)
    {
        // Tiles outside walk range get no preview, and neither does any tile once the main quest
        // is completed.
        if (!Managers.HERO.tilesInWalkRange.Contains(tile)) return;
        if (Managers.L.mainQuest.completed) return;

        // Preview movement buffs damages
        var damage = PreviewMovementBuffDamage(Managers.HERO.player.currentPath);
        // The preview damage comes from the hero's current path, not from the hovered tile itself.
        // The label is placed on the hovered tile only when no label exists and the damage is
        // positive, so hovering a second tile before exiting the first keeps the first label.
        if (Managers.HERO.player.movementBuffPreviewText == null && damage > 0)
        {
            // The permanent label reads '+', the damage and the damage icon, for example '+3'
            // followed by the icon for three bonus damage.
            Managers.HERO.player.movementBuffPreviewText = TextFeedback.NewPermanent()
                .Init(tile, "+" + damage + Utils.iconDamage, TextFeedback.Color.YELLOW);
        }
    }

    public static void OnHoverExitTile(Tile tile)
    {
        // Out-of-range tiles never received a label, so exit ignores them too.
        if (!Managers.HERO.tilesInWalkRange.Contains(tile)) return;

        // Fading and then clearing the reference lets the next OnHoverEnterTileInRange create a
        // fresh label; without the null assignment, no further label would be made.
        if (Managers.HERO.player.movementBuffPreviewText != null)
        {
            Managers.HERO.player.movementBuffPreviewText.FadeOut(0.05f);
            Managers.HERO.player.movementBuffPreviewText = null;
        }
    }
    
    private static void cacheDamageList()
    {
        // Clearing first means the list never mixes the damage types of two attacks.
        cachedDamageList.Clear();

        var attack = Managers.HERO.attack;
        // Without an attack the list stays empty rather than keeping the previous attack's types.
        if (attack == null) return;

        // Cache the damage types of last attack for conditional triggers
        attack.entityHits
            .SelectMany(h => h.damages)
            .Select(d => d.damageType)
            .ForEach(d => cachedDamageList.Add(d));
    }

    /// <summary>
    /// Triggered just before an attack shoot
    /// </summary>
    public static void OnAttackTry()
    {
        // Must run before the triggers below: every trigger call in this attack reads
        // cachedDamageList, including later hooks such as OnAttackSuccess and OnElementDamage.
        cacheDamageList();
        
        // OnAttackTry triggers use the intended main target, since the shot has not resolved yet.
        TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.OnAttackTry, Managers.HERO.attack.intendedMainTarget, cachedDamageList);
        
        // AfterAttackTry triggers are evaluated here and the passing list is stored, so
        // AfterAttackTry can replay it on a tile whose entity no longer exists. Because
        // CheckIfConditionTriggers rolls random chances, a random trigger's roll for that replay
        // happens at this moment.
        Managers.HERO.player.cachedAfterAttackTryTriggers = CacheConditionalTriggerResult(ConditionalTriggerPower.TriggerCondition.AfterAttackTry, Managers.HERO.attack.intendedMainTarget, cachedDamageList);
        
        // Try mark
        Managers.HERO.attack.entityHits.ForEach(hit => TryHitMark(hit.target));

        // With the movement buff active (MovementDamageBuff stat and at least one tile moved last
        // turn), the cineticMesh fades over 0.3 seconds and is then disabled. A burst FX is also
        // spawned at the hero's feet with the mesh's rotation, scaled between 0.85 and 1.2 by
        // lastTurnMovement over 6, clamped to 0–1.
        if (HasMovementAttackBuff(Managers.HERO.player))
        {
            // play movement sfx
            SoundUtils.OneShot(Managers.HERO.player.heroSounds.dashTrigger, Managers.HERO.transform.position);

            // Movement tracker FX
            Managers.HERO.player.cineticMesh.TweenMaterialParamTo("_intensity", 0, 0.3f);
            // Disabling waits the same 0.3 seconds as the fade, so the mesh is not cut off
            // mid-tween.
            Managers.HERO.Wait(0.3f, () => Managers.HERO.player.cineticMesh.gameObject.SetActive(false));

            var rotOfCineticMesh = Managers.HERO.player.cineticMesh.transform.rotation;
            Object.Instantiate(Managers.U.powerData.cineticBurstFX,
                Managers.HERO.feet,
                rotOfCineticMesh,
                Managers.B.VFXHolder).SetScale(Mathf.Lerp(0.85f, 1.2f, (Managers.HERO.player.lastTurnMovement / 6).Clamp01()));
        }

        // The drone sound plays on every attack try, with or without the movement buff.
        SoundUtils.OneShot(Managers.HERO.player.heroSounds.dashStopDrone, Managers.HERO.transform.position);

        // Mark the main target
        if (Managers.HERO.attack.mainTarget is Unit u)
            TrySetMark(u);
        
        // Spawns the traversing-shot FX only when DamageToEnemiesBehind is nonzero; no damage is
        // dealt in that call.
        TryHitEnemiesBehindFX();
        
        // The turret heal requires exactly five owls (HasTurretHeal); the amount healed is the
        // TurretHeal stat.
        if(HasTurretHeal(Managers.HERO.player))
            Managers.HERO.Heal(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.TurretHeal));

        // Owls fire only when the turret stat is on and the owl count is above zero;
        // AttackVisualWithOwls schedules the visual after a short delay.
        if (HasAnyOwl(Managers.HERO.player))
            AttackVisualWithOwls(Managers.HERO.player, Managers.HERO.attack);

    }

    /// <summary>
    /// Triggered when an attack has hit an enemy.
    /// If track bullets was enabled, this method might be delayed to match the trigger of the damage.
    /// </summary>
    public static void OnAttackSuccess()
    {
        // Uses the resolved mainTarget, unlike OnAttackTry and OnAttackMiss, which use
        // intendedMainTarget.
        TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.OnAttackSuccess, Managers.HERO.attack.mainTarget, cachedDamageList);
        
        // The AfterAttackSuccess list is cached now, so AfterAttackSuccess can replay it on a tile
        // with no damageable entity left. mainTarget is cast with 'as', so a main target that is
        // not a unit is passed as null and contributes no tile to the checks.
        Managers.HERO.player.cachedAfterAttackSuccessTriggers = CacheConditionalTriggerResult(ConditionalTriggerPower.TriggerCondition.AfterAttackSuccess, Managers.HERO.attack.mainTarget as Unit, cachedDamageList);
    }

    /// <summary>
    /// Triggered when an attack is a miss, typically when a bullet but before it hits a target.
    /// </summary>
    public static void OnAttackMiss()
    {
        // A miss still checks its triggers against the intended target's tile.
        TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.OnAttackMiss, Managers.HERO.attack.intendedMainTarget, cachedDamageList);
    }

    /// <summary>
    /// Triggered when an attack damages a target by this power. Also triggered for damages from Heat Wave attacks, but not from
    /// AOE individual tile damages. Non-lethal.
    /// Can be called several times for splash damages. 
    /// </summary>
    public static void OnElementTouch(Attack.EntityHit hit)
    {
        // The 'as Unit' cast passes null for targets that are not units;
        // TriggerConditionalTriggersWithTarget then queues the trigger on the hero's tile.
        TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.OnElementTouch, hit.target as Unit, cachedDamageList);
    }
    
    /// <summary>
    /// Triggered when an attack damages a target by this power. Also triggered for damages from Heat Wave attacks. Non-lethal.
    /// Can be called several times for splash damages. 
    /// </summary>
    public static void OnElementDamage(Attack.EntityHit hit)
    {
        // Special distinction to trigger OnCritics for multiple hit condition 
        var numberOfHitBefore = Managers.HERO.player.hitEntitiesThisTurn.Count;
        // AddUnique grows the list only for an entity not yet hit this turn, so comparing the
        // counts before and after shows whether this hit was on a new entity.
        Managers.HERO.player.hitEntitiesThisTurn.AddUnique(hit.target);
        // The new distinct count is passed as triggerParameter, and CheckIfConditionTriggers
        // rejects any parameterized trigger whose parameter differs. Hitting a third distinct
        // entity therefore fires only the triggers set for 3, and a repeat hit on the same entity
        // fires nothing here.
        if (Managers.HERO.player.hitEntitiesThisTurn.Count > numberOfHitBefore)
            TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.OnHitMultipleEnemiesAtOnce, hit.target, cachedDamageList, Managers.HERO.player.hitEntitiesThisTurn.Count);

        // Splash power related behavior
        TryApplyBleed(hit);
        // Only FX and the OnHitAdjacent event are produced by this call; it deals no adjacent
        // damage itself.
        TryHitAdjacentEntities(hit.target);

        // In-game mechanics changes powers (Non-combo)
        TryAttackFromCover(hit.target);
        // The boss bonus FX is limited to units flagged isBossOrElite.
        TryDealBossBonusDamage(hit.target);
        // The exposed-hit FX appears only when the target's tile has no cover from the hero's
        // tile.
        TryHitExposed(hit.target);
        // Link marking needs a unit; the cast passes null for other entities, which
        // TryApplyLinkMark rejects.
        TryApplyLinkMark(hit.target as Unit);
        
        // Conditional Trigger is triggered through elements impacts, not the actual hit object
        TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.OnElementDamage, hit.target, cachedDamageList);
        
        // Crit powers related behavior
        if (hit.isCrit)
            TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.OnCritics, hit.target, cachedDamageList);
    }
    
    /// <summary>
    /// Triggered after the damages are completed, but before any after trigger was triggered.
    /// </summary>
    public static void AfterPlayerElementTouch(Attack.EntityHit hit)
    {
        // AfterElementTouch triggers are queued first, then flanking ends: the unit flag is
        // cleared now and the camera weight returns to 0 after a 0.7 second wait
        // (ResetFlankingFX).
        TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.AfterElementTouch, hit.target, cachedDamageList);
        
        // Reset spear
        ResetFlankingFX();
    }

    /// <summary>
    /// Triggered after element touch
    /// </summary>
    public static void AfterElementTouch(Unit attacker, Attack.EntityHit hit)
    {
        // Propagation ignores hits that already carry link-mark damage (see
        // PreviewPropagationLinkMark), so a propagated hit passed through here would not spread
        // further.
        PropagateLinkMarkDamage(hit);
    }

    public static void AfterAttackSuccess(Tile target)
    {
        // Returns early when the hero has no attack, the attack has no completed hits list, or no
        // tile was given.
        if (Managers.HERO.attack == null || Managers.HERO.attack.completedEntityHits == null || target == null) return;
        
        // Devices and props only return their DamageableEntity once, so cached triggers are computed on the tile
        if (target.damageableEntity == null)
        {
            // Cached triggers are run directly with ComputeTriggerPowerOnTile instead of being
            // queued; each such run still ends with a CallbackEndQueuedTrigger call.
            Managers.HERO.player.cachedAfterAttackSuccessTriggers.ForEach(t => ComputeTriggerPowerOnTile(t, target));
            return;
        }
        
        // While the tile still holds an entity, the triggers are re-evaluated now rather than
        // taken from the cache, so any random chance is rolled again here.
        TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.AfterAttackSuccess, target.damageableEntity, cachedDamageList);
    }

    public static void AfterAttackTry(Tile target)
    {
        if (Managers.HERO.attack == null || Managers.HERO.attack.completedEntityHits == null || target == null) return;
        
        // One more owl once this attack's owls have landed their shots, up to the run's
        // MaxOwlCount, so the next preview counts the owls that will shoot with the next attack.
        Managers.HERO.player.currentOwlCount = Mathf.Min(Managers.HERO.player.currentOwlCount + 1, Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MaxOwlCount));
        // Spawns only when the turret stat is on and fewer owls exist than currentOwlCount, so
        // each attack adds at most one owl.
        TrySpawnOwl(Managers.HERO.player);
        
        // This attack joins the combo once its damage is dealt: it was computed with the count from
        // before it (the first attack gives zero), and the next preview reads the raised one.
        Managers.HERO.player.currentConsecutiveAttackCount++;
        
        // The list cached at OnAttackTry is replayed on the tile when its entity is gone.
        if (target.damageableEntity == null)
        {
            // Replays the list cached in OnAttackTry; on a tile with no entity, the triggers run
            // at once in list order.
            Managers.HERO.player.cachedAfterAttackTryTriggers.ForEach(t => ComputeTriggerPowerOnTile(t, target));
            return;
        }
        
        TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.AfterAttackTry, target.damageableEntity, cachedDamageList);
    }

    public static void OnEnemyTakeDamage(this Unit unit, int amount, AttackUtils.DamageSource source)
    {
        // Only link-mark damage gets the extra hit FX at the enemy's head; the amount is not used.
        if(source ==  AttackUtils.DamageSource.LinkMark)
            Object.Instantiate(Managers.U.powerData.markingHitFX, unit.head, Quaternion.identity, Managers.B.VFXHolder);
    }

    /// <summary>
    /// Triggered when an enemy is killed by the player, this methods if before fading out so all animations can still be played.
    /// </summary>
    /// <param name="enemy"></param>
    public static void OnKillEnemy(Unit enemy)
    {
        // ignoreOnKill flags an enemy whose kill was already handled; it skips the regular kill
        // powers and runs the revived-enemy trigger pass instead.
        if (!enemy.ignoreOnKill)
        {
            // Each of these calls reads its own run stat and does nothing when that stat is 0. The
            // OnKillEnemy conditional triggers are then queued on the dead enemy's tile, whose
            // previousUnitValues feed the kill checks in CheckIfConditionTriggers.
            TryKillExposed(enemy);
            TryKillInterrupt(enemy);
            TryHealOnHit(enemy);
            // With CanChain, each kill grants another turn and advances currentChain; a count of 2
            // or 3 also pays a combo reward.
            TryChain();
            TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnKillEnemy, enemy.tile, cachedDamageList);
            TryDestructionVengeance(enemy);
        }
        else // If enemy was marked to be already killed, then we play other triggers  
        {
            // Only OnKillEnemy triggers flagged triggerOnRevivedEnemies get through this pass.
            TriggerOnKillEnemyForRevivedEnemyOnTile(enemy.tile);
        }
        
        // Achievements
        if (enemy.tile.previousUnitValues.wasFullLife)
            AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.ONE_SHOT_ENEMIES);

        // Enemy drops
        TryDropLoot(enemy);
    }

    /// <summary>
    /// Triggered when the movement start.
    /// Disabled when power FX enabled
    /// </summary>
    /// <param name="path"></param>
    public static void OnMovementStart(List<Tile> path)
    {
        // Moving plays the drone-stop sound and recalls the orb by sending it to a null tile.
        SoundUtils.OneShot(Managers.HERO.player.heroSounds.dashStopDrone, Managers.HERO.transform.position);
        
        TryRecallOrb();

        // A move resets the consecutive attack count to 1.
        Managers.HERO.player.currentConsecutiveAttackCount = 1;

        // Each move removes one owl and lowers currentOwlCount by one, never below zero; the
        // remaining owls turn toward the path's destination.
        DespawnOneOwl(Managers.HERO.player);
        if(path != null && !path.IsEmpty())
            RotateOwls(Managers.HERO.player, path.Destination());

        // Records the last-turn movement facts read by later buffs and conditions; see
        // TryMovementBuffCount.
        TryMovementBuffCount(path);

        // OnMove triggers are queued with the hero as their target.
        TriggerConditionalTriggers(ConditionalTriggerPower.TriggerCondition.OnMove);
    }
    
    /// <summary>
    /// This method is triggered when the player has stopped moving.
    /// Disabled when power FX enabled
    /// </summary>
    public static void OnMovementEnd()
    {
        // AfterMove triggers see the values TryMovementBuffCount stored at OnMovementStart, such
        // as lastTurnUsedAllMovement.
        TriggerConditionalTriggers(ConditionalTriggerPower.TriggerCondition.AfterMove);
    }

    /// <summary>
    /// This method is triggered the player has just taken an attack from an enemy
    /// <param name="source">The enemy from which the attack damaged the player</param>
    /// </summary>
    public static void OnTakeDamage(Unit source)
    {
        // The attacking enemy is the target, so its tile is used for the checks and for the queued
        // trigger.
        TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.AfterTakeDamage, source);
    }

    /// <summary>
    /// This method is triggered the player has just dodged an attack
    /// </summary>
    public static void OnDodge()
    {
        TriggerConditionalTriggers(ConditionalTriggerPower.TriggerCondition.OnDodge);
    }

    /// <summary>
    /// This method is triggered if the player has just missed an attack from an enemy
    /// </summary>
    public static void OnEnemyMiss(Unit attacker)
    {
        TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.OnEnemyMiss, attacker);
    }
    
    /// <summary>
    /// This method is triggered everytime any damage is taken
    /// </summary>
    public static void OnUpdateHealthBar()
    {
        // Every health change re-checks the 25% threshold for the low-health damage state.
        UpdateBeggar();
    }

    /// <summary>
    /// This method is triggered is the player just skipped a turn
    /// </summary>
    public static void OnSkipTurn()
    {
        // Waiting costs one owl, just as moving does.
        DespawnOneOwl(Managers.HERO.player);

        // Same cineticMesh fade and disable as in OnAttackTry, without the burst FX.
        if (HasMovementAttackBuff(Managers.HERO.player))
        {
            Managers.HERO.player.cineticMesh.TweenMaterialParamTo("_intensity", 0, 0.3f);
            Managers.HERO.Wait(0.3f, () => Managers.HERO.player.cineticMesh.gameObject.SetActive(false));
        }
        
        AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.WAIT);

        TriggerConditionalTriggers(ConditionalTriggerPower.TriggerCondition.OnWait);
    }

    /// <summary>
    /// This method is triggered when the player engages with a power skip
    /// </summary>
    public static void OnSkipPower()
    {
        AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.POWER_SKIPS);
        // The run's max reroll-and-skip achievement is given the run's current total of skips plus
        // rerolls; for example, 2 skips and 3 rerolls give 5.
        AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.MAX_REROLL_AND_SKIPS_IN_ONE_RUN, AchievementUtils.Get(Managers.S.currentRun.achievements, Achievements.Type.POWER_SKIPS) + AchievementUtils.Get(Managers.S.currentRun.achievements, Achievements.Type.POWER_REROLLS));

        TriggerConditionalTriggers(ConditionalTriggerPower.TriggerCondition.OnSkipPower);
    }

    /// <summary>
    /// This method is triggered when the player engages with a power reroll
    /// </summary>
    public static void OnRerollPowers()
    {
        AchievementUtils.IncrementAchievement(Managers.S, Achievements.Type.POWER_REROLLS);
        // Same combined count as in OnSkipPower, computed after this reroll has been counted.
        AchievementUtils.AddToAchievement(Managers.S, Achievements.Type.MAX_REROLL_AND_SKIPS_IN_ONE_RUN, AchievementUtils.Get(Managers.S.currentRun.achievements, Achievements.Type.POWER_SKIPS) + AchievementUtils.Get(Managers.S.currentRun.achievements, Achievements.Type.POWER_REROLLS));

        TriggerConditionalTriggers(ConditionalTriggerPower.TriggerCondition.OnRerollPower);
    }

    /// <summary>
    /// This method is triggered when the player gain a new power
    /// </summary>
    public static void OnGainPower()
    {
        TriggerConditionalTriggers(ConditionalTriggerPower.TriggerCondition.OnGainPower);
    }
    
    /// <summary>
    /// This method is triggered when the player upgrades a power
    /// </summary>
    public static void OnUpgradePower()
    {
        TriggerConditionalTriggers(ConditionalTriggerPower.TriggerCondition.OnUpgradePower);
    }

    /// <summary>
    /// This method is triggered when the player turn starts.
    /// </summary>
    public static void OnTurnStart()
    {
        // OnTurnStart triggers are checked against the hero's tile.
        TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnTurnStart, Managers.HERO.tile);
    }
    
    /// <summary>
    /// This method is triggered when the player turn ends, but before anything else is done
    /// </summary>
    public static void OnTurnEnd()
    {
        // Grows currentInterruptChain when the hero interrupted this turn, otherwise resets it to
        // zero.
        Managers.HERO.player.TryInterruptChainBuff();
        // Any action other than a move clears the stored movement facts, so movement buffs apply
        // only right after a turn spent moving.
        if (Managers.HERO.player.lastAction != UnitControllerPlayer.PlayerAction.Move)
        {
            ResetMovementCount();
        }
        else if (HasMovementContactPlayAgain(Managers.HERO.player))
        {
            // Ending a move next to an enemy with MovementContactPlayAgain grants one more turn;
            // this goes through ChainNewTurn and so also raises currentChain.
            ChainNewTurn(1);
        }
        
        // Computation of critics buff from killing enemies with link mark
        SetMarkLineRenderer(false);
        // The crit buff needs at least two kills this turn and scales with the kill count:
        // LinkMarkCritical 5 with 3 kills gives +15 crit, lasting THIS_COMBAT.
        if(Managers.HERO.player.enemyKilledThisTurn > 1 && HasLinkMarkCritical(Managers.HERO.player))
        {
            var crit = new StatBonusData();
            crit.statName = UnitStats.Name.Crit;
            crit.modifier = new StatModifier((Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LinkMarkCritical) * Managers.HERO.player.enemyKilledThisTurn), StatModifier.Type.THIS_COMBAT, StatModifier.SourceType.POWER);

            Managers.HERO.Buff(crit);
        }
    }

    public static void OnPhaseEnd()
    {
        // Clears currentChain, so combo rewards count again from zero in the next phase.
        ChainEndPhase();
    }
    
    #endregion
    
    #region Player Stats Variations
    
    public static void OnPlayerHitCover(Cover cover, Tile target)
    {
        // Cover hit and cover destroy triggers are queued on the targeted tile, not on the cover
        // object.
        TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnHitCover, target);
    }
    
    public static void OnPlayerDestroyCover(Cover cover, Tile target)
    {
        TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnDestroyCover, target);
    }

    public static void OnPlayerCoverTakeHit(Cover cover)
    {
        // Each call adds a THIS_COMBAT crit bonus equal to DestructionAdrenaline.
        if (HasDestructionAdrenaline(Managers.HERO.player))
        {
            var crit = new StatBonusData();
            crit.statName = UnitStats.Name.Crit;
            crit.modifier = new StatModifier(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DestructionAdrenaline), StatModifier.Type.THIS_COMBAT, StatModifier.SourceType.POWER);

            Managers.HERO.Buff(crit);
        }
    }

    public static void OnCoverDestroyed(Cover cover)
    {
        // This flag feeds HasDestructionVengeance; it is set on any cover destruction, before the
        // stat checks below.
        Managers.HERO.player.coverWasDestroyedLastTurn = true;
        
        // Destruction adds a flat damage bonus for the rest of the combat.
        if (HasDestruction(Managers.HERO.player))
        {
            var dmg = new StatBonusData();
            dmg.statName = UnitStats.Name.Damage;
            dmg.modifier = new StatModifier(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.Destruction), StatModifier.Type.THIS_COMBAT, StatModifier.SourceType.POWER);

            Managers.HERO.Buff(dmg);
        }

        // The move bonus is TEMPORARY with a trailing 1, unlike the THIS_COMBAT bonuses above.
        if (HasDestructionMovement(Managers.HERO.player))
        {
            var move = new StatBonusData();
            move.statName = UnitStats.Name.MoveSpeed;
            move.modifier = new StatModifier(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DestructionMovement), StatModifier.Type.TEMPORARY, StatModifier.SourceType.POWER, 1);

            Managers.HERO.Buff(move);
        }
    }
    
    public static void OnEnemyStun(Unit enemy)
    {
        // currentFrozenEnemyCount rises here and falls in OnEnemyUnstun;
        // HasInterruptionOtherFrozenBuff is true while it is above zero, so each stun must be
        // matched by an unstun.
        Managers.HERO.player.currentFrozenEnemyCount++;
        TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.OnFreezeEnemy, enemy, cachedDamageList);
    }
    
    public static void OnEnemyUnstun(Unit enemy)
    {
        Managers.HERO.player.currentFrozenEnemyCount--;
        TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition.OnUnfrozenEnemy, enemy, cachedDamageList);
    }
    
    #endregion
    
    #region Power Final Results

    public static void TryHitEnemiesBehindFX()
    {
        // Only FX and the OnTraversingAttack event are produced here.
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageToEnemiesBehind) == 0)
            return;

        var target = Managers.HERO.attack.projectileDestination;

        // Targets more than 1.5 tiles away are aimed from the gun position to a point 0.5 above
        // the target's high position; closer targets use the direction from the hero tile's high
        // position to the target's.
        var lineRot = (target.DistanceTo(Managers.HERO.tile) > 1.5f)
            ? QuaternionUtil.LookAt(Managers.HERO.gunPos, target.highPos.AddY(.5f))
            : QuaternionUtil.LookAt(Managers.HERO.tile.highPos, target.highPos);

        // The FX is parented to the hero, so it follows the hero's transform.
        Object.Instantiate(Managers.U.traversingAttackPrefab, Managers.HERO.gunPos, lineRot, Managers.HERO.transform);
        Managers.HERO.OnTraversingAttack?.Invoke();
    }

    public static void TryHitMark(IDamageableEntity target)
    {
        // The mark FX needs the MarkDamage stat and a unit target; other entities are ignored.
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MarkDamage) == 0) return;
        if (target == null || !(target is Unit u)) return;

        Object.Instantiate(Managers.U.hitMarkPrefab, u.chest, Quaternion.identity, u.feedbackHolder);
        u.OnHitMark?.Invoke();
    }

    public static void TrySetMark(Unit target)
    {
        // Marking is only active with the MarkDamage stat, and then at most one unit is marked at
        // a time.
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MarkDamage) == 0) return;
        // No need to compute if target did not change
        if (target == markedUnit) return;
        
        // If the target won't remain alive, assume it is killed by the shot
        if (target != null && target.currentHealth <= 0)
            target = null;

        // If no target, and was no target the turn before
        if (target == null && markedUnit == null) return;
        
        // Unmark previous unit
        if (markedUnit?.ai is UnitControllerAI previousMarkedAi)
            EnemyUtils.Unmark(previousMarkedAi);

        // Update the new marked entity
        markedUnit = target;

        // Mark the new entity
        if (markedUnit?.ai is UnitControllerAI newMarkedAi)
            EnemyUtils.Mark(newMarkedAi);
    }

    public static void TryHealOnHit(Unit target)
    {
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.HealOnHit) == 0) return;

        if (target == null) return;

        // Player is on full health, no need to waste heal
        if (Managers.HERO.currentHealth == Managers.HERO.maxHealth) return; 

        // Heals by the HealOnHit amount when the hero is below max health. The FX spawns on the
        // given target, and a line is drawn from the hero's chest to the target's chest.
        Managers.HERO.Heal(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.HealOnHit));

        Object.Instantiate(Managers.U.healOnHitPrefab, target.transform.position, Quaternion.identity, target.transform);

        var healLine = Object.Instantiate(Managers.U.healOnHitLinePrefab, Vector3.zero, Quaternion.identity, Managers.HERO.transform);
        // The line's intensity tweens to 0 over 1.5 seconds, and the line is destroyed afterwards.
        healLine.Set(new List<Vector3> { Managers.HERO.chest, target.chest });
        healLine.TweenMaterialParamTo("_intensity", 0, 1.5f, Style.EXPONENTIAL_IN_OUT).ThenDestroy(healLine);
        Managers.HERO.OnHealOnHit?.Invoke();
    }

    public static void TryApplyBleed(Attack.EntityHit hit)
    {
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.BleedDamage) == 0) return;
        if (hit.target == null) return;
        if (!(hit.target is Unit)) return;
        // Bleed is skipped when the hit's total damage is greater than the target's current
        // health: 5 damage on 5 health still applies bleed, 6 does not.
        if (hit.totalDamage > hit.target.GetCurrentHealth()) return;
        Managers.HERO.OnApplyBleed?.Invoke();

        // The bleed amount is the BleedDamage stat, applied through the unit's AI controller.
        EnemyUtils.ApplyBleed((hit.target as Unit).ai, (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.BleedDamage)));
    }

    public static void TryHitAdjacentEntities(IDamageableEntity target)
    {
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageToAdjacent) == 0) return;
        if (target == null) return;

        Managers.HERO.OnHitAdjacent?.Invoke();
        // The FX is placed at the target tile's position and parented to the level transform.
        Object.Instantiate(Managers.U.hitAdjacentPrefab, target.GetTile().transform.position, Quaternion.identity,
            Managers.L.transform);
    }

    public static void UpdateBeggar()
    {
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageIfLowHealth) == 0)
            return;

        // enable
        if (Managers.HERO.currentHealth <= (Managers.HERO.maxHealth * 0.25f) && !lowHealthDamageEnabled)
        {
            // At max health 20 the threshold is 5: health 5 switches the state on and 6 switches
            // it off, and the flag makes each switch happen once.
            EnableBeggar();
        }

        // disable
        else if (Managers.HERO.currentHealth > (Managers.HERO.maxHealth * 0.25f) && lowHealthDamageEnabled)
        {
            DisableBeggar();
        }
    }

    public static void EnableBeggar()
    {
        // Spawns a one-shot enable FX over the head, keeps a looping FX on the hero, raises
        // OnEnableLowHealthDamage and tweens the hero's _isBeggar material parameter to 1 over 0.5
        // seconds.
        lowHealthDamageEnabled = true;
        Object.Instantiate(Managers.U.enableLowHealthDamagePrefab, Managers.HERO.overHead, Quaternion.identity, Managers.HERO.transform);

        ongoingLowHealthFX = Object.Instantiate(Managers.U.ongoingLowHealthDamagePrefab, Managers.HERO.transform.position, Quaternion.identity, Managers.HERO.transform);
        Managers.HERO.OnEnableLowHealthDamage?.Invoke();
        Managers.HERO.TweenMaterialParamTo("_isBeggar", 1, 0.5f);
    }

    public static void DisableBeggar()
    {
        // Reverses EnableBeggar: the material parameter returns to 0, and the looping FX fades
        // over 2 seconds before it is destroyed.
        lowHealthDamageEnabled = false;
        Managers.HERO.TweenMaterialParamTo("_isBeggar", 0, 0.5f);
        ongoingLowHealthFX.TweenAlphaTo(0, 2).ThenDestroy(ongoingLowHealthFX);
        ongoingLowHealthFX = null;
    }

    public static void TryAttackFromCover(IDamageableEntity target)
    {
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageFromCover) == 0)
            return;

        if (target == null || !(target is Unit)) return;

        // The event fires only when the hero has cover from the target's tile.
        if (!Managers.HERO.HasCoverFrom(target.GetTile()))
            return;

        Managers.HERO.OnAttackFromCover?.Invoke();
    }

    public static void TryDealBossBonusDamage(IDamageableEntity target)
    {
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.BossDamage) == 0)
            return;

        if (target == null || !(target is Unit)) return;

        if (!(target as Unit).isBossOrElite)
            return;
        
        // FX at the unit's chest under its feedback holder, followed by the boss-hit event.
        Object.Instantiate(Managers.U.bossBonusDamagePrefab, (target as Unit).chest, Quaternion.identity, (target as Unit).feedbackHolder);
        Managers.HERO.OnHitBossWithBonusDamage?.Invoke();
    }
    
    
    public static void TryChain()
    {
        // Nothing happens without the CanChain stat.
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.CanChain) == 0)
            return;

        // ChainNewTurn raises currentChain first, so the checks below see the new count: 2 gives
        // the two-combo reward, 3 the three-combo heal, and any other count neither.
        ChainNewTurn();
        
        if(Managers.HERO.player.currentChain == 2)
            TryTwoComboChain();
        
        if(Managers.HERO.player.currentChain == 3)
            TryThreeComboChain();
    }

    public static void ChainNewTurn(int extraTurns = 1)
    {
        // extraTurns is added to currentChain, and the hero is appended to unitsWaitingForTurn
        // once per extra turn; the play-again text is also shown once per extra turn, with 0.2
        // passed to For.
        Managers.HERO.player.currentChain+= extraTurns;
        Managers.L.For(extraTurns, () => Managers.U.unitsWaitingForTurn.Add(Managers.HERO));
        Managers.L.For(extraTurns, () => TextFeedback.NewTransient(0.75f).Init(Managers.HERO, Managers.U.powerData.playAgainString.GetLocalizedString(), TextFeedback.Color.YELLOW), 0.2f);
        
        Object.Instantiate(Managers.U.chainPlayAgainPrefab, Managers.HERO.transform.position, Quaternion.identity, Managers.B.VFXHolder);
    }
    
    /// <summary>
    /// The coin reward is added without a stat check, while the damage reward needs a positive
    /// stat.
    /// </summary>
    public static void TryTwoComboChain()
    {
        // COIN
        Managers.L.AddCoins(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.CoinsOnTwoComboChain));

        // COMBAT DAMAGE
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.TempDamageOnTwoComboChain) > 0)
        {
            // Adds the two-combo damage to the hero's damage stat with a POWER source, then spawns
            // FX at the chest.
            Managers.HERO.damage.Add(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.TempDamageOnTwoComboChain), StatModifier.SourceType.POWER);
        
            Object.Instantiate(Managers.U.chainBonusDamagePrefab, Managers.HERO.chest, Quaternion.identity, Managers.B.VFXHolder);
        }
    }
    
    /// <summary>
    /// The heal has no stat check, so with the stat at 0 Heal is called with 0.
    /// </summary>
    public static void TryThreeComboChain()
    {
        // HEAL
        Managers.HERO.Heal(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.HealthOnThreeComboChain));
    }

    public static void ChainEndPhase()
    {
        Managers.HERO.player.currentChain = 0;
    }
    
    public static void TryMovementBuffCount(List<Tile> path)
    {
        // An empty or missing path leaves the previous movement values untouched.
        if (path == null || path.IsEmpty())
            return;

        // Nothing is recorded once the main quest is completed or when no enemies remain.
        if (Managers.L.mainQuest.completed || Managers.U.enemies.Count == 0)
            return;

        // Path cost accounts for mud unless ignoreMudSlow was set by ApplyConditionalMovementBuff.
        var pathCost = PathfindingUtils.Cost(path, Managers.HERO.ignoreMudSlow);

        // The path includes the starting tile, so a 4-tile path stores 3.
        Managers.HERO.player.lastTurnMovement =
            path.Count - 1; // Movement counter counts the number of tiles you are moving by
        // All movement counts as used when less than one point remains: move speed 5 and cost 4.5
        // leave 0.5, which counts; a cost of 4 leaves 1, which does not.
        Managers.HERO.player.lastTurnUsedAllMovement =
            (Managers.HERO.moveSpeed.value - pathCost).IsClearlyLowerThan(1);
        // Cover and enemy contact are judged only on the four cardinal neighbours of the
        // destination.
        Managers.HERO.player.lastMovementWasCover = path.Destination().CardinallyAdjacentTiles().Any(t => t.isCover);
        Managers.HERO.player.lastMovementAdjacentToEnemy = path.Destination().CardinallyAdjacentTiles().Any(t => t.unit?.isEnemy ?? false);

         
        
        // Movement tracking
        if(HasMovementAttackBuff(Managers.HERO.player))
        {
            // ON
            Managers.HERO.player.cineticMesh.gameObject.SetActive(true);
            SoundUtils.OneShot(Managers.HERO.player.heroSounds.dashStartDrone, Managers.HERO.transform.position);
            // The intensity target is lastTurnMovement over 6, clamped to 0–1 and reached over 1.5
            // seconds; OnAttackTry or OnSkipTurn fade it back to 0.
            var tweenPercentage = (Managers.HERO.player.lastTurnMovement / 6).Clamp01();
            Managers.HERO.player.cineticMesh.TweenMaterialParamTo("_intensity", tweenPercentage, 1.5f);
        }
    }
    
    /// <returns>The bonus damage previewed for moving along the path</returns>
    public static int PreviewMovementBuffDamage(List<Tile> path)
    {
        if (path == null || path.IsEmpty())
            return 0;

        if (Managers.L.mainQuest.completed || Managers.U.enemies.Count == 0)
            return 0;

        int previewedDamage = 0;

        // Distance in tiles excludes the starting tile, as lastTurnMovement does.
        float pathDistance = path.Count - 1;

        // Compute movement preview
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MovementDamageBuff) > 0)
        {
            // The bonus is distance times MovementDamageBuff, rounded with CoinFlipRound: 3 tiles
            // at 1.5 per tile gives 4.5 before rounding.
            previewedDamage += (pathDistance * Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MovementDamageBuff)).CoinFlipRound();
        }

        return previewedDamage;
    }

    public static void ResetMovementCount()
    {
        // Called at turn end when the last action was not a move; clears all four values that
        // TryMovementBuffCount sets.
        Managers.HERO.player.lastTurnMovement = 0;
        Managers.HERO.player.lastTurnUsedAllMovement = false;
        Managers.HERO.player.lastMovementAdjacentToEnemy = false;
        Managers.HERO.player.lastMovementWasCover = false;
    }


    public static void TryCreateOrb()
    {

        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.OrbDamage) == 0)
            return;
        // Only one orb exists at a time.
        if (Managers.HERO.player.orb != null)
            return;

        // The orb is parented to the parent of the hero's body.
        Managers.HERO.player.orb = Object.Instantiate(Managers.U.orbPrefab, Managers.HERO.transform.position, Quaternion.identity,
                Managers.HERO.body.parent);
    }

    public static void TryRecallOrb()
    {

        // Recalling means sending the orb to a null tile.
        TrySendOrb(null);
    }

    public static void TrySendOrb(Tile target)
    {
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.OrbDamage) == 0)
            return;
        
        // The stat check above ensures TryCreateOrb makes an orb here when none exists, before
        // GoTo is called on it.
        if (Managers.HERO.player.orb == null) { TryCreateOrb();}
        Managers.HERO.player.orb.GoTo(target);

    }

    public static void TryHitExposed(IDamageableEntity target)
    {
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageToFlanking) == 0)
            return;

        // A target whose tile has cover from the hero's tile gets no exposed-hit FX.
        if (target.GetTile().HasCoverFrom(Managers.HERO.tile))
            return;

        // Units show the FX at the chest, other entities at their tile's high position.
        Object.Instantiate(Managers.U.flankingHitPrefab, (target as Unit)?.chest ?? target.GetTile().highPos, Quaternion.identity, Managers.B.VFXHolder);
    }

    public static void TryKillExposed(Unit target)
    {
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.GoldOnKillFlanking) == 0)
            return;

        // Coins are paid only when the killed enemy had no cover from the hero.
        if (target.HasCoverFrom(Managers.HERO))
            return;

        Managers.L.AddCoins(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.GoldOnKillFlanking));
    }

    public static void ActivateSpear(this UnitControllerPlayer player)
    {
        if (player.spearInHand == null) return;
        
        player.spearInHand.SetActive(true);
        // The dissolve is set to 1 first and tweened to 0, so the spear fades in even when it was
        // already active.
        var spearMr = player.spearInHand.GetComponent<MeshRenderer>();
        spearMr?.SetMaterialParam("_dissolve", 1);
        if(spearMr == null) return;
        
        spearMr.TweenMaterialParamTo("_dissolve", 0, 0.2f);
    }

    public static void DeactivateSpear(this UnitControllerPlayer player)
    {
        // A missing or already inactive spear is left alone.
        if (player.spearInHand == null || !player.spearInHand.activeSelf) return;
        
        var spearMr = player.spearInHand.GetComponent<MeshRenderer>();
        if(spearMr == null) return;
        
        // The spear object is disabled only once the dissolve reaches 1.
        spearMr.TweenMaterialParamTo("_dissolve", 1, 0.2f).ThenDisable(player.spearInHand);
    }
    
    public static void DeactivateSpearInstantly(this UnitControllerPlayer player)
    {
        player.spearInHand.SetActive(false);
    }

    private static void ResetFlankingFX()
    {
        // The camera's flanking weight drops after 0.7 seconds, while the unit's flanking flag
        // clears at once.
        Managers.HERO.Wait(0.7f, () => Managers.CAM.SetFlankingPostProcessWeightTo(0f, 0.2f));
        Managers.HERO.unit.SetFlanking(false);
    }

    public static void TryKillInterrupt(Unit target)
    {
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.GoldOnInterrupt) == 0)
            return;

        if (target.ai == null) return;

        // Coins for killing an enemy that was stunned last turn and had an attack planned next.
        if (target.ai.WasStunnedLastTurn() && target.ai.nextTurnAction == UnitControllerAI.Action.Attack)
        {
            Managers.L.AddCoins(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.GoldOnInterrupt));
        }
    }

    public static void TryInterruptChainBuff(this UnitControllerPlayer player)
    {
        // Consecutive turns with an interrupt grow the chain by one per turn; a single turn
        // without one resets it to zero.
        if (player.hasInterruptedThisTurn)
        {
            player.currentInterruptChain++;
            return;
        }

        player.currentInterruptChain = 0;
    }

    public static void TryApplyLinkMark(Unit target)
    {
        // Marking requires the LinkMark stat, a living unit that is not already marked, and fewer
        // than four marked enemies, so at most four are marked at once.
        if (target != null && HasLinkMark(Managers.HERO.player) && !target.isDead && !target.ai.isLinkMarked && Managers.HERO.player.linkMarkedEnemies.Count < 4)
        {
            // A one-shot FX is spawned at the tile, plus a persistent FX parented to the unit and
            // stored on its AI as linkMarkFX.
            Object.Instantiate(Managers.U.powerData.getMarkedFX, target.tile.highPos, Quaternion.identity, Managers.B.VFXHolder);
            target.ai.linkMarkFX = Object.Instantiate(Managers.U.powerData.isMarkedFX, target.tile.highPos, Quaternion.identity, target.transform);

            // The feedback text uses the thunder damage type's colour.
            TextFeedback.NewBouncy().Init(target,
                Managers.U.data.markFeedbackText.GetLocalizedString(),
                Managers.U.data.damageData.GetDamageType("thunder").damageFeedbackColor);
            
            SoundUtils.OneShot(Managers.HERO.player.heroSounds.onMark, target.transform.position);
            
            // List order is the order of marking; UpdateMarkLineRenderer draws its lines in that
            // order.
            Managers.HERO.player.linkMarkedEnemies.Add(target);
            target.ai.isLinkMarked = true;
            // hasLinkMarkedThisTurn is set here, while the precision debuff below reads
            // hasLinkMarkedLastTurn, so the debuff needs marks on two turns in a row.
            Managers.HERO.player.hasLinkMarkedThisTurn = true;
            
            if (HasLinkMarkPrecisionDebuff(Managers.HERO.player) && Managers.HERO.player.hasLinkMarkedLastTurn)
            {
                // Every marked enemy without an active debuff (counter at or below 0) gets minus
                // LinkMarkPrecisionDebuff precision as a TEMPORARY modifier with 2, and its
                // counter is set to 2, so an enemy already debuffed is not debuffed again.
                Managers.HERO.player.linkMarkedEnemies.Where(e => e.ai.hasLinkMarkPrecisionDebuff <= 0).ForEach(e =>
                {
                    var precisionMalus = new StatBonusData();
                    precisionMalus.modifier = new StatModifier(-Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LinkMarkPrecisionDebuff), StatModifier.Type.TEMPORARY, StatModifier.SourceType.POWER, 2);
                    precisionMalus.statName = UnitStats.Name.Precision;
                    e.Buff(precisionMalus);
                    e.ai.hasLinkMarkPrecisionDebuff = 2;
                });
            }
        }
    }

    public static List<Unit> PreviewPropagationLinkMark(Attack.EntityHit hit, out List<Attack.EntityHit> propagatedHits)
    {
        // propagatedHits is always assigned, and it is empty on every early return.
        propagatedHits = new List<Attack.EntityHit>();
        
        // Only successful or protected hits propagate; misses and other results return an empty
        // list.
        if (hit.result != Attack.HitResult.Protected && hit.result != Attack.HitResult.Successful)
            return new List<Unit>();
        
        if (!(hit.target is Unit)) return new List<Unit>();
        // Allied units never propagate.
        if ((hit.target as Unit).isAlly) return new List<Unit>();

        // damageCost is the sum of ComputeDamage over each damage in the hit, computed for the
        // hit's attacker.
        var damageCost = hit.damages.Sum(d => d.ComputeDamage(hit.attacker));

        // The hit must carry no LinkMark damage, so propagated hits never propagate again; the
        // target must also be marked and the damage positive.
        if(hit.damages.None(d => d.source == AttackUtils.DamageSource.LinkMark) && (hit.target as Unit).ai.isLinkMarked && damageCost > 0)
        {
            // The propagated amount is the given percentage of the hit's damage, rounded with
            // CoinFlipRound, plus a flat bonus: 50 percent of 7 is 3.5 before rounding, plus a
            // flat 2.
            int propagateBaseAmount =
                (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LinkMarkPercentPropagation) * damageCost / 100f).CoinFlipRound() +
                Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LinkMarkFlatDamage);
            
            // The returned list is a clone of all marked enemies and still contains the hit
            // target; only the hits built below leave it out.
            var propagatedTargets = Managers.HERO.player.linkMarkedEnemies.Clone();
            var propagated = new List<Attack.EntityHit>();
            propagatedTargets.Where(e => e != hit.target as Unit).ForEach(e =>
            {
                // Visible targets receive LinkMarkVisibleBonus on top of the base amount.
                var linkDamage = new Attack.EntityHit.Damage(
                    HasLinkMarkVisibleBonus(Managers.HERO.player, e) ? propagateBaseAmount + Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LinkMarkVisibleBonus) : propagateBaseAmount,
                    AttackUtils.DamageSource.LinkMark,
                    Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.LinkMark));
                
                // Parchment buffs are applied to each link damage before it is wrapped in a
                // successful, non-crit hit.
                AttackUtils.ApplyParchmentBuffs(linkDamage);
                
                propagated.Add(new Attack.EntityHit(hit.attacker, e, Attack.HitResult.Successful, false, linkDamage.ToSingletonList()));
            });
            propagatedHits = propagated;

            return propagatedTargets;
        }

        return new List<Unit>();
    }
    
    private static void PropagateLinkMarkDamage(Attack.EntityHit hit)
    {
        // The hits built by PreviewPropagationLinkMark are the ones dealt here; each goes through
        // TryAttackElementImpact and plays the mark-trigger sound at its target.
        PreviewPropagationLinkMark(hit, out var propagatedHitsPreview);
        
        propagatedHitsPreview.ForEach(h =>
        {
            Managers.HERO.TryAttackElementImpact(h);
            
            SoundUtils.OneShot(Managers.HERO.player.heroSounds.onMarkTrigger, (h.target as Unit).transform.position);
        });
    }
    
    public static void SetMarkLineRenderer(bool newVisible)
    {
        var p = Managers.HERO.player;
        // The line pool is created lazily, so both branches can use it.
        if(p.linkMarkLine == null)
            p.linkMarkLine = new List<GameObject>();
            
        if (newVisible)
        { 
            UpdateMarkLineRenderer();
            return;
        }

        // Hiding plays the stop sound and deactivates every pooled line; the lines are kept for
        // reuse.
        SoundUtils.OneShot(Managers.HERO.player.heroSounds.markStopDrone, Managers.HERO.transform.position);
        
        Managers.HERO.player.linkMarkLine.ForEach(l => l.SetActive(false));
    }
    
    public static void UpdateMarkLineRenderer()
    {
        SoundUtils.OneShot(Managers.HERO.player.heroSounds.markStartDrone, Managers.HERO.transform.position);

        // Clean defeated enemies
        Managers.HERO.player.linkMarkedEnemies.RemoveAll(u => u == null || u.isDead);
        
        // Clean markers until regenerated by marked enemy count
        Managers.HERO.player.linkMarkLine.ForEach(l => l.SetActive(false));
        
        for (var i = 1; i < Managers.HERO.player.linkMarkedEnemies.Count; i++)
        {
            // The pool grows by one when line i-1 does not exist yet.
            if (Managers.HERO.player.linkMarkLine.Count < i)
            {
                Managers.HERO.player.linkMarkLine.Add(Object.Instantiate(Managers.U.powerData.markingConnectionLineFX, Vector3.zero, Quaternion.identity, Managers.B.VFXHolder));
            }
            
            Managers.HERO.player.linkMarkLine[i-1].SetActive(true);
            var vfx = Managers.HERO.player.linkMarkLine[i-1].GetComponent<LineRenderer>();
            vfx.positionCount = 2;
            vfx.SetPosition(0, Managers.HERO.player.linkMarkedEnemies[i-1].chest);
            vfx.SetPosition(1, Managers.HERO.player.linkMarkedEnemies[i].chest);

        }
        
        // With four marked enemies, a fourth line joins the first and the last, closing the loop
        // into four lines.
        if(Managers.HERO.player.linkMarkedEnemies.Count == 4)
        {
            if (Managers.HERO.player.linkMarkLine.Count < 4)
            {
                Managers.HERO.player.linkMarkLine.Add(Object.Instantiate(Managers.U.powerData.markingConnectionLineFX, Vector3.zero, Quaternion.identity, Managers.B.VFXHolder));
            }
            
            Managers.HERO.player.linkMarkLine[3].SetActive(true);
            var lastVfx = Managers.HERO.player.linkMarkLine[3].GetComponent<LineRenderer>();
            lastVfx.positionCount = 2;
            lastVfx.SetPosition(0, Managers.HERO.player.linkMarkedEnemies[0].chest);
            lastVfx.SetPosition(1, Managers.HERO.player.linkMarkedEnemies[3].chest);
        }
    }
    
    #endregion
    
    #region Owls
    
    public static void TrySpawnOwl(this UnitControllerPlayer player)
    {
        // No owl is spawned without the turret stat, or when the spawned owls already reach
        // currentOwlCount.
        if(!player.HasTurretBuff() || player.spawnedOwls.Count >= player.currentOwlCount)
            return;
        
        // The spawn position is above the hero's head plus a random offset from
        // RandomInsideSphere; the owl takes the hero body's rotation.
        var nextPos = player.unit.overHead + Vector3Utils.RandomInsideSphere(player);
        var owl = Object.Instantiate(Managers.U.powerData.TurretOwl, nextPos, Quaternion.identity,
            player.transform).GetComponent<TurretOwl>();
        owl.transform.rotation = player.unit.body.rotation;

        player.spawnedOwls.Add(owl);
    }

    public static void RotateOwls(this UnitControllerPlayer player, Tile target)
    {
        if (target == null) return;
        player.spawnedOwls.ForEach(owl => owl.LookTowards(target));
    }
    
    public static void AttackVisualWithOwls(this UnitControllerPlayer player, Attack attack)
    {
        // Owls act only for a successful attack or for one that hit cover.
        if (!attack.isSuccessful && attack.coverHits.IsEmpty()) return;
        Tile mainTarget;
        // A failed attack aims the owls at the first cover hit's tile, a successful one at the
        // projectile destination.
        if (!attack.isSuccessful)
            mainTarget = attack.coverHits.First().target;
        else
            mainTarget = attack.projectileDestination;
        // The success flag and the target are read now, so the callback delayed by 0.15 seconds
        // uses this attack's values even if HERO.attack changes in the meantime.
        var attackSuccess = attack.isSuccessful;

        player.Wait(0.15f, () =>
        {
            // ForEach also receives the player and 0.1; each owl is given Attack with the captured
            // values.
            player?.spawnedOwls?.ForEach(owl =>
            {
                owl?.Attack(attackSuccess, mainTarget);
            }, player, 0.1f);
        });

        // The projectile count adds the owls present at call time, not when they fire.
        Managers.HERO.sentProjectiles += player.spawnedOwls.Count; // for achievement
    }
    
    public static void DespawnOneOwl(this UnitControllerPlayer player)
    {
        // The count never drops below zero, and the count and the spawned list are lowered
        // separately, so a count with no spawned owls still loses one.
        if (Managers.HERO.player.currentOwlCount > 0)
        {
            Managers.HERO.player.currentOwlCount--;
        }
        
        if (player.spawnedOwls.IsEmpty())
            return;
        
        // The most recently spawned owl is removed first.
        player.spawnedOwls.Last().Despawn();
        player.spawnedOwls.RemoveAt(player.spawnedOwls.Count - 1);
    }

    public static void DespawnOwls(this UnitControllerPlayer player)
    {
        // Nothing is done when there are no owls and the count is already zero.
        if (player.spawnedOwls.IsEmpty() && player.currentOwlCount == 0)
            return;
        
        // The list is cleared in the completion callback, while currentOwlCount is reset at once
        // below.
        player.spawnedOwls.ForEach(owl => owl.Despawn(), player, 0.1f, () => player.spawnedOwls.Clear());

        player.currentOwlCount = 0; // reset
    }
    
    #endregion
    
    #region Util
    
    /// Called when an enemy is killed to check if power loot drop scaled with the RNG chances 
    public static void TryDropLoot(Unit target)
    {
        // Three independent drops, each needing its stat and its own percent roll with that stat
        // as the chance: the crit drop is created now, the damage drop one frame later, and the
        // evasion drop, driven by the speed stat, one frame after that.
        if (HasEnemyDropCritBuff(Managers.HERO.player)
            && RandomUtils.PercentChance(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.EnemiesDropCritBuff)))
        {
            Managers.B.CreateRewardWherePossible(Managers.B.data.statBuffCritPrefab, target.tile);
        }
        
        target.WaitOneFrame(() =>
        {
            if (HasEnemyDropAttackBuff(Managers.HERO.player)
                && RandomUtils.PercentChance(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.EnemiesDropDamageBuff)))
            {
                Managers.B.CreateRewardWherePossible(Managers.B.data.statBuffAttackPrefab, target.tile);
            }

            target.WaitOneFrame(() =>
            {
                if (HasEnemyDropSpeedBuff(Managers.HERO.player)
                    && RandomUtils.PercentChance(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.EnemiesDropSpeedBuff)))
                {
                    Managers.B.CreateRewardWherePossible(Managers.B.data.statBuffEvasionPrefab, target.tile);
                }
            });
        });
    }

    public static void TryDestructionVengeance(Unit target)
    {
        // Heals by DestructionVengeance only when coverWasDestroyedLastTurn is set.
        if (HasDestructionVengeance(Managers.HERO.player))
        {
            Managers.HERO.Heal(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DestructionVengeance));
        }
    }
    #endregion
    
    #region Source validation Checks
    
    // Generic Power Implementation Checks
    public static bool HasFlankingBuff(this UnitControllerPlayer player, ITargetableEntity target)
    {
        // Flanking needs both sides exposed: the target has no cover from the hero, and the hero
        // has no cover from the target's tile.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageToFlanking) > 0 &&
               !target.HasCoverFrom(Managers.HERO) && !Managers.HERO.HasCoverFrom(target.GetTile());
    }
    
    public static bool HasFlankingMeleeBuff(this UnitControllerPlayer player, ITargetableEntity target)
    {
        // Melee flanking needs a diagonal distance of at most 1 tile and no cover on the target
        // from the hero; the hero's own cover is not checked.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.FlankingMeleeBonusDamage) > 0 &&
               target.GetTile().DiagDistanceTo(Managers.HERO.GetTile()) <= 1 && !target.HasCoverFrom(Managers.HERO);
    }
    
    public static bool HasFlankingSelfCoveredBuff(this UnitControllerPlayer player, ITargetableEntity target)
    {
        // Self-covered variant: the target is exposed while the hero is covered from it.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.FlankingSelfCoveredBonusDamage) > 0 &&
               !target.HasCoverFrom(Managers.HERO) && Managers.HERO.HasCoverFrom(target.GetTile());
    }
    
    public static bool HasFlankingSelfExposedBuff(this UnitControllerPlayer player, ITargetableEntity target)
    {
        // Same tile conditions as HasFlankingBuff, gated by a different stat.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.FlankingSelfExposedBonusDamage) > 0 &&
               !target.HasCoverFrom(Managers.HERO) && !Managers.HERO.HasCoverFrom(target.GetTile());
    }
    
    public static bool DoesInterrupt(this UnitControllerPlayer player, ITargetableEntity target)
    {
        // Interrupts only a unit whose AI plans an attack, will play next turn and has
        // stunProtection 0.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.InterruptStun) > 0 &&
               target is Unit && (target as Unit)?.ai?.nextTurnAction == UnitControllerAI.Action.Attack &&  (Unit)target is { ai: { playNextTurn: true } } &&
               (target as Unit)?.ai?.stunProtection == 0;
    }

    public static bool HasStunDamageBuff(this UnitControllerPlayer player, ITargetableEntity target)
    {
        // The '== true' comparison makes a unit without an AI count as not stunned.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageOnStun) > 0 &&
               target is Unit && ((Unit)target)?.ai?.WasStunnedLastTurn() == true;
    }

    public static bool HasInterruptionOtherFrozenBuff(this UnitControllerPlayer player, ITargetableEntity target)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.InterruptChainBonus) > 0 &&
               player.currentFrozenEnemyCount > 0;
    }

    public static bool HasTurretBuff(this UnitControllerPlayer player)
    {
        // Turret powers count as owned whenever MaxOwlCount is positive.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MaxOwlCount) > 0;
    }
    
    public static bool HasAnyOwl(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MaxOwlCount) > 0 && player.currentOwlCount > 0;
    }
    
    public static bool HasTurretExposedMultiplier(this UnitControllerPlayer player, ITargetableEntity target)
    {
        // True when the hero's tile has cover from the target unit.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.TurretExposedMultiplier) > 0 &&
               target is Unit && player.unit.tile.HasCoverFrom((Unit)target);
    }

    public static bool HasTurretPrecisionBonus(this UnitControllerPlayer player, ITargetableEntity target)
    {
        // Needs at least 3 owls; HasTurretDestructionBonus needs 4 and HasTurretHeal exactly 5,
        // all read from currentOwlCount rather than from the spawned owls.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.TurretPrecision) > 0 && player.HasTurretBuff() && !(Managers.HERO.player.currentOwlCount < 3);
    }

    public static bool HasTurretDestructionBonus(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.TurretDestruction) > 0 && !(player.currentOwlCount < 4);
    }

    public static bool HasTurretHeal(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.TurretHeal) > 0 && Managers.HERO.player.currentOwlCount == 5;
    }
    
    public static bool HasEnemyDropAttackBuff(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.EnemiesDropDamageBuff) > 0;
    }
    
    public static bool HasEnemyDropSpeedBuff(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.EnemiesDropSpeedBuff) > 0;
    }
    
    public static bool HasEnemyDropCritBuff(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.EnemiesDropCritBuff) > 0;
    }
    
    public static bool HasMovementAttackBuff(this UnitControllerPlayer player)
    {
        // Needs the stat and at least one tile moved last turn, so ResetMovementCount switches it
        // off.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MovementDamageBuff) > 0 && player.lastTurnMovement > 0;
    }
    
    public static bool HasFullMovementPrecisionBuff(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.FullMovementPrecisionBuff) > 0 && player.lastTurnUsedAllMovement;
    }
    
    public static bool HasMovementContactAttackBuff(this UnitControllerPlayer player)
    {
        // Contact buffs read lastMovementAdjacentToEnemy, which TryMovementBuffCount sets from the
        // destination's cardinal neighbours.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MovementContactDamageBuff) > 0 && player.lastMovementAdjacentToEnemy;
    }
    
    public static bool HasMovementContactPlayAgain(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MovementContactPlayAgain) > 0 && player.lastMovementAdjacentToEnemy;
    }

    public static bool HasMovementCoverBuff(this UnitControllerPlayer player, Tile target, bool isPreview)
    // Condition check depending on the context (Preview before movement end or Check after movement end)
    {
        // In preview any target other than the hero's current tile counts; after the move, the
        // stored lastMovementWasCover decides.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MovementCoverBuff) > 0 &&
               ((isPreview && target != player.unit.tile) || (!isPreview && player.lastMovementWasCover));
    }

    public static bool HasLinkMark(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LinkMark) > 0;
    }
    
    public static bool HasLinkMarkCritical(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LinkMarkCritical) > 0;
    }
    
    public static bool HasLinkMarkVisibleBonus(this UnitControllerPlayer player, ITargetableEntity target)
    {
        // target.GetVisible decides the visible bonus for each propagated target.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LinkMarkVisibleBonus) > 0 && target.GetVisible();
    }
    
    public static bool HasLinkMarkFullBonus(this UnitControllerPlayer player)
    {
        // The full bonus needs four marked enemies, the most TryApplyLinkMark allows.
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LinkMarkFullBonus) > 0 && !(Managers.HERO.player.linkMarkedEnemies.Count < 4);
    }

    public static bool HasLinkMarkPrecisionDebuff(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LinkMarkPrecisionDebuff) > 0;
    }

    public static bool HasDestruction(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.Destruction) > 0;
    }
    
    public static bool HasDestructionAdrenaline(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DestructionAdrenaline) > 0;
    }
    
    public static bool HasDestructionMovement(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DestructionMovement) > 0;
    }
    
    public static bool HasDestructionVengeance(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DestructionVengeance) > 0 && player.coverWasDestroyedLastTurn;
    }

    public static bool HasDestructionSurpriseAttack(this UnitControllerPlayer player)
    {
        return Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DestructionSurpriseAttack) > 0;
    }


    public static bool IgnoreTrigger(this ConditionalTriggerPower.TriggerCondition condition)
    {
        // Once the main quest is completed or no enemies remain, every condition is ignored except
        // the six listed below, which are still handled.
        if (Managers.L.mainQuest.completed || Managers.U.enemies.Count == 0)
        {
            switch (condition)
            {
                case ConditionalTriggerPower.TriggerCondition.OnFinishLevel:
                case ConditionalTriggerPower.TriggerCondition.OnGainPower:
                case ConditionalTriggerPower.TriggerCondition.OnRerollPower:
                case ConditionalTriggerPower.TriggerCondition.OnSkipPower:
                case ConditionalTriggerPower.TriggerCondition.OnUpgradePower:
                case ConditionalTriggerPower.TriggerCondition.OnWorldEnd:
                    return false;
            }

            return true;
        }

        return false;
    }
    #endregion
    
    #region Checks and Trigger methods for new Conditional Power system
    
    /// Unified method to trigger a conditional effect when no target is necessary
    public static void TriggerConditionalTriggers(ConditionalTriggerPower.TriggerCondition triggerCondition, List<string> damageType = null)
    {
        // A run with no trigger list returns before TryStartQueuedTriggers is called.
        if (Managers.S.currentRun.conditionalTriggers == null)
            return;
        
        var conditionalTriggers = Managers.S.currentRun.conditionalTriggers;
        
        if (conditionalTriggers == null) return;

        // Index loop over the run's trigger list; null entries are skipped.
        for (var index = 0; index < conditionalTriggers.Count; index++)
        {
            var t = conditionalTriggers[index];
            
            if (t == null) continue;
            
            // Checks if the trigger is triggered by a specific event or state
            if (CheckIfConditionTriggers(triggerCondition, damageType, t, Managers.HERO.tile))
            {
                // Ignored conditions still let Heal, GainGold and LootObject results through, so
                // these can fire after victory; every passing trigger is only queued here, not
                // run.
                if(!triggerCondition.IgnoreTrigger()
                   || t.trigger == ConditionalTriggerPower.TriggerResult.Heal
                   || t.trigger == ConditionalTriggerPower.TriggerResult.GainGold
                   || t.trigger == ConditionalTriggerPower.TriggerResult.LootObject
                  ) // Whitelisting results which can be triggered during victory state
                {
                    var trigger = new QueuedTriggerPower();
                    // The hero is the queued trigger's target entity.
                    trigger.InitializeQueuedTrigger(t, (IDamageableEntity)Managers.HERO);
                    Managers.U.queuedTriggers.Add(trigger);
                }
            }
        }
        // The queue is started once, after the whole list has been scanned, so all triggers of one
        // event are queued before any of them runs.
        Managers.U.TryStartQueuedTriggers();
    } 
    
    public static void TriggerOnKillEnemyForRevivedEnemyOnTile(Tile target)
    {
        if (Managers.S.currentRun.conditionalTriggers == null)
            return;
        
        var conditionalTriggers = Managers.S.currentRun.conditionalTriggers;
        
        if (conditionalTriggers == null) return;
        
        // Triggers with any other condition pass the first test below but then fail
        // CheckIfConditionTriggers, which requires OnKillEnemy, so only OnKillEnemy triggers with
        // triggerOnRevivedEnemies are queued. No damage types are passed, so the damage type check
        // is skipped.
        for (var index = 0; index < conditionalTriggers.Count; index++)
        {
            var t = conditionalTriggers[index];
            
            if (t == null) continue;
            
            // Reset effect that were "Already Killed" check
            // Reapply effect that should be reapplied on certain conditions
            if (t.triggerCondition != ConditionalTriggerPower.TriggerCondition.OnKillEnemy
                || t.triggerOnRevivedEnemies)
            {
                // Checks if the trigger is triggered by a specific event or state
                if (CheckIfConditionTriggers(ConditionalTriggerPower.TriggerCondition.OnKillEnemy, null, t, target))
                {
                    if(!ConditionalTriggerPower.TriggerCondition.OnKillEnemy.IgnoreTrigger()
                       || t.trigger == ConditionalTriggerPower.TriggerResult.Heal
                       || t.trigger == ConditionalTriggerPower.TriggerResult.GainGold
                       || t.trigger == ConditionalTriggerPower.TriggerResult.LootObject
                      ) // Whitelisting results which can be triggered during victory state
                    {
                        var trigger = new QueuedTriggerPower();
                        // Queued on the kill tile rather than on an entity.
                        trigger.InitializeQueuedTrigger(t, target);
                        Managers.U.queuedTriggers.Add(trigger);
                    }
                }
            }
        }
        Managers.U.TryStartQueuedTriggers();
    } 
    
    // Unified method to trigger a conditional effect when the effect needs to be computed with a target entity
    public static void TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition triggerCondition, Tile target, List<string> damageType = null)
    {
        // Same scan as TriggerConditionalTriggers, but it checks and queues each trigger against
        // the given tile.
        if (Managers.S.currentRun.conditionalTriggers == null)
            return;
        
        var conditionalTriggers = Managers.S.currentRun.conditionalTriggers;
        
        if (conditionalTriggers == null) return;

        for (var index = 0; index < conditionalTriggers.Count; index++)
        {
            var t = conditionalTriggers[index];
            
            if (t == null) continue;
            
            // Checks if the trigger is triggered by a specific event or state
            if (CheckIfConditionTriggers(triggerCondition, damageType, t, target))
            {
                if(!triggerCondition.IgnoreTrigger()
                   || t.trigger == ConditionalTriggerPower.TriggerResult.Heal
                   || t.trigger == ConditionalTriggerPower.TriggerResult.GainGold
                   || t.trigger == ConditionalTriggerPower.TriggerResult.LootObject
                   ) // Whitelisting results which can be triggered during victory state
                {
                    var trigger = new QueuedTriggerPower();
                    trigger.InitializeQueuedTrigger(t, target);
                    Managers.U.queuedTriggers.Add(trigger);
                }
            }
        }
        Managers.U.TryStartQueuedTriggers();
    }
    
    // Unified method to trigger a conditional effect when the effect needs to be computed with a target entity
    public static void TriggerConditionalTriggersWithTarget(ConditionalTriggerPower.TriggerCondition triggerCondition, IDamageableEntity target, List<string> damageType = null, int triggerParameter = -1)
    {
        if (Managers.S.currentRun.conditionalTriggers == null)
            return;
        
        var conditionalTriggers = Managers.S.currentRun.conditionalTriggers;
        
        if (conditionalTriggers == null) return;
        
        // The tile is read once, before the loop; a null target gives a null tile to the checks.
        var targetTile = target?.GetTile();

        for (var index = 0; index < conditionalTriggers.Count; index++)
        {
            var t = conditionalTriggers[index];
            
            if (t == null) continue;
            
            // Checks if the trigger is triggered by a specific event or state
            if (CheckIfConditionTriggers(triggerCondition, damageType, t, targetTile, triggerParameter))
            {
                if(!triggerCondition.IgnoreTrigger()
                   || t.trigger == ConditionalTriggerPower.TriggerResult.Heal
                   || t.trigger == ConditionalTriggerPower.TriggerResult.GainGold
                   || t.trigger == ConditionalTriggerPower.TriggerResult.LootObject
                  ) // Whitelisting results which can be triggered during victory state
                {
                    var trigger = new QueuedTriggerPower();
                    
                    // Needed because it is called by after attack trigger where target might be destroyed
                    if (target != null) trigger.InitializeQueuedTrigger(t, target);
                    else trigger.InitializeQueuedTrigger(t, Managers.HERO.tile);
                    
                    Managers.U.queuedTriggers.Add(trigger);
                }
            }
        }
        Managers.U.TryStartQueuedTriggers();
    }

    // Unified method to trigger a conditional effect when the effect needs to be computed with a target entity
    // (Can be overloaded to filter triggers in cache to only get triggers triggering on OnAttackSuccess/AfterAttackSuccess)
    public static List<ConditionalTriggerPower> CacheConditionalTriggerResult(ConditionalTriggerPower.TriggerCondition triggerCondition, IDamageableEntity target, List<string> damageType = null)
    {
        // Returns an empty list, never null, when the run has no triggers.
        var cachedTriggers = new List<ConditionalTriggerPower>();
        
        if (Managers.S.currentRun.conditionalTriggers == null)
            return cachedTriggers;
        
        var conditionalTriggers = Managers.S.currentRun.conditionalTriggers;

        for (var index = 0; index < conditionalTriggers.Count; index++)
        {
            var t = conditionalTriggers[index];
            
            if (t == null) continue;
            
            // Get other parameters for check
            var targetTile = target?.GetTile();
            // Only the condition check is applied here; the victory whitelist is applied later by
            // ComputeTriggerPowerOnTile when the list is replayed.
            if (CheckIfConditionTriggers(triggerCondition, damageType, t, targetTile))
            {
                
                cachedTriggers.Add(t);
            }
        }

        return cachedTriggers;
    }
    
    // Method to efficiently compute conditional attack preview
    public static List<Attack.EntityHit> PreviewDamagesConditionalTrigger(ConditionalTriggerPower.TriggerCondition triggerCondition, out bool anyTrigger, IDamageableEntity target, List<string> damageType = null)
    {
        // anyTrigger reports whether any trigger passed, whatever its result type, while only
        // DealDamage triggers add hits.
        anyTrigger = false;
        
        // A run with no triggers returns null here, not an empty list.
        if (Managers.S.currentRun.conditionalTriggers == null)
            return null;

        var res = new List<Attack.EntityHit>();

        bool hasTrigger = false;
        
        // Checks run in preview mode, so random triggers under a 100% chance never pass, and
        // full-movement checks use the current path's cost.
        Managers.S.currentRun.conditionalTriggers
            .NotNull()
            .Where(t => CheckIfConditionTriggers(triggerCondition, damageType, t, target?.GetTile(), -1,  true))
            .ForEach(power =>
            {
                hasTrigger = true;
                
                if (power.trigger == ConditionalTriggerPower.TriggerResult.DealDamage)
                {
                    // Only these six effect targets are handled here, and any other value throws;
                    // CoverHit and LineFromHeroToTarget start from a null tile.
                    var targetTile = power.targetParameters.effectTarget switch
                    {
                        EffectTarget.Hero => Managers.HERO.GetTile(),
                        EffectTarget.Enemy => target.GetTile(),
                        EffectTarget.TargetTile => target.GetTile(),
                        EffectTarget.TargetOrCover => target.GetTile(),
                        EffectTarget.CoverHit => null,
                        EffectTarget.LineFromHeroToTarget => null,
                        _ => throw new ArgumentOutOfRangeException()
                    };
                    
                    // Each target tile becomes one previewed hit through ComputePowerTriggerHit;
                    // null hits, from empty tiles or from the hero when ignored, are removed on
                    // return.
                    power.GetAllTargetTilesForTrigger(targetTile).ForEach(t => res.Add(power.ComputePowerTriggerHit(t.damageableEntity)));
                }
            });

        anyTrigger = hasTrigger;
        
        return res.NotNull().ToList();
    }

    public static bool CheckIfConditionTriggers(ConditionalTriggerPower.TriggerCondition triggerCondition, List<string> damageType, ConditionalTriggerPower t, Tile targetTile, int triggerParameter = -1, bool preview = false)
    {
        // A trigger only answers the exact condition it was set for.
        if (t.triggerCondition != triggerCondition)
            return false;
        
        // Parameterized triggers need an exact match; for example, triggerParameter 3 passes only
        // when the third distinct entity is hit.
        if (t.triggerHasParameter && t.triggerParameter != triggerParameter) 
            return false;
        
        // The percent roll is made on every call; in preview a trigger also needs a chance of at
        // least 100, so a 60% trigger never shows in preview.
        if (t.triggerRandomly && !(RandomUtils.PercentChance(t.GetChanceTriggering()) && (!preview || !(t.GetChanceTriggering() < 100))))
            return false;

        // Movement triggers
        switch (t.triggerCondition)
        {
            case ConditionalTriggerPower.TriggerCondition.AfterMove:
            case ConditionalTriggerPower.TriggerCondition.OnMove:
                // For full-movement move triggers, preview requires less than one point left after
                // the current path's cost; outside preview, the stored lastTurnUsedAllMovement
                // must be true.
                if (t.usedAllMovement)
                {
                    if (preview && !(Managers.HERO.moveSpeed.value - Managers.HERO.player.currentPath.Cost(Managers.HERO.ignoreMudSlow)).IsClearlyLowerThan(1))
                        return false;

                    if (!preview && !Managers.HERO.player.lastTurnUsedAllMovement)
                        return false;
                }

                break;
        }
        
        // Check if entity was adjacent when killed
        if (t.triggerCondition == ConditionalTriggerPower.TriggerCondition.OnKillEnemy
            && t.killedEnemyWasAdjacent
            && !Managers.HERO.GetTile().AdjacentTiles().Contains(targetTile))
            return false;
        
        // Check if entity was attacking when killed
        if (t.triggerCondition == ConditionalTriggerPower.TriggerCondition.OnKillEnemy
            && t.killedEnemyWasAttacking
            && (!targetTile || !targetTile.previousUnitValues.wasAttacking))
            return false;
        
        // Check if entity was full life at turn start when killed
        if (t.triggerCondition == ConditionalTriggerPower.TriggerCondition.OnKillEnemy
            && t.killedEnemyWasFullLifeAtTurnStart
            && (!targetTile || !targetTile.previousUnitValues.wasFullLife))
            return false;
        
        // Check if entity was injured at turn start when killed
        if (t.triggerCondition == ConditionalTriggerPower.TriggerCondition.OnKillEnemy
            && t.killedEnemyWasInjuredAtTurnStart
            && (!targetTile || targetTile.previousUnitValues.wasFullLife))
            return false;
        
        // Only check conditional trigger damage type if necessary/possibility
        if (t.triggerRequiresDamageTypeCheck && t.requireSpecificDamageType && damageType != null && !damageType.Contains(t.damageType))
            return false;

        // Every static condition must hold. Each is tested on targetTile when
        // PathfindingUtils.IsFree accepts it, otherwise on the hero's tile.
        if (t.staticConditions.Any(c => !DoesStaticConditionTrigger(c, PathfindingUtils.IsFree(targetTile) ? targetTile : Managers.HERO.tile)))
            return false;
        
        // Triggers flagged requiresConditionCaching read values stored by CacheConditions; the
        // others evaluate their condition live.
        if (t.requiresConditionCaching)
        {
            if (t.triggerRequiresDamageTypeCheck && t.requireAttackCondition && !DoesCachedConditionTrigger(t.condition, t.GetConditionThreshold()))
                return false;
        }
        else
        {
            if (t.triggerRequiresDamageTypeCheck && t.requireAttackCondition && !DoesConditionTrigger(t.condition, t.GetConditionThreshold()))
                return false;
        }

        return true;
    }
    
    public static void ComputeTriggerPowerOnTile(ConditionalTriggerPower conditionalTriggerPower, Tile target)
    {
        // Same victory whitelist as the queueing methods; a blocked trigger still ends its queue
        // slot.
        if (conditionalTriggerPower.triggerCondition.IgnoreTrigger()
            && conditionalTriggerPower.trigger != ConditionalTriggerPower.TriggerResult.Heal
            && conditionalTriggerPower.trigger != ConditionalTriggerPower.TriggerResult.GainGold
            && conditionalTriggerPower.trigger != ConditionalTriggerPower.TriggerResult.LootObject
           )
        {
            Managers.U.CallbackEndQueuedTrigger();
            return;
        }

        // Dispatch order: Enemy with an entity on the tile; then CoverHit when the attack hit
        // cover; then TargetTile, or Enemy with no unit on the tile; then TargetOrCover. Anything
        // else, including CoverHit without cover hits, runs on the hero.
        if (conditionalTriggerPower.targetParameters.effectTarget == EffectTarget.Enemy)
        {
            if (target?.entity != null)
            {
                TriggerConditionalPowerTargetEntity(conditionalTriggerPower, target.entity as IDamageableEntity);
                return;
            }
        }

        if (conditionalTriggerPower.targetParameters.effectTarget == EffectTarget.CoverHit
            && Managers.HERO.attack != null
            && !Managers.HERO.attack.coverHits.IsEmpty())
        {
            TriggerConditionalPowerTargetTile(conditionalTriggerPower, Managers.HERO.attack.coverHits.First().target);
            return;
        }

        // In case of TargetTile and no unit
        if (conditionalTriggerPower.targetParameters.effectTarget == EffectTarget.TargetTile
            || conditionalTriggerPower.targetParameters.effectTarget == EffectTarget.Enemy && target?.unit == null)
        {
            TriggerConditionalPowerTargetTile(conditionalTriggerPower, target);
            return;
        }
        
        if (conditionalTriggerPower.targetParameters.effectTarget == EffectTarget.TargetOrCover)
        {
            // TargetOrCover uses the hero's cachedHitTile, not the given tile.
            TriggerConditionalPowerTargetTile(conditionalTriggerPower, Managers.HERO.cachedHitTile);
            return;
        }

        // Default case, trigger power on player tile
        TriggerConditionalPowerOnSelf(conditionalTriggerPower);
    }

    public static void ComputeTriggerPowerOnDamageable(ConditionalTriggerPower conditionalTriggerPower, IDamageableEntity target)
    {
        // A null power still ends its queue slot, so the queue can move on.
        if (conditionalTriggerPower == null)
        {
            Managers.U.CallbackEndQueuedTrigger();
            return;
        }
        
        if (conditionalTriggerPower.triggerCondition.IgnoreTrigger()
            && conditionalTriggerPower.trigger != ConditionalTriggerPower.TriggerResult.Heal
            && conditionalTriggerPower.trigger != ConditionalTriggerPower.TriggerResult.GainGold
            && conditionalTriggerPower.trigger != ConditionalTriggerPower.TriggerResult.LootObject
           )
        {
            Managers.U.CallbackEndQueuedTrigger();
            return;
        }
        
        // Hero-targeted powers run on the hero even when a target entity was given.
        if(conditionalTriggerPower.targetParameters.effectTarget == EffectTarget.Hero)
        {
            TriggerConditionalPowerOnSelf(conditionalTriggerPower);
            return;
        }
        
        // In case of cover hit and only cover hit was a thing
        if (conditionalTriggerPower.targetParameters.effectTarget == EffectTarget.CoverHit
            && Managers.HERO.attack != null
            && Managers.HERO.attack.coverHits != null
            && !Managers.HERO.attack.coverHits.IsEmpty())
        {
            TriggerConditionalPowerTargetTile(conditionalTriggerPower, Managers.HERO.attack.coverHits.First().target);
            return;
        }
        
        // In case of Random Entity and no entity was provided (because no enemy)
        if (conditionalTriggerPower.targetParameters.effectTarget == EffectTarget.RandomEntity
            && target == null)
        {
            // RandomEntity with no entity given runs on the hero.
            TriggerConditionalPowerOnSelf(conditionalTriggerPower);
            return;
        }
        
        if (conditionalTriggerPower.targetParameters.effectTarget == EffectTarget.TargetOrCover)
        {
            TriggerConditionalPowerTargetTile(conditionalTriggerPower, Managers.HERO.cachedHitTile);
            return;
        }

        // Remaining targets, Enemy included, take the entity path, which ends the slot at once
        // when the target is null or dead.
        TriggerConditionalPowerTargetEntity(conditionalTriggerPower, target);
    }
    
    private static void TriggerLoot(Tile tile, ConditionalTriggerPower power)
    {
        // The last argument is true when the tile cannot take a spawn.
        Managers.B.CreateReward(power.lootEffect.rewardType, tile, power.lootEffect.loot, !tile.CanSpawnSomethingOnIt());
    }

    private static void TriggerExplosion(Tile target)
    {
        if (target == null)
            return; 
        
        // The 'explosion' standby is added before the 0.4 second delay and removed only when every
        // touched unit has left the HURT state.
        Managers.U.AddTurnSequenceStandby("explosion");
        
        Managers.HERO.Wait(0.4f, () =>
        {
            List<Unit> touchedUnits = new List<Unit>();
        
            // Radius 1 or 2 uses the 3-tile FX, 3 the 5-tile, 4 the 7-tile and 5 the 9-tile; any
            // other radius scales the 9-tile FX by radius over 5, so 7 gives 1.4.
            switch (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.ExplosionRadius))
            {
                case 1:
                case 2:
                    Object.Instantiate(Managers.U.powerData.explosionFX_3tiles, target.highPos, Quaternion.identity, Managers.B.VFXHolder);
                    break;
                case 3:
                    Object.Instantiate(Managers.U.powerData.explosionFX_5tiles, target.highPos, Quaternion.identity, Managers.B.VFXHolder);
                    break;
                case 4:
                    Object.Instantiate(Managers.U.powerData.explosionFX_7tiles, target.highPos, Quaternion.identity, Managers.B.VFXHolder);
                    break;
                case 5:
                    Object.Instantiate(Managers.U.powerData.explosionFX_9tiles, target.highPos, Quaternion.identity, Managers.B.VFXHolder);
                    break;
                default:
                    var scale = Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.ExplosionRadius) / 5f;
                    var fx = Object.Instantiate(Managers.U.powerData.explosionFX_9tiles, target.highPos, Quaternion.identity, Managers.B.VFXHolder);
                    fx.transform.localScale = Vector3.one * scale;
                    break;
            }

            // One fire damage of ExplosionDamage with a Power source, built once before the tiles
            // are walked.
            var damage = new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.ExplosionDamage), AttackUtils.DamageSource.Power,
                "fire");
            
            // Square receives the radius minus one, and only tiles holding an entity are
            // processed.
            target.Square(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.ExplosionRadius) - 1).Where(t => t.entity != null).ForEach(t =>
            {
                if (t.unit != null)
                {
                    touchedUnits.Add(t.unit); // Add to list to check if all hit animations were done
                }

                // The hero is recorded in touchedUnits before this check, so the standby also
                // waits on the hero's animation even when explosions skip the hero.
                if (!Managers.U.powerData.explosionsHitPlayer && t.unit == Managers.HERO) return;

                var hit = new Attack.EntityHit(Managers.HERO, t.damageableEntity, Attack.HitResult.Successful, isCrit: false, damage.ToSingletonList());
                Managers.HERO.TryAttackElementImpact(hit);
                
                if (!Managers.U.powerData.explosionsPush) return;

                var direction = TileUtils.GetNormalizedDirectionTo(target, t);
                // Push strength is 1 plus AddPushDistance, along the normalized direction from the
                // explosion centre.
                t.damageableEntity?.PushBy(direction * (1 + Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.AddPushDistance)), true);
            });

            // The condition is polled every 0.1 seconds, and null or dead units count as done.
            Managers.HERO.When(() => touchedUnits.All(u => u == null || u.isDead || u.animState != Unit.AnimState.HURT),
                () => Managers.U.RemoveTurnSequenceStandby("explosion"), 0.1f); // Check every 0.1f if all units received the hit and continue turn
        });
    }

    private static void TriggerLightningBolt(Tile target)
    {
        // No entity on the tile, or the hero's own tile, means no bolt and no standby.
        if (target?.entity == null) return;
        if (target.entity == Managers.HERO) return;
        
        if (Managers.U.powerData.lightningBoltFX != null)
        {
            Object.Instantiate(Managers.U.powerData.lightningBoltFX, target.highPos, Quaternion.identity, Managers.B.VFXHolder);
        }
        
        // The player's turn is held until the bolt's hit resolves; each case below removes this
        // standby.
        Managers.U.AddTurnSequenceStandby("lightningBolt"); //Pause player turn (can't move and attack)
        
        // Thunder damage of LightningBoltDamage, with parchment buffs applied.
        var damage = new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LightningBoltDamage), AttackUtils.DamageSource.Power, "thunder");
        AttackUtils.ApplyParchmentBuffs(damage);
        var hit = new Attack.EntityHit(Managers.HERO, target.damageableEntity, Attack.HitResult.Successful, isCrit: false, damage.ToSingletonList());
        Managers.HERO.TryAttackElementImpact(hit);
        
        switch (target.damageableEntity)
        {
            case Unit targetUnit:
                Managers.HERO.When(() => targetUnit == null || targetUnit.isDead || targetUnit.animState != Unit.AnimState.HURT,
                    () => Managers.U.RemoveTurnSequenceStandby("lightningBolt"), 0.1f); // Check every 0.1f if unit received the hit and continue turn
                break;
            case DestructibleObject _:
                Managers.U.RemoveTurnSequenceStandby("lightningBolt"); // No check, because destructible objects do not play hit anims
                break;
            default:
                Managers.U.RemoveTurnSequenceStandby("lightningBolt"); // No check, because other objects do not play hit anims
                break;
        }
        
        // The bolt's position is taken now, so the chain line still has a start point once the
        // target is gone.
        var lightningPosition = target.highPos + Vector3.up * 0.5f;
        
        // Handle chain lightning, if chainning lightning power is selected
        if (RandomUtils.PercentChance(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LightningBoltChainChance)))
        {
            // A second standby covers the chain's 0.4 second wait; it is removed at the end of the
            // callback whether or not a target was found.
            Managers.U.AddTurnSequenceStandby("chainLightning");
            Managers.HERO.Wait(0.4f, () => // Wait for the bolt to hit first target before initiating chain lightning
            {
                // Chain candidates are living visible enemies plus living damageables whose
                // TileContent is visible; the bolt's own tile and the hero's tile are then
                // removed.
                var targetChain = Managers.U.enemiesActive.Where(e => e != null && e.currentHealth > 0 && e.isVisible).Select(u => (ITargetableEntity)u).Clone();
                    
                targetChain.AddRange(Managers.U.otherDamageableEntities.Where(d => d != null &&  d.GetCurrentHealth() > 0 && (d as TileContent)?.isVisible == true).Select(d => d as ITargetableEntity));
                
                // Remove previous target tile
                targetChain.Remove(e => e.GetTile() == target);
                
                // Remove hero to avoid self damaging
                targetChain.Remove(e => e.GetTile() == Managers.HERO.GetTile());

                if (targetChain.Count > 0)
                {
                    // A random living candidate is picked, and its bolt rolls the chain chance
                    // again, so the chain continues while rolls succeed and candidates remain.
                    var electrifiedTarget = targetChain.Shuffle().Where(e => (e as IDamageableEntity).GetCurrentHealth() > 0).FirstOrDefault(); // Get what should be the first random target case
                    if (electrifiedTarget != null && electrifiedTarget.GetTile() != null) 
                    {
                        // Play chain lightning effect
                        if (Managers.U.powerData.lightningBoltChainingFX != null)
                        {
                            var chainLine = Object.Instantiate(Managers.U.powerData.lightningBoltChainingFX, lightningPosition, Quaternion.identity, Managers.B.VFXHolder).GetComponent<LineRenderer>(); // Player position must be taken because target will be destroyed
                            chainLine.SetPosition(0, lightningPosition);
                            chainLine.SetPosition(1, electrifiedTarget.GetTile().highPos + Vector3.up * 0.5f);

                            // The line FX is destroyed after 0.25 seconds.
                            Managers.HERO.Wait(0.25f, () => // Line FX is mostly cosmetic, destroy it shortly after
                            {
                                Object.Destroy(chainLine.gameObject);
                            });
                        }

                        TriggerLightningBolt(electrifiedTarget.GetTile());
                    }
                }
                Managers.U.RemoveTurnSequenceStandby("chainLightning"); // Turn ending can continue
            });
        }
        
        // Darkness areas on the struck tile are dissipated.
        target.darknessArea?.ForEach(d => d.Dissipate());
    }

    public static List<Tile> GetAllTargetTilesForTrigger(this ConditionalTriggerPower power, Tile target)
    {
        var baseTargetTiles = new List<Tile>();
        
        // The candidate pool holds visible active enemies whose AI exists and is not idle, plus
        // the hero unless ignoreHero, plus other damageables unless ignoreNonUnits; entities that
        // are not TileContent count as visible.
        var targetEntitiesWithUnits = Managers.U.enemiesActive.Where(e => e.isVisible && e.ai?.idle == false).Select(u => (ITargetableEntity)u).Clone();
        
        if(!power.targetParameters.ignoreHero)
            targetEntitiesWithUnits.Add(Managers.HERO);
        
        if(!power.targetParameters.ignoreNonUnits)
            targetEntitiesWithUnits.AddRange(Managers.U.otherDamageableEntities.Where(e => (e as TileContent)?.isVisible ?? true).Select(d => d as ITargetableEntity));

        // For a single-target power with ignoreTargetTile, entities on the given tile leave the
        // pool.
        if (!power.targetParameters.isAOE && power.targetParameters.ignoreTargetTile)
        {
            targetEntitiesWithUnits.Remove(e => e.GetTile() == target);
        }
        
        switch (power.targetParameters.effectTarget)
        {
            case EffectTarget.Hero:
                baseTargetTiles.Add(Managers.HERO.GetTile());
                break;
            case EffectTarget.Enemy:
                if (target != null)
                    baseTargetTiles.Add(target);
                break;
            case EffectTarget.TargetTile:
                if (target != null)
                    baseTargetTiles.Add(target);
                break;
            case EffectTarget.CoverHit:
                if (!Managers.HERO.attack.coverHits.IsEmpty())
                    baseTargetTiles.Add(Managers.HERO.attack.coverHits.First().target);
                break;
            case EffectTarget.TargetOrCover:
                baseTargetTiles.Add(Managers.HERO.cachedHitTile);
                break;
            case EffectTarget.RandomEntity:
                // Random picks take up to randomEntityCount shuffled candidates, and fewer when
                // the pool is smaller.
                targetEntitiesWithUnits.Shuffle().Take(power.targetParameters.randomEntityCount)
                    .ForEach(e => baseTargetTiles.Add(e.GetTile()));
                break;
            case EffectTarget.RandomExposed:
                // Exposed means the candidate has no cover from the hero's tile.
                targetEntitiesWithUnits.Where(e => !e.HasCoverFrom(Managers.HERO.GetTile())).Shuffle()
                    .Take(power.targetParameters.randomEntityCount)
                    .ForEach(e => baseTargetTiles.Add(e.GetTile()));
                break;
            case EffectTarget.AllExposed:
                targetEntitiesWithUnits.Where(e => !e.HasCoverFrom(Managers.HERO.GetTile())).ForEach(e => baseTargetTiles.Add(e.GetTile()));
                break;
            case EffectTarget.All:
                targetEntitiesWithUnits.ForEach(e => baseTargetTiles.Add(e.GetTile()));
                break;
            case EffectTarget.LineFromHeroToTarget:
                baseTargetTiles.AddRange(GeometryUtils.Line(Managers.HERO.tile, target));
                break;
        }

        // Single-target powers return the base tiles minus the target tile when ignoreTargetTile
        // is set and minus the hero tile when ignoreHero is set.
        if (!power.targetParameters.isAOE)
        {
            return baseTargetTiles.Except(t => (power.targetParameters.ignoreTargetTile && t == target) || (power.targetParameters.ignoreHero && t == Managers.HERO.tile)).ToList();
        }

        var tilesToTarget = new List<Tile>();
        
        // AOE powers expand each base tile into its shape and apply the same exclusions;
        // overlapping shapes are appended one after another.
        baseTargetTiles.ForEach(t => tilesToTarget.AddRange(power.GetPowerAOEShape(t)));
            
        return tilesToTarget.Except(t => (power.targetParameters.ignoreTargetTile && t == target) || (power.targetParameters.ignoreHero && t == Managers.HERO.tile)).ToList();
    }
    
    public static List<Tile> GetPowerAOEShape(this ConditionalTriggerPower power, Tile target)
    {
        // Unknown shapes throw.
        switch (power.targetParameters.areaShape)
        {
            case AIBehavior.AOEShape.Diamond:
                return target.Diamond(power.targetParameters.radius);
            case AIBehavior.AOEShape.Circle:
                return target.Circle(power.targetParameters.radius);
            case AIBehavior.AOEShape.Square:
                return target.Square(power.targetParameters.radius);
            case AIBehavior.AOEShape.Cross:
                return target.Cross(power.targetParameters.radius);
            case AIBehavior.AOEShape.X:
                return target.XShape(power.targetParameters.radius);
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private static void TriggerConditionalPowerTargetEntity(this ConditionalTriggerPower power, IDamageableEntity target)
    {
        // A missing or dead target ends the slot at once, except that SpawnHazard and LootObject
        // may still run on a destroyed entity's tile.
        if (target == null ||
            power == null ||
            target.GetCurrentHealth() <= 0 && power.trigger != ConditionalTriggerPower.TriggerResult.SpawnHazard && power.trigger != ConditionalTriggerPower.TriggerResult.LootObject) // Hazard can be spawned after entity destruction)
        {
            Managers.U?.CallbackEndQueuedTrigger();
            return;
        }
        
        // Units take the unit path, which also handles BuffStat; other entities continue here.
        switch (target)
        {
            case Unit unit:
                power.TriggerConditionalPowerTargetUnit(unit);
                return;
        }
        
        power?.OnTrigger?.Invoke();

        // Each result sets how long to wait before the slot ends; a result with no case here, such
        // as BuffStat on an entity that is not a unit, ends it after 0.
        float delay = 0;
        
        var allTargetTiles = power.GetAllTargetTilesForTrigger(target.GetTile());
            
        switch (power.trigger)
        {
            case ConditionalTriggerPower.TriggerResult.DealDamage:
                allTargetTiles?.ComputeAndDealDamage(power);
                delay = 0.5f;
                break;
            case ConditionalTriggerPower.TriggerResult.MoveEntity:
                allTargetTiles?.ConditionalPowerResultMoveEntities(power, target?.GetTile());
                // Move, lightning and explosion results skip the wait when no tiles were found.
                delay = allTargetTiles.IsEmpty() ? 0f : 0.9f;
                break;
            case ConditionalTriggerPower.TriggerResult.SpawnHazard:
                allTargetTiles?.ConditionalPowerResultSpawnHazard(power);
                delay = 0.5f;
                break;
            case ConditionalTriggerPower.TriggerResult.LightningBolt:
                allTargetTiles?.ForEach(TriggerLightningBolt);
                delay = allTargetTiles.IsEmpty() ? 0f : 0.5f;
                break;
            case ConditionalTriggerPower.TriggerResult.Explosion:
                allTargetTiles?.ForEach(TriggerExplosion);
                delay = allTargetTiles.IsEmpty() ? 0f : 0.9f;
                break;
            case ConditionalTriggerPower.TriggerResult.LootObject:
                allTargetTiles?.ForEach(t => TriggerLoot(t, power));
                delay = 0.2f;
                break;
        }
        
        if (power.vfxOnTrigger != null)
        {
            // The position is null when the target has no tile, and Vector3.zero is used in that
            // case.
            Object.Instantiate(power.vfxOnTrigger, target.GetTile()?.highPos + (Vector3.up * power.vfxOnTriggerYOffset) ?? Vector3.zero, Quaternion.identity, Managers.B.VFXHolder);
        }
        
        Managers.HERO?.Wait(delay, Managers.U.CallbackEndQueuedTrigger);
    }

    private static void TriggerConditionalPowerTargetUnit(this ConditionalTriggerPower power, Unit target) 
    {
        float delay = 0;
        
        if (power == null)
        {
            Managers.U.CallbackEndQueuedTrigger();
            return;
        }
        
        power.OnTrigger?.Invoke();

        var allTargetTiles = power.GetAllTargetTilesForTrigger(target.GetTile());
        
        switch (power.trigger)
        {
            case ConditionalTriggerPower.TriggerResult.BuffStat:
                // The power's statBonus list is cloned before any change. A next-attack buff is
                // refused when cannotCumulateNextAttackBuff is set and this power's name is
                // already among the target's next-attack sources; otherwise the name is recorded.
                var buffToApply = power.statBonus.Clone();
                
                // Handles attack buff triggering because they are "stackable" once (triggering if an attack trigger an effect)
                if (buffToApply.Any(s => s.type == StatBonusData.StatType.ATTACK_BUFF))
                {
                    // Cannot cumulate buff
                    if (power.cannotCumulateNextAttackBuff && target.currentNextAttackBuffSources.Contains(power.powerName))
                    {
                        Managers.U.CallbackEndQueuedTrigger();
                        return;
                    }
                    
                    // Add buff source as next attack buff else
                    target.currentNextAttackBuffSources.Add(power.powerName);
                }

                // A variable amount overwrites each modifier's value with GetAmount.
                if (power.useVariableAmountForBuff)
                {
                    buffToApply.ForEach(s => s.modifier.value = power.GetAmount());
                }
                
                // Buffs are applied with the RELIC source type.
                target?.Buff(buffToApply, StatModifier.SourceType.RELIC);

                delay = 0.2f;
                break;
            case ConditionalTriggerPower.TriggerResult.DealDamage:
                allTargetTiles?.ComputeAndDealDamage(power);
                delay = 0.5f;
                break;
            case ConditionalTriggerPower.TriggerResult.MoveEntity:
                allTargetTiles?.ConditionalPowerResultMoveEntities(power, target.GetTile());
                delay = allTargetTiles.IsEmpty() ? 0f : 0.9f;
                break;
            case ConditionalTriggerPower.TriggerResult.SpawnHazard:
                allTargetTiles?.ConditionalPowerResultSpawnHazard(power);
                delay = 0.5f;
                break;
            case ConditionalTriggerPower.TriggerResult.LightningBolt:
                allTargetTiles?.ForEach(TriggerLightningBolt);
                delay = allTargetTiles.IsEmpty() ? 0f : 0.5f;
                break;
            case ConditionalTriggerPower.TriggerResult.Explosion:
                allTargetTiles?.ForEach(TriggerExplosion);
                delay = allTargetTiles.IsEmpty() ? 0f :  0.9f;
                break;
            case ConditionalTriggerPower.TriggerResult.LootObject:
                allTargetTiles?.ForEach(t => TriggerLoot(t, power));
                delay = 0.2f;
                break;
        }
        
        if (power.vfxOnTrigger != null && target != null)
        {
            // Unit targets show the FX at their feet.
            Object.Instantiate(power.vfxOnTrigger, target.feet + (Vector3.up * power.vfxOnTriggerYOffset), Quaternion.identity, Managers.B.VFXHolder);
        }
        
        Managers.HERO.Wait(delay, Managers.U.CallbackEndQueuedTrigger);
    }
    
    private static void TriggerConditionalPowerTargetTile(this ConditionalTriggerPower power, Tile target)
    {
        if (target == null || power == null)
        {
            Managers.U.CallbackEndQueuedTrigger();
            return;
        }
        
        // OnTrigger fires before the IgnoreTrigger check, so a blocked trigger still raises it
        // here.
        power?.OnTrigger?.Invoke();
        
        if (power.triggerCondition.IgnoreTrigger()
            && power.trigger != ConditionalTriggerPower.TriggerResult.Heal
            && power.trigger != ConditionalTriggerPower.TriggerResult.GainGold
            && power.trigger != ConditionalTriggerPower.TriggerResult.LootObject
           )
        {
            Managers.U.CallbackEndQueuedTrigger();
            return;
        }
        
        float delay = 0;

        var allTargetTiles = power.GetAllTargetTilesForTrigger(target);
        
        switch (power.trigger)
        {
            case ConditionalTriggerPower.TriggerResult.DestroyCover:
                // Destroying cover is a hit of 99 on the target tile's cover, if there is one.
                target.cover?.TakeHit(99, Managers.HERO);
                delay = 0.4f;
                break;
            case ConditionalTriggerPower.TriggerResult.DealDamage:
                allTargetTiles?.ComputeAndDealDamage(power);
                delay = 0.5f;
                break;
            case ConditionalTriggerPower.TriggerResult.MoveEntity:
                allTargetTiles?.ConditionalPowerResultMoveEntities(power, target);
                delay = allTargetTiles.IsEmpty() ? 0f : 0.9f;
                break;
            case ConditionalTriggerPower.TriggerResult.SpawnHazard:
                allTargetTiles?.ConditionalPowerResultSpawnHazard(power);
                delay = 0.5f;
                break;
            case ConditionalTriggerPower.TriggerResult.LightningBolt:
                allTargetTiles?.ForEach(TriggerLightningBolt);
                delay = allTargetTiles.IsEmpty() ? 0f : 0.5f;
                break;
            case ConditionalTriggerPower.TriggerResult.Explosion:
                allTargetTiles?.ForEach(TriggerExplosion);
                delay = allTargetTiles.IsEmpty() ? 0f : 0.9f;
                break;
            case ConditionalTriggerPower.TriggerResult.LootObject:
                allTargetTiles?.ForEach(t => TriggerLoot(t, power));
                delay = 0.2f;
                break;
        }
        
        if (power.vfxOnTrigger != null)
        {
            Object.Instantiate(power.vfxOnTrigger, target.highPos + (Vector3.up * power.vfxOnTriggerYOffset), Quaternion.identity, Managers.B.VFXHolder);
        }
        
        Managers.HERO.Wait(delay, Managers.U.CallbackEndQueuedTrigger);
    }
    
    private static void TriggerConditionalPowerOnSelf(this ConditionalTriggerPower power)
    {
        // OnTrigger is raised through null-conditionals before the null check below.
        power?.OnTrigger?.Invoke();

        if (power == null)
        {
            Managers.U.CallbackEndQueuedTrigger();
            return;
        }
        
        float delay = 0;

        var allTargetTiles = power.GetAllTargetTilesForTrigger(Managers.HERO.GetTile());
        
        switch (power.trigger)
        {
            case ConditionalTriggerPower.TriggerResult.BuffStat:
                // Same clone and next-attack source rules as the unit path, applied to the hero.
                var buffToApply = power.statBonus.Clone();
 
                // Handles attack buff triggering because they are "stackable" once (triggering if an attack trigger an effect)
                if (buffToApply.Any(s => s.type == StatBonusData.StatType.ATTACK_BUFF))
                {
                    // Cannot cumulate buff
                    if (power.cannotCumulateNextAttackBuff && Managers.HERO.currentNextAttackBuffSources.Contains(power.powerName))
                    {
                        Managers.U.CallbackEndQueuedTrigger();
                        return;
                    }
                    
                    // Add buff source as next attack buff
                    Managers.HERO.currentNextAttackBuffSources.Add(power.powerName);
                }

                // A variable amount sets both damageAmount, rounded, and the modifier value.
                if (power.useVariableAmountForBuff)
                {
                    buffToApply.ForEach(s =>
                    {
                        s.damageAmount = power.GetAmount().Round();
                        s.modifier.value = power.GetAmount();
                    });
                }
                
                Managers.HERO.Buff(buffToApply, StatModifier.SourceType.RELIC);

                // Waits are shorter when no enemies are visible: 0.01 seconds instead of 0.2.
                delay = Managers.U.visibleEnemies.IsEmpty() ? 0.01f : 0.2f;
                break;
            case ConditionalTriggerPower.TriggerResult.Heal:
                Managers.HERO.Heal(power.GetAmount().Round());
                delay = Managers.U.visibleEnemies.IsEmpty() ? 0.01f : 0.2f;
                break;
            case ConditionalTriggerPower.TriggerResult.GainGold:
                Managers.L.AddCoins(power.GetAmount().Round());
                delay = Managers.U.visibleEnemies.IsEmpty() ? 0.01f : 0.2f;
                break;
            case ConditionalTriggerPower.TriggerResult.DealDamage:
                allTargetTiles?.ComputeAndDealDamage(power);
                delay = allTargetTiles.IsEmpty() ? 0f : 0.4f; // If no targets, don't delay trigger end
                break;
            case ConditionalTriggerPower.TriggerResult.PlayAnotherTurn:
                // Playing another turn uses the same path as chain kills, so it also raises
                // currentChain.
                ChainNewTurn();
                delay = Managers.U.visibleEnemies.IsEmpty() ? 0.2f : 0.4f;
                break;
            case ConditionalTriggerPower.TriggerResult.MoveEntity:
                allTargetTiles?.ConditionalPowerResultMoveEntities(power, Managers.HERO.tile);
                delay = allTargetTiles.IsEmpty() ? 0f : 0.8f;
                break;
            case ConditionalTriggerPower.TriggerResult.SpawnHazard:
                allTargetTiles?.ConditionalPowerResultSpawnHazard(power);
                delay = 0.5f;
                break;
            case ConditionalTriggerPower.TriggerResult.LightningBolt:
                allTargetTiles?.ForEach(TriggerLightningBolt);
                delay = allTargetTiles.IsEmpty() ? 0f : 0.5f;
                break;
            case ConditionalTriggerPower.TriggerResult.Explosion:
                allTargetTiles?.ForEach(TriggerExplosion);
                delay = allTargetTiles.IsEmpty() ? 0f : 0.9f;
                break;
            case ConditionalTriggerPower.TriggerResult.LootObject:
                allTargetTiles?.ForEach(t => TriggerLoot(t, power));
                delay = 0.2f;
                break;
        }
        
        if (power.vfxOnTrigger != null)
        {
            Object.Instantiate(power.vfxOnTrigger, Managers.HERO.feet + (Vector3.up * power.vfxOnTriggerYOffset), Quaternion.identity, Managers.B.VFXHolder);
        }
        Managers.HERO.Wait(delay, Managers.U.CallbackEndQueuedTrigger);
    }
    
    public static Attack.EntityHit ComputePowerTriggerHit(this ConditionalTriggerPower power, IDamageableEntity e)
    {
        if (e == null)
            return null;

        // The hero is never a target when ignoreHero is set.
        if (e is Unit {player: not null} && power.targetParameters.ignoreHero) return null;
        
        // Damage is GetAmount rounded, typed with dealDamageType and sourced as Power, with
        // parchment buffs applied.
        var damage = new Attack.EntityHit.Damage(power.GetAmount().Round(), AttackUtils.DamageSource.Power, power.dealDamageType);
        AttackUtils.ApplyParchmentBuffs(damage);
        return new Attack.EntityHit(Managers.HERO, e, Attack.HitResult.Successful, false, damage.ToSingletonList());
    }

    /// <summary>
    /// The tile list is walked once per step: VFX, then damage to entities, then a hit of 1 on each
    /// cover when hitsCover is set, then darkness areas.
    /// </summary>
    private static void ComputeAndDealDamage(this IEnumerable<Tile> tiles, ConditionalTriggerPower power)
    {
        // VFX 
        if (power.vfxOnAffectedTiles != null)
        {
            // Tile VFX are spawned on every tile, with or without an entity.
            tiles.ForEach(t =>
            {
                var tilePosition = t.highPos + (Vector3.up * power.vfxOnAffectedTilesYOffset);
                Object.Instantiate(power.vfxOnAffectedTiles, tilePosition, Quaternion.identity, Managers.B.VFXHolder);
            });
        }
        
        // Entities
        tiles.Select(t => t.entity).NotNull().ForEach(e => ConditionalPowerResultDealsDamage(power, e as IDamageableEntity));
        
        // Covers
        if (power.hitsCover)
            tiles.Select(t => t.cover).NotNull().ForEach(t => t.TakeHit(1, Managers.HERO));
        
        // Darkness areas
        tiles.SelectMany(t => t.darknessArea).NotNull().ForEach(d => d.Dissipate());
    } 
    
    /// <summary>
    /// Single-tile version of the same steps, without the VFX.
    /// </summary>
    private static void ComputeAndDealDamage(this Tile tile, ConditionalTriggerPower power)
    {
        // Entity
        if (tile.entity != null)
        {
            ConditionalPowerResultDealsDamage(power, tile.damageableEntity);
        }
        
        // Cover
        if (power.hitsCover)
            tile.cover?.TakeHit(1, Managers.HERO);
        
        // Darkness areas
        tile.darknessArea?.ForEach(d => d.Dissipate());
    }

    private static void ConditionalPowerResultDealsDamage(ConditionalTriggerPower power, IDamageableEntity e)
    {
        if (e == null)
            return;
        
        // Not attack triggered power can't attack Player (type that are triggered by item or passive with no hit check)
        if (e is Unit {player: not null}) return;
        
        // Each damaged entity adds a 'conditionalPower' standby; a unit releases it once its
        // animation returns to IDLE, and a DestructibleObject releases it at once.
        Managers.U.AddTurnSequenceStandby("conditionalPower"); //Pause player turn (can't move and attack)
        
        // Attack
        var hit = power.ComputePowerTriggerHit(e);
        Managers.HERO.TryAttackElementImpact(hit);
        
        // Visuals
        var vfxPos = e is Unit ? (e as Unit).feet + (Vector3.up * power.vfxOnAffectedEnemiesYOffset) : e.GetTile().highPos + (Vector3.up * power.vfxOnAffectedEnemiesYOffset);
        // VFX sit at a unit's feet or at another entity's tile high position, raised by the
        // affected-enemies offset.
        if (power.vfxOnAffectedEnemies != null) Object.Instantiate(power.vfxOnAffectedEnemies, vfxPos, Quaternion.identity, Managers.B.VFXHolder);
        
        switch (e)
        {
            case Unit targetUnit:
                Managers.HERO.unit.waitingTriggers += 1; //Make sure animations are not skipped because no attack triggered it
                // Allow turn to continue when animation finished playing
                Managers.HERO.When(() => targetUnit == null || targetUnit.isDead || targetUnit.animState == Unit.AnimState.IDLE,
                    () =>
                    {
                        Managers.HERO.unit.waitingTriggers -= 1; //Make sure animations are not skipped because no attack triggered it
                        Managers.U.RemoveTurnSequenceStandby("conditionalPower");
                    }, 0.1f);
                break;
            case DestructibleObject:
                Managers.U.RemoveTurnSequenceStandby("conditionalPower");
                break;
        }
    }

    private static void ConditionalPowerResultSpawnHazard(this List<Tile> tiles, ConditionalTriggerPower power)
    {
        tiles.ForEach(t =>
        {
            // Hazards are parented to the interactibles holder and initialized before activation.
            var hazard = Object.Instantiate(power.hazardEffect.hazardPrefab, t.highPos, Quaternion.identity, Managers.B.interactiblesHolder).GetComponent<Hazard>();
            hazard.Initialize();
            hazard.ActivateHazard();
        });
    }

    private static void ConditionalPowerResultMoveEntities(this List<Tile> tiles, ConditionalTriggerPower power, Tile target)
    {
        tiles.ForEach(t =>
        {
            // VFX 
            if (power.vfxOnAffectedTiles != null)
            {
                var pos = t.highPos + (Vector3.up * power.vfxOnAffectedTilesYOffset);
                Object.Instantiate(power.vfxOnAffectedTiles, pos, Quaternion.identity, Managers.B.VFXHolder);
            }
            
            // Empty tiles still get the VFX above but are not pushed.
            if (t.entity == null) return;
            if (t.entity as Unit == Managers.HERO && power.targetParameters.ignoreHero) return; // Do not allow player to be pushed by push power
            // A unit that is already being pushed is skipped.
            if ((t.entity as Unit)?.beingPushed == true) return;

            // Only cardinal directions are possible, and the push effect is done with a Unit
            var direction = Vector2Int.zero;
            // Move types not listed here leave the direction at zero.
            switch (power.moveEffect.moveEffect)
            {
                case EntityMoveEffect.MoveEffectType.PushFromPlayer: 
                    direction = TileUtils.GetNormalizedDirectionTo(Managers.HERO.GetTile(), t);
                    break;
                case EntityMoveEffect.MoveEffectType.PullToPlayer: 
                    direction = TileUtils.GetNormalizedDirectionTo(t, Managers.HERO.GetTile());
                    break;
                case EntityMoveEffect.MoveEffectType.PushFromAOECenter:
                    direction = TileUtils.GetNormalizedDirectionTo(target, t);
                    break;
                case EntityMoveEffect.MoveEffectType.PullToAOECenter: 
                    direction = TileUtils.GetNormalizedDirectionTo(t, target);
                    break;
            }
            // The distance is the rounded amount plus AddPushDistance, so an amount that rounds to
            // 2 with AddPushDistance 1 pushes 3 tiles; the flag decides whether a blocked move
            // deals damage.
            t.damageableEntity?.PushBy((power.GetAmount().Round() + Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.AddPushDistance))* direction, power.moveEffect.dealDamageIfCannotMove);
        });
    }

    public static bool DoesStaticConditionTrigger(ConditionalTriggerPower.StaticCondition condition, Tile targetHeroTile)
    {
        // Only HasEnemyAdjacent uses the given tile, while the other conditions read hero state;
        // unknown values throw.
        switch (condition)
        {
            case ConditionalTriggerPower.StaticCondition.HasEnemyAdjacent:
                // Adjacent tiles holding an enemy unit count.
                return targetHeroTile.AdjacentTiles().Any(t => t.unit?.isEnemy ?? false);
            case ConditionalTriggerPower.StaticCondition.IsFullLife:
                return Managers.HERO.currentHealth == Managers.HERO.maxHealth;
            case ConditionalTriggerPower.StaticCondition.IsOnDifficultTerrain:
                return Managers.HERO.tile.builder.floor == TileBuilder.Floor.Difficult;
            case ConditionalTriggerPower.StaticCondition.UsedAllMovementLastTurn:
                return Managers.HERO.player.lastTurnUsedAllMovement;
            case ConditionalTriggerPower.StaticCondition.WaitedLastTurn:
                return Managers.HERO.player.lastAction == UnitControllerPlayer.PlayerAction.Skip;
            case ConditionalTriggerPower.StaticCondition.AttackedLastTurn:
                return Managers.HERO.player.lastAction == UnitControllerPlayer.PlayerAction.Attack;
            case ConditionalTriggerPower.StaticCondition.MovedLastTurn:
                return Managers.HERO.player.lastAction == UnitControllerPlayer.PlayerAction.Move;
            default:
                throw new ArgumentOutOfRangeException(nameof(condition), condition, null);
        }
    }
    
    public static bool DoesConditionTrigger(ConditionalEffectPower.EffectCondition condition, int conditionThreshold = -1)
    {
        switch (condition)
        {
            case ConditionalEffectPower.EffectCondition.NoCondition:
                return true;
            case ConditionalEffectPower.EffectCondition.HasEnemyInMelee:
                return Managers.HERO.tile.AdjacentTiles().Any(t => t.unit?.isEnemy ?? false);
            case ConditionalEffectPower.EffectCondition.TargetHasAdjacentEnemy:
                return Managers.HERO.attack?.intendedMainTarget != null &&
                       Managers.HERO.attack.intendedMainTarget.GetTile().AdjacentTiles().Any(t => t.unit?.isEnemy ?? false);
            case ConditionalEffectPower.EffectCondition.IsFullLife:
                return Managers.HERO.currentHealth == Managers.HERO.maxHealth;
            case ConditionalEffectPower.EffectCondition.LowLife:
                // LowLife compares current health to the threshold, so threshold 5 passes at 5 or
                // less.
                return Managers.HERO.currentHealth <= conditionThreshold;
            case ConditionalEffectPower.EffectCondition.AttackFromCover:
                return Managers.HERO.attack?.intendedMainTarget != null && Managers.HERO.HasCoverFrom(Managers.HERO.attack.intendedMainTarget.GetTile());
            case ConditionalEffectPower.EffectCondition.AttackExposedSelf:
                return Managers.HERO.attack?.intendedMainTarget != null && !Managers.HERO.HasCoverFrom(Managers.HERO.attack.intendedMainTarget.GetTile());
            case ConditionalEffectPower.EffectCondition.AttackCoveredEnemy:
                return Managers.HERO.attack?.intendedMainTarget != null && Managers.HERO.attack.intendedMainTarget.GetTile().HasCoverFrom(Managers.HERO.tile);
            case ConditionalEffectPower.EffectCondition.AttackExposedEnemy:
                return Managers.HERO.attack?.intendedMainTarget != null && !Managers.HERO.attack.intendedMainTarget.GetTile().HasCoverFrom(Managers.HERO.tile);
            case ConditionalEffectPower.EffectCondition.UsedAllMovementLastTurn:
                return Managers.HERO.player.lastTurnUsedAllMovement;
            case ConditionalEffectPower.EffectCondition.WaitedLastTurn:
                // Last-turn conditions need more than one turn played, so they never pass on the
                // first turn; DidntAttackLastTurn and UsedAllMovementLastTurn have no such rule.
                return Managers.HERO.player.lastAction == UnitControllerPlayer.PlayerAction.Skip && Managers.HERO.turnsPlayed > 1;
            case ConditionalEffectPower.EffectCondition.AttackedLastTurn:
                return Managers.HERO.player.lastAction == UnitControllerPlayer.PlayerAction.Attack && Managers.HERO.turnsPlayed > 1;
            case ConditionalEffectPower.EffectCondition.DidntAttackLastTurn:
                return Managers.HERO.player.lastAction != UnitControllerPlayer.PlayerAction.Attack;
            case ConditionalEffectPower.EffectCondition.MovedLastTurn:
                return Managers.HERO.player.lastAction == UnitControllerPlayer.PlayerAction.Move && Managers.HERO.turnsPlayed > 1;
            case ConditionalEffectPower.EffectCondition.AttackingFullHealthEnemy:
                return Managers.HERO.attack?.intendedMainTarget != null && (Managers.HERO.attack.intendedMainTarget.GetCurrentHealth() == Managers.HERO.attack.intendedMainTarget.GetMaxHealth());
            case ConditionalEffectPower.EffectCondition.AttackingInjuredEnemy:
                return Managers.HERO.attack?.intendedMainTarget != null && (Managers.HERO.attack.intendedMainTarget.GetCurrentHealth() < Managers.HERO.attack.intendedMainTarget.GetMaxHealth());
            case ConditionalEffectPower.EffectCondition.IsOnDifficultTerrain:
                return Managers.HERO.tile.builder.floor == TileBuilder.Floor.Difficult;
            case ConditionalEffectPower.EffectCondition.MissedAnEnemy:
                return Managers.HERO.missedLastTurn && Managers.HERO.turnsPlayed > 1;
            case ConditionalEffectPower.EffectCondition.DestroyedCoverLastTurn:
                return Managers.HERO.player.killedACoverLastTurn && Managers.HERO.turnsPlayed > 1;
            case ConditionalEffectPower.EffectCondition.EnemyMissedLastTurn:
                return Managers.HERO.player.enemyMissedLastTurn && Managers.HERO.turnsPlayed > 1;
            case ConditionalEffectPower.EffectCondition.TargetIsAligned:
                return Managers.HERO.attack?.intendedMainTarget != null && Managers.HERO.attack.intendedMainTarget.GetTile().IsAligned(Managers.HERO.GetTile());
            case ConditionalEffectPower.EffectCondition.TargetIsDiagonallyAligned:
                return Managers.HERO.attack?.intendedMainTarget != null && Managers.HERO.attack.intendedMainTarget.GetTile().IsDiagonallyAligned(Managers.HERO.GetTile());
            case ConditionalEffectPower.EffectCondition.TargetIsFar:
                // Distances are compared squared, so threshold 3 needs a squared distance of at
                // least 9.
                return Managers.HERO.attack?.intendedMainTarget != null && Managers.HERO.GetTile().SqrDistanceTo(Managers.HERO.attack.intendedMainTarget.GetTile()) >= conditionThreshold * conditionThreshold;
            case ConditionalEffectPower.EffectCondition.TargetIsClose:
                return Managers.HERO.attack?.intendedMainTarget != null && Managers.HERO.GetTile().SqrDistanceTo(Managers.HERO.attack.intendedMainTarget.GetTile()) <= conditionThreshold * conditionThreshold;
            case ConditionalEffectPower.EffectCondition.TargetIsAdjacent:
                return Managers.HERO.attack?.intendedMainTarget != null && Managers.HERO.GetTile().AdjacentTiles().Contains(Managers.HERO.attack.intendedMainTarget.GetTile());
            case ConditionalEffectPower.EffectCondition.TargetBelowHealthPercentThreshold:
                // Health percent check: with max health 12 and threshold 50, the condition passes
                // at 6 or less.
                return Managers.HERO.attack?.intendedMainTarget != null && Managers.HERO.attack.intendedMainTarget.GetCurrentHealth() <= Managers.HERO.attack.intendedMainTarget.GetMaxHealth() * conditionThreshold / 100f;
            case ConditionalEffectPower.EffectCondition.TargetEnemyIsAttacking:
                return Managers.HERO.attack?.intendedMainTarget is Unit {ai: {nextTurnAction: UnitControllerAI.Action.Attack, playNextTurn: true}};
            case ConditionalEffectPower.EffectCondition.HeroIsEvasive:
                return Managers.HERO.evasive;
            case ConditionalEffectPower.EffectCondition.HeroHasBullsEye:
                return Managers.HERO.bullsEye || Managers.HERO.attack?.bullsEyePrecisionBonus > 0;
            case ConditionalEffectPower.EffectCondition.HeroHasIceShield:
                return Managers.HERO.isIceShielded && Managers.HERO.isProtected;
            case ConditionalEffectPower.EffectCondition.TargetIsFrozen:
                return Managers.HERO.attack?.intendedMainTarget is Unit {ai: {currentlyStunned: true}};
            case ConditionalEffectPower.EffectCondition.FirstAttacksOfCombat:
                // Threshold 2 passes for the first two attacks of the combat, at counts 0 and 1.
                return Managers.HERO.attackCountThisCombat < conditionThreshold;
            case ConditionalEffectPower.EffectCondition.FirstTurnsOfCombat:
                return Managers.HERO.turnsPlayed <= conditionThreshold;
            case ConditionalEffectPower.EffectCondition.DamageEnemyCount:
                return Managers.U.CountDamagedEnemies() >= conditionThreshold;
            // Conditions not listed here pass.
            default:
                return true;
        }
    }
    
    public static bool DoesCachedConditionTrigger(ConditionalEffectPower.EffectCondition condition, int conditionThreshold = -1)
    {
        // A missing or empty cache fails every cached condition.
        if (Managers.HERO?.player?.cachedAttackConditions == null || Managers.HERO.player.cachedAttackConditions.IsEmpty())
            return false;
        
        if (Managers.HERO.player.cachedAttackConditions.TryGetValue(condition, out var cachedValue))
        {
            // Threshold conditions compare the stored raw value the same way DoesConditionTrigger
            // does; TargetIsFar with a stored squared distance of 10 and threshold 3 passes, since
            // 10 ≥ 9.
            if(condition == ConditionalEffectPower.EffectCondition.TargetIsFar)
            {
                return cachedValue >= conditionThreshold * conditionThreshold;
            }
            
            if(condition == ConditionalEffectPower.EffectCondition.TargetIsClose)
            {
                return cachedValue <= conditionThreshold * conditionThreshold;
            }
            
            if(condition == ConditionalEffectPower.EffectCondition.TargetBelowHealthPercentThreshold)
            {
                return cachedValue <= conditionThreshold;
            }
            
            if(condition == ConditionalEffectPower.EffectCondition.LowLife)
            {
                return cachedValue <= conditionThreshold;
            }
            if(condition == ConditionalEffectPower.EffectCondition.FirstAttacksOfCombat)
            {
                return cachedValue < conditionThreshold;
            }
            if(condition == ConditionalEffectPower.EffectCondition.FirstTurnsOfCombat)
            {
                return cachedValue <= conditionThreshold;
            }
            if(condition == ConditionalEffectPower.EffectCondition.DamageEnemyCount)
            {
                return cachedValue >= conditionThreshold;
            }

            // Boolean conditions were stored as 1 or 0.
            return cachedValue > 0;
        }
        
        // A condition missing from the cache logs a warning and fails.
        Debug.LogWarning("Can't find " + condition + " condition in cached data, check if it is correctly implemented");
        return false;
    }
    
    public static void CacheConditions()
    {
        var linkedUnit = Managers.HERO.player;
        if (linkedUnit.cachedAttackConditions == null)
            linkedUnit.cachedAttackConditions = new Dictionary<ConditionalEffectPower.EffectCondition, int>();
        
        // The cache is cleared before refilling, since Dictionary.Add throws on a key already
        // present.
        Managers.HERO.player.cachedAttackConditions.Clear();
        
        // Conditions are cached as int (1 for true, 0 for false, or the raw value for threshold conditions)
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.NoCondition, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.NoCondition) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.HasEnemyInMelee, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.HasEnemyInMelee) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.IsFullLife, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.IsFullLife) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.AttackFromCover, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.AttackFromCover) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.AttackExposedSelf, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.AttackExposedSelf) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.AttackCoveredEnemy, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.AttackCoveredEnemy) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.AttackExposedEnemy, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.AttackExposedEnemy) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.UsedAllMovementLastTurn, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.UsedAllMovementLastTurn) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.WaitedLastTurn, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.WaitedLastTurn) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.AttackedLastTurn, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.AttackedLastTurn) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.DidntAttackLastTurn, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.DidntAttackLastTurn) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.MovedLastTurn, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.MovedLastTurn) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.AttackingFullHealthEnemy, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.AttackingFullHealthEnemy) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.AttackingInjuredEnemy, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.AttackingInjuredEnemy) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.IsOnDifficultTerrain, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.IsOnDifficultTerrain) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.MissedAnEnemy, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.MissedAnEnemy) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.DestroyedCoverLastTurn, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.DestroyedCoverLastTurn) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.EnemyMissedLastTurn, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.EnemyMissedLastTurn) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.TargetIsAligned, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.TargetIsAligned) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.TargetIsDiagonallyAligned, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.TargetIsDiagonallyAligned) ? 1 : 0);
        // Squared distance is rounded down, so 10.6 is stored as 10. These lines read
        // intendedMainTarget without a null test, so the hero's attack must have one when
        // CacheConditions runs.
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.TargetIsFar, (Managers.HERO.GetTile().SqrDistanceTo(Managers.HERO.attack.intendedMainTarget.GetTile()).RoundDown()));
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.TargetIsClose, (Managers.HERO.GetTile().SqrDistanceTo(Managers.HERO.attack.intendedMainTarget.GetTile()).RoundDown()));
        // Health is stored as a rounded-down percent: 7 of 12 is 58.3, stored as 58.
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.TargetBelowHealthPercentThreshold, (Managers.HERO.attack.intendedMainTarget.GetCurrentHealth() * 100f / Managers.HERO.attack.intendedMainTarget.GetMaxHealth()).RoundDown());
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.FirstAttacksOfCombat, (Managers.HERO.attackCountThisCombat));
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.FirstTurnsOfCombat, (Managers.HERO.turnsPlayed));
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.DamageEnemyCount, (Managers.U.CountDamagedEnemies()));
        // LowLife stores the current health, which is compared to the threshold later.
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.LowLife, Managers.HERO.currentHealth);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.TargetEnemyIsAttacking, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.TargetEnemyIsAttacking) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.HeroIsEvasive, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.HeroIsEvasive) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.HeroHasIceShield, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.HeroHasIceShield) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.HeroHasBullsEye, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.HeroHasBullsEye) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.TargetIsFrozen, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.TargetIsFrozen) ? 1 : 0);
        Managers.HERO.player.cachedAttackConditions.Add(ConditionalEffectPower.EffectCondition.TargetHasAdjacentEnemy, DoesConditionTrigger(ConditionalEffectPower.EffectCondition.TargetHasAdjacentEnemy) ? 1 : 0);
    }
    
    public static int ApplyMultipleAttackBuff()
    {
        // Starts at one attack and adds one for each MultipleHit bonus whose condition holds, so
        // two passing bonuses give 3.
        var currAttackCount = 1;
        
        Managers.S.currentRun.conditionalBonus.ForEach(b =>
        {
            if (b.bonusType == ConditionalEffectPower.EffectBonus.MultipleHit && DoesConditionTrigger(b.condition, b.GetConditionThreshold()))
            {
                currAttackCount++;
            }
        });
        
        return currAttackCount;
    }
    
    public static void ApplyConditionalMovementBuff()
    {
        // Reset first, so the flag reflects only the bonuses that pass now.
        Managers.HERO.ignoreMudSlow = false;
        
        Managers.S.currentRun.conditionalBonus.ForEach(b =>
        {
            if (b.bonusType == ConditionalEffectPower.EffectBonus.IgnoreMudCost && DoesConditionTrigger(b.condition, b.GetConditionThreshold()))
            {
                Managers.HERO.ignoreMudSlow = true;
            }
        });
    }
    
    public static int ApplyConditionalPrecisionBuff()
    {
        var precisionBuff = 0f;

        Managers.S.currentRun.conditionalBonus.ForEach(b =>
        {
            if (b.bonusType == ConditionalEffectPower.EffectBonus.Precision && DoesConditionTrigger(b.condition, b.GetConditionThreshold()))
            {
                // Each amount is rounded before summing; bullsEyePrecisionBuff is then added and
                // the total rounded again.
                precisionBuff += b.GetAmount().Round();
            }
        });

        precisionBuff += Managers.HERO.bullsEyePrecisionBuff;

        return precisionBuff.Round();
    }

    public static int ApplyConditionalCriticsChanceBuff()
    {
        var critChanceBuff = 0f;

        Managers.S.currentRun.conditionalBonus.ForEach(b =>
        {
            if (b.bonusType == ConditionalEffectPower.EffectBonus.CriticsChance && DoesConditionTrigger(b.condition, b.GetConditionThreshold()))
            {
                critChanceBuff += b.GetAmount().Round();
            }
        });

        return critChanceBuff.Round();
    }

    public static void ApplyConditionalDamageBuff(List<Attack.EntityHit.Damage> list)
    {
        Managers.S.currentRun.conditionalBonus.ForEach(b =>
        {
            if (b.bonusType == ConditionalEffectPower.EffectBonus.Damage && DoesConditionTrigger(b.condition, b.GetConditionThreshold()))
            {
                // Each passing Damage bonus adds its own Power damage entry of its damage type.
                list.Add(new Attack.EntityHit.Damage(b.GetAmount().Round(), AttackUtils.DamageSource.Power, b.damageType));
            }
        });
    }

    public static void ApplyConditionalDamageMultiplier(List<Attack.EntityHit.Damage> list)
    {
        Managers.S.currentRun.conditionalBonus.ForEach(b =>
        {
            if (b.bonusType == ConditionalEffectPower.EffectBonus.DamageMultiplier && DoesConditionTrigger(b.condition, b.GetConditionThreshold()))
            {
                // Multipliers add (amount - 1) to each damage's mult, so 1.5 and 1.2 together add
                // 0.7, not the 0.8 a product would give.
                list.ForEach(d => d.mult += b.GetAmount() - 1);
            }
        });
    }

    public static void ApplyConditionalStatusEffectBuff(Attack.EntityHit hit)
    {
        Managers.S.currentRun.conditionalBonus.ForEach(b =>
        {
            // STUN status bonuses set willStunOnHit, and a second pass sets willOneShotCover for
            // OneShotCover bonuses.
            if (b.bonusType == ConditionalEffectPower.EffectBonus.StatusEffect && b.status == StatBonusData.StatusType.STUN
                && DoesConditionTrigger(b.condition, b.GetConditionThreshold()))
            {
                hit.willStunOnHit = true;
            }
        });
        
        Managers.S.currentRun.conditionalBonus.ForEach(b =>
        {
            if (b.bonusType == ConditionalEffectPower.EffectBonus.OneShotCover && DoesConditionTrigger(b.condition, b.GetConditionThreshold()))
            {
                hit.willOneShotCover = true;
            }
        });
    }

    public static void StartIconPreviewMove()
    {
        // Each move or after-move trigger is tested in preview mode at the path's destination
        // against both conditions, and only the condition it was set for can pass.
        Managers.S.currentRun.conditionalTriggers.NotNull().Where(t =>
            (t.triggerCondition == ConditionalTriggerPower.TriggerCondition.AfterMove || t.triggerCondition == ConditionalTriggerPower.TriggerCondition.OnMove)
            && (CheckIfConditionTriggers(ConditionalTriggerPower.TriggerCondition.OnMove, null, t, Managers.HERO.player.currentPath.Destination(), -1, true)
            || CheckIfConditionTriggers(ConditionalTriggerPower.TriggerCondition.AfterMove, null, t, Managers.HERO.player.currentPath.Destination(), -1, true))).ForEach(power =>
        {
            power?.OnStartPreview?.Invoke();
        });
    }

    public static void StartIconPreviewAttack(ITargetableEntity target, List<string> damageType = null)
    {
        Managers.UI.hUD.OnPowerIconsStartAttackPreview.Invoke();
        
        // Attack-related triggers are tested in preview mode against the target's tile; those that
        // pass raise OnStartPreview, and all others raise OnStartPreviewNoTrigger.
        var previewTrigger = Managers.S.currentRun.conditionalTriggers.NotNull().Where(t =>
            (t.triggerCondition == ConditionalTriggerPower.TriggerCondition.AfterAttackTry
             || t.triggerCondition == ConditionalTriggerPower.TriggerCondition.OnAttackTry
             || t.triggerCondition == ConditionalTriggerPower.TriggerCondition.AfterAttackSuccess
             || t.triggerCondition == ConditionalTriggerPower.TriggerCondition.AfterElementTouch
             || t.triggerCondition == ConditionalTriggerPower.TriggerCondition.OnAttackSuccess
             || t.triggerCondition == ConditionalTriggerPower.TriggerCondition.OnElementDamage
             || t.triggerCondition == ConditionalTriggerPower.TriggerCondition.OnElementTouch)
            && (CheckIfConditionTriggers(t.triggerCondition, damageType, t, target?.GetTile(), -1, true)));
        
        previewTrigger.ForEach(power => { power?.OnStartPreview?.Invoke(); });
        
        Managers.S.currentRun.conditionalTriggers.Except(previewTrigger).ForEach(p => { p?.OnStartPreviewNoTrigger?.Invoke(); });

        // Conditional bonuses are split the same way, using their live conditions.
        var previewBonus = Managers.S.currentRun.conditionalBonus.NotNull().Where(b => DoesConditionTrigger(b.condition, b.GetConditionThreshold()));
        previewBonus.ForEach(power => { power?.OnStartPreview?.Invoke(); });
        
        Managers.S.currentRun.conditionalBonus.Except(previewBonus).ForEach(p => { p?.OnStartPreviewNoTrigger?.Invoke(); });
    }

    public static void StartIconPreviewWait()
    {
        // Wait triggers are checked in preview mode on the hero's tile.
        Managers.S.currentRun.conditionalTriggers.NotNull().Where(t =>
                (t.triggerCondition == ConditionalTriggerPower.TriggerCondition.OnWait)
                && (CheckIfConditionTriggers(ConditionalTriggerPower.TriggerCondition.OnWait, null, t, Managers.HERO?.GetTile(), -1, true)))
            .ForEach(power => { power?.OnStartPreview?.Invoke(); });
    }
    
    public static void StopIconPreview()
    {
        // Null-conditionals let this run when no HUD or no run exists.
        Managers.UI?.hUD?.OnPowerIconsStopPreview.Invoke();
        Managers.S.currentRun?.conditionalTriggers?.ForEach(power => { power?.OnStopPreview?.Invoke(); });
        Managers.S.currentRun?.conditionalBonus?.ForEach(power => { power?.OnStopPreview?.Invoke(); });
    }
    #endregion
    #endregion
}
