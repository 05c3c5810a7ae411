/*
 * Builds and resolves attacks. UpdateHits walks each attack line and collects entity and cover
 * hits through AddHit, AddEntityHit and AddCoverHit. Each new entity hit gets its result from
 * GetResult, which compares the attack's roll against precision reduced step by step by cover,
 * distance, darkness and evasion. GetDamages assembles a hit's damage entries from base damage,
 * queued buffs and hero powers, then applies crit, parchment buffs and resistances.
 * DamagePreviewString turns those entries into display text. State is shared through the Attack
 * (entityHits, coverHits, rng, isCrit, displayedPrecision) and through the Managers singletons
 * (run stats, settings, cheats).
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Renrovio;
using Renrovio.CoolUtils;

public static class AttackUtils {
    /// <summary>
    /// Tags each damage entry with its origin; DamageHitsIfNotPhysicallyOnTile looks for Bleed and
    /// LinkMark. Cheat is pinned to 100, apart from the others, which run 0 to 5.
    /// </summary>
    public enum DamageSource {
        BaseAttack,
        Power,
        LinkMark,
        Bleed,
        Hazard,
        Push,
        Cheat = 100
    }
    
    #region METHODS
    #region MAIN
    /// <summary>
    /// Builds the hits: Target hits each destination tile; All, First and Last walk the attack line
    /// to each destination and hit every tile on it, its first or its last hittable entity. Units
    /// of the attacker's team are hit only with friendlyFire, the attacker only if its attack data
    /// canDamageThemself. Hits already built are kept. preview is true while the hero aims: the
    /// hero's crit is rolled then; the real attack (false) may spend the last chance shield.
    /// </summary>
    public static void UpdateHits(this Attack a, bool preview = true) {
        // A non-preview call keeps whatever isCrit was last rolled. This matters because
        // AddEntityHit passes a.isCrit into each hit as it is created, so the crit must be set
        // before any hit is built.
        if (preview) a.isCrit = a.ComputeHeroCrit();
        // Tiles holding no Unit always pass. The attacker passes only when its attack data says
        // canDamageThemself, and a null currentAttackData makes the check false. Any other unit
        // passes if friendlyFire is on or it is on another team.
        bool CanHit(Tile t) => t.entity is not Unit u || (u == a.attacker
            ? a.attacker.currentAttackData?.canDamageThemself == true
            : a.friendlyFire || u.data.team != a.attacker.data.team);
        // Rebuilt on every call so it matches the current destinations. entityHits and coverHits
        // are not cleared, and their duplicate checks keep repeat calls from adding the same
        // target twice.
        a.darknessTouched = new List<DarknessArea>();
        foreach (Tile destination in a.destinations) {
            // The line is computed from the source to this destination, and First and Last choose
            // among its damageable, hittable tiles. Target ignores the line and uses the
            // destination itself. The default (All) uses every line tile, including empty ones,
            // which AddHit then sorts into entity and cover hits.
            List<Tile> line = a.source.ComputeAttackLine(destination, a.attacker);
            List<Tile> targets = line.Where(t => t.damageableEntity != null && CanHit(t)).ToList();
            List<Tile> hitTiles = a.losBehavior switch {
                Attack.LOSBehavior.Target => destination.ToSingletonList(),
                Attack.LOSBehavior.First => targets.Take(1).ToList(),
                Attack.LOSBehavior.Last => targets.TakeLast(1).ToList(),
                _ => line
            };
            // CanHit runs again because the Target and All branches were not filtered. For
            // darkness, an empty hitTiles gives IndexOf(null) = -1, so Take(0) adds nothing. With
            // line [A,B,C,D] and C as the last hit, index 2 takes A, B and C.
            foreach (Tile t in hitTiles.Where(CanHit))
                a.AddHit(t);
            // Darkness is touched on the line up to the farthest tile hit.
            a.darknessTouched.AddRange(line.Take(line.IndexOf(hitTiles.LastOrDefault()) + 1)
                .SelectMany(t => t.darknessArea).Where(d => !d.isDissipated));
        }
        // Must come before LastChanceShield, which reads displayedPrecision to decide whether the
        // shield may trigger.
        a.displayedPrecision = a.GetDisplayedPrecision(a.intendedMainTarget as ITargetableEntity, a.projectileDestination);
        // Only the real attack may spend the shield, because it rewrites hit results and sets a
        // run-wide flag.
        if (!preview) a.LastChanceShield(a.intendedMainTarget);
        // Picked after the shield, so hits turned to Dodged no longer count as successful.
        a.mainTarget = a.GetMainTarget();
        a.ComputeSuccessful();
    }
    
    /// <summary>
    /// An attack that only spawns hazards records no hits at all. A single tile can yield both an
    /// entity hit and a cover hit.
    /// </summary>
    public static void AddHit(this Attack a, Tile tile) {
        if (a.attackOnlySpawnsHazard) return;
        
        if (tile.entity != null)
            AddEntityHit(a, tile.entity);
        
        if (tile.isCover)
            AddCoverHit(a, tile);
    }
    
    /// <summary>
    /// Only damageable entities are hit, and each at most once; a repeat target keeps its first
    /// result. The result is rolled once, when the hit is added. A Blocked hit also hits the tile
    /// that gives the target cover from the source, linked to this hit.
    /// </summary>
    public static void AddEntityHit(this Attack a, ITargetableEntity target) {
        if (target is not IDamageableEntity damageable) return;
        if (a.entityHits.Any(uh => uh.target == damageable)) return;
        
        Attack.HitResult res = a.GetResult(damageable);
        
        Attack.EntityHit newHit = new(a.attacker, damageable, res, a.isCrit);
        
        a.entityHits.Add(newHit);
        
        if (res == Attack.HitResult.Blocked)
            AddCoverHit(a, target.GetTile().ComputeCoverFrom(a.source), intendedTargetHit: newHit);
    }
    
    /// <summary>
    /// One cover hit per tile: the first one added wins, so a later blocked hit behind the same
    /// cover does not replace its intendedTargetHit. The last argument is 999 when the linked hit
    /// willOneShotCover, otherwise 1.
    /// </summary>
    public static void AddCoverHit(this Attack a, Tile target, Attack.EntityHit intendedTargetHit = null) {
        if (a.coverHits.Any(ch => ch.target == target)) return;
        
        a.coverHits.Add(new Attack.CoverHit(a.attacker, target, intendedTargetHit, 
                                            intendedTargetHit != null && intendedTargetHit.willOneShotCover ? 999 : 1));
    }
    
    /// <summary>
    /// Every check must pass: assisted aim is on, the target is an allied Unit, displayed precision
    /// is under 100, and the shield is unused this run. Then, if successful hits would deal at
    /// least the target's current health (for example 5 health against hits of 3 and 2), each hit
    /// on it becomes Dodged and the shield is spent.
    /// </summary>
    public static void LastChanceShield(this Attack a, IDamageableEntity target) {
        if (!Managers.S.settingSave.gameplay.assistedAim) return;
        
        if (target == null) return;
        
        if ((target as Unit)?.isAlly != true) return;
        
        if (a.displayedPrecision >= 100) return;
        
        if (Managers.S.currentRun.usedLastChanceShield) return;
        
        if (target.GetCurrentHealth() <= GetDamageTotalOnTarget(a.entityHits, target, false)) {
            a.entityHits.Where(h => h.target == target).ForEach(h => h.result = Attack.HitResult.Dodged);
            Managers.S.currentRun.usedLastChanceShield = true;
        }
    }
    #endregion
    
    #region UTILS
    /// <summary>
    /// True when any damage entry comes from Bleed or LinkMark.
    /// </summary>
    public static bool DamageHitsIfNotPhysicallyOnTile(this Attack.EntityHit hit) => 
        hit.damages.Count(d => d.source is DamageSource.Bleed or DamageSource.LinkMark) > 0;
    
    /// <summary>
    /// Prefers the intended target if it was hit successfully. Otherwise it takes the first
    /// successful hit in insertion order, or null if none succeeded.
    /// </summary>
    public static IDamageableEntity GetMainTarget(this Attack a) {
        if (a.entityHits.Any(uh => uh.target == a.intendedMainTarget && uh.result == Attack.HitResult.Successful))
            return a.intendedMainTarget;
        
        return a.entityHits.FirstOrDefault(uh => uh.result == Attack.HitResult.Successful)?.target;
    }
    #endregion
    
    #region PRECISION CALCULATIONS
    /// <summary>
    /// The early returns run in order: dodge cheat gives 0, no attacker gives 0, one-shot cheat
    /// gives 100, high cover gives 0, and an AI tile attack now out of range by more than 0.1 gives
    /// 0. sampleTile is the preview tile when given, otherwise the target's own tile.
    /// </summary>
    public static int GetDisplayedPrecision(this Attack a, ITargetableEntity target, Tile previewTile = null) {
        Tile sampleTile = previewTile ?? target.GetTile();
        
        if (target is Unit targetUnit && targetUnit.DodgesEverything()) return 0;
        
        if (a.attacker == null) return 0;
        
        if (a.attacker.OneShotsEveryone()) return 100;

        if (a.BlockedByHighCover(sampleTile)) return 0;

        // Assault Ability
        // When an ennemy Cancel his AI shoot because hero move, it's 0% chance to hit
        if (a.attacker.ai != null && GeometryUtils.DistanceTo(a.attacker, sampleTile) > a.attacker.currentAttackData.range + 0.1f 
            && a.attacker.currentAttackData.cancelIfLoseRange && a.attacker.currentAttackData.attackMode == AIBehavior.AttackMode.Tile) return 0;
        
        // Uses the display base precision, which leaves out the assisted-aim miss bonus that
        // GetResult adds, so the shown chance can be lower than the one actually rolled.
        int valueWithoutTarget =
            a.GetBasePrecision(target, isDisplay: true)
                .Minus(a.GetDistanceLoss(sampleTile))
                .Minus(a.GetCoverLoss(sampleTile, isPreview: true))
                .Minus(a.GetDarknessLoss(sampleTile));
        
        // Evasion applies only to Units. The value is clamped to 0..100 before halving, so an
        // evasive target shows at most 50.
        int valueWithTarget = Mathf.Clamp(valueWithoutTarget - ((target as Unit)?.evasion ?? 0), 0, 100);
        // Integer division rounds down, so 45 becomes 22.
        if (target is Unit { evasive: true }) valueWithTarget /= 2;
        
        return valueWithTarget;
    }
    
    /// <summary>
    /// Checks in order: dodge cheat, one-shot cheat, high cover. After those, the attack's roll
    /// decides between success, miss, block and dodge.
    /// </summary>
    public static Attack.HitResult GetResult(this Attack a, IDamageableEntity target) {
        if (target is Unit targetUnit && targetUnit.DodgesEverything()) return Attack.HitResult.Dodged;
        
        if (a.attacker.OneShotsEveryone()) return Attack.HitResult.Successful;
        
        if (a.BlockedByHighCover(target?.GetTile())) return Attack.HitResult.Blocked;
        
        Attack.HitResult res = Attack.HitResult.Successful;
        // Non-display precision, so the hero's assisted-aim miss bonus is included here.
        int precision = a.GetBasePrecision(target as ITargetableEntity, false);
        // One roll per attack, shared by all its targets. Attacks that check each target
        // separately draw a fresh 0..99 roll for non-main targets.
        int rng = a.rng;
        
        // Evocation Ability
        if ((a.attacker.currentAttackData?.checkMissOnEachTargetSeparately ?? false) && a.intendedMainTarget != target)
            rng = Random.Range(0, 100);
        
        // Assault ability
        // Attack some units that the player doesn't want to hit so they can't be rebuked
        if ((a.attacker.currentAttackData?.neverMissEntitiesBeforeTarget ?? false) && a.intendedMainTarget != target) {
            // Non-main targets of such attacks always succeed, skipping every roll as well as the
            // MissesAreBlocked conversion below.
            res = Attack.HitResult.Successful;
            return res;
        }
        
        float targetEvasion = target is Unit ? ((Unit)target).evasion : 0;
        
        // Precision shrinks step by step, and the first step the roll exceeds names the cause.
        // With precision 90, cover 20, distance 10, darkness 0 and evasion 5: a roll of 75 is
        // Blocked (over 70), 65 is Missed (over 60), 57 is Dodged (over 55), and 50 succeeds.
        if (rng > precision) res = Attack.HitResult.Missed;
        else if (rng > (precision -= a.GetCoverLoss(target.GetTile(), false)))
            res = Attack.HitResult.Blocked;
        else if (rng > (precision -= a.GetDistanceLoss(target.GetTile())))
            res = Attack.HitResult.Missed;
        else if (rng > (precision -= a.GetDarknessLoss(target.GetTile())))
            res = Attack.HitResult.Missed;
        else if (rng > precision - targetEvasion)
            res = Attack.HitResult.Dodged;
        else if (target is Unit { evasive: true }) {
            // Evasive targets get a second check against the remaining precision minus evasion,
            // rounded and clamped, then scaled by (100 − EvasionPercent)/100. With 60 left and a
            // stat of 50 the threshold is 30, so a roll of 50 is Dodged.
            int precisionRoundedLoss = Mathf.Clamp(((float)(precision - targetEvasion)).Round(), 0, 100);
            float evasivePercentMitigated = (100 - Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.EvasionPercent)) / 100f;
            if (rng > precisionRoundedLoss * evasivePercentMitigated)
                res = Attack.HitResult.Dodged;
        }
        
        // With missesAlwaysHitCover on and the target covered from the source, any failure becomes
        // Blocked, which makes AddEntityHit also hit the cover.
        if (a.MissesAreBlocked(target as ITargetableEntity) && res != Attack.HitResult.Successful)
            res = Attack.HitResult.Blocked;
        
        return res;
    }
    
    /// <summary>
    /// High cover stops an attack only for the two target types that respect cover. It checks the
    /// cover tile between the source and the target.
    /// </summary>
    public static bool BlockedByHighCover(this Attack a, Tile target) {
        if (a.targetType != Attack.TargetType.UnitsWithCover && 
            a.targetType != Attack.TargetType.TargetOrTheirCoverAndEverythingBefore) return false;
        
        Tile tileWithHighCover = target.ComputeCoverFrom(a.source);
        if (tileWithHighCover == null) return false;
        return tileWithHighCover.builder.GetCover() == TileBuilder.Cover.High;
    }
    
    /// <summary>
    /// Starts from the attacker's current precision; the hero adds power bonuses. The miss bonus
    /// applies only to real rolls with assisted aim: precision 60 after 2 misses adds 60×2×0.1 =
    /// 12, plus 5, so 17.
    /// </summary>
    public static int GetBasePrecision(this Attack a, ITargetableEntity target, bool isDisplay) {
        int res = a.attacker.currentPrecision;
        
        // POWER
        if (a.attacker == Managers.HERO) res += GetHeroPowerPrecision(a, target);
        
        // CRYBABY
        if (a.attacker == Managers.HERO && !isDisplay && Managers.S.settingSave.gameplay.assistedAim) res += GetSpecialCrybabyBonus();
        
        return res;
    }

    // Gives a bonus depending on how much they missed
    public static int GetSpecialCrybabyBonus() =>
        (Managers.HERO.precision * Managers.HERO.player.consecutiveMisses * 0.10f).Round() + 5;
    
    
    /// <summary>
    /// Also stores the bull's-eye bonus on the attack, so every precision query, shown or rolled,
    /// refreshes it. Exactly one of the covered or flanking stats applies, depending on whether the
    /// target has cover from the source.
    /// </summary>
    public static int GetHeroPowerPrecision(Attack a, ITargetableEntity target) {
        int res = 0;
        
        a.bullsEyePrecisionBonus = PowerUtilsPlayer.ApplyConditionalPrecisionBuff();
        res += a.bullsEyePrecisionBonus;

        if (target.HasCoverFrom(a.source))
            res += Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.PrecisionIfCovered);
        
        if (!target.HasCoverFrom(a.source))
            res += Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.PrecisionIfFlanking);
        
        if (PowerUtilsPlayer.HasTurretPrecisionBonus(Managers.HERO.player, target))
            res += Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.TurretPrecision);
        
        if (PowerUtilsPlayer.HasFullMovementPrecisionBuff(Managers.HERO.player))
            res += Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.FullMovementPrecisionBuff);
        
        return res;
    }
    
    /// <summary>
    /// Gives nothing when the intended main target is a Unit other than the hero; otherwise it adds
    /// the movement cover buff if the hero has it.
    /// </summary>
    public static int GetHeroPowerCoverBonus(this Attack a, Tile target, bool isPreview) {
        if (a.intendedMainTarget is Unit && (Unit)a.intendedMainTarget != Managers.HERO) 
            return 0;
        
        int res = 0;
        
        if (PowerUtilsPlayer.HasMovementCoverBuff(Managers.HERO.player, target, isPreview))
            res += Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MovementCoverBuff);
        
        return res;
    }

    /// <summary>
    /// Cover costs precision only for the two cover-respecting target types, and only when the tile
    /// has cover from the source. The cost is the global cover bonus plus the hero power cover
    /// bonus.
    /// </summary>
    public static int GetCoverLoss(this Attack a, Tile target, bool isPreview) => 
        a.targetType == Attack.TargetType.UnitsWithCover || a.targetType == Attack.TargetType.TargetOrTheirCoverAndEverythingBefore ?
            target.HasCoverFrom(a.source) ? Managers.U.data.coverEvasionBonus + a.GetHeroPowerCoverBonus(target, isPreview) : 0 : 0;
    /// <summary>
    /// The first 1.5 distance is free, and shorter distances are clamped to no loss. At distance
    /// 4.5 with a loss of 2 per tile: (4.5 − 1.5) × 2 = 6.
    /// </summary>
    public static int GetDistanceLoss(this Attack a, Tile target) => 
        ((GeometryUtils.DistanceTo(a.source, target) - 1.5f).AtLeast(0) * Managers.U.data.precisionLossPerTile).Round();
    /// <summary>
    /// Only the darkness area found by the cover computation matters here; the returned cover tile
    /// is ignored.
    /// </summary>
    public static int GetDarknessLoss(this Attack a, Tile target) {
        target.ComputeCoverFrom(a.source, out DarknessArea coveringDarknessArea);
        if (coveringDarknessArea == null) return 0;
        return coveringDarknessArea.darknessPrecisionLoss;
    }
    
    // Ruthless Ability
    public static bool MissesAreBlocked(this Attack a, ITargetableEntity target) => 
        Managers.U.data.missesAlwaysHitCover && target.HasCoverFrom(a.source);
    #endregion
    
    #region DAMAGE CALCULATIONS
    /// <summary>
    /// Each cheat returns a single base entry and skips every other step: current health for
    /// one-shot, 1 for one-damage. Otherwise entries build up in a fixed order, then crit,
    /// parchment buffs and resistances run over the whole list. Resistances come last, so a
    /// resisted entry ends at 1 whatever buffs it had.
    /// </summary>
    public static List<Attack.EntityHit.Damage> GetDamages(this Attack.EntityHit hit, bool preview, out bool triggeredConditionalDamageBuff) {
        triggeredConditionalDamageBuff = false;
        if (hit.attacker.OneShotsEveryone()) 
            return new Attack.EntityHit.Damage(hit.target.GetCurrentHealth(), DamageSource.BaseAttack, damageType: "base").ToSingletonList();
        
        if (hit.attacker.DealsOneDamage()) 
            return new Attack.EntityHit.Damage(1, DamageSource.BaseAttack, damageType: "base").ToSingletonList();;
        
        List<Attack.EntityHit.Damage> damages = new() { hit.GetBaseDamage(preview) };

        // Each queued buff becomes its own Power entry, with the dictionary key as its damage
        // type.
        hit.attacker.nextAttackDamageBuff.ForEach(d => 
            damages.Add(new Attack.EntityHit.Damage(d.Value, DamageSource.Power, d.Key)));
        
        if (hit.attacker == Managers.HERO) {
            var powerDamages = GetHeroPowerDamages(hit.target, preview);
            damages.AddRange(powerDamages);
            
            // The multiplier is applied to the whole list, base and queued buffs included, not
            // only the power entries.
            PowerUtilsPlayer.ApplyConditionalDamageMultiplier(damages);
            
            // Only power entries with a positive amount count, since several power entries can be
            // added with a value of 0.
            if (powerDamages.Count(d => d.amount > 0) > 0)
                triggeredConditionalDamageBuff = true;
        }
        
        // A crit marks every entry, including flat buffs, as a crit.
        if (hit.isCrit) damages.ForEach(d => d.isCrit = true);
        
        if (hit.attacker == Managers.HERO)
            damages.ForEach(d => d.ApplyParchmentBuffs());
        
        damages.ForEach(d => ApplyResistances(hit.target, d));
        
        return damages;
    }

    /// <summary>
    /// Wraps text in a rich-text color tag.
    /// </summary>
    public static string SetColor(string s, string color) => "<color=" + color + ">" + s + "</color>";

    public static string DamagePreviewString(this Attack.EntityHit hit) {
        string res = "";
        
        // Targets that take only one damage show just the first entry, capped at 1: 7 shows 1, 0
        // shows 0.
        if (hit.target.GetTakeOnlyOneDamageWhenHurt()) {
            res = Managers.U.data.damageData.GetDamageType(hit.damages.FirstOrDefault().damageType).iconTag +
                  "\u00A0" +
                  SetColor(Mathf.Min(hit.damages.FirstOrDefault().amount, 1).ToString(),
                            Managers.U.data.damageData.GetDamageType(hit.damages.FirstOrDefault().damageType).damageFeedbackColor.ToHex());
            return res;
        }
        
        // Otherwise entries are joined with "+", each as type icon, non-breaking space and colored
        // amount, so an icon never wraps apart from its number.
        hit.damages.ForEach(d => {
            if (res != "") res += "+";
            res += Managers.U.data.damageData.GetDamageType(d.damageType).iconTag + "\u00A0" + 
                   SetColor(d.amount.ToString(), Managers.U.data.damageData.GetDamageType(d.damageType).damageFeedbackColor.ToHex());
        });
        return res;
    }
    
    // Returns true if attack is a crit
    public static bool ComputeHeroCrit(this Attack attack) {
        // Player attackers add a conditional buff to their crit value. The roll and the stored
        // critChance use the same sum, so the shown chance matches the roll.
        int critMalus = 0;
        if (attack.attacker.player != null) {
            critMalus += PowerUtilsPlayer.ApplyConditionalCriticsChanceBuff();
        }
        
        bool isCrit = (attack.attacker.crit.value + critMalus).PercentChance();
        attack.critChance = (attack.attacker.crit.value + critMalus).Round();
        
        return isCrit;
    }
    
    /// <summary>
    /// Non-successful hits deal 0. Successful ones recompute their damages on every call instead of
    /// reading hit.damages.
    /// </summary>
    public static int GetDamageTotal(this Attack.EntityHit hit, bool preview) => hit.result is not Attack.HitResult.Successful ? 0 : 
        hit.GetDamages(preview, out bool _).Sum(d => d.amount);
    
    /// <summary>
    /// Sums only successful hits on this target, across every hit in the list.
    /// </summary>
    public static int GetDamageTotalOnTarget(this List<Attack.EntityHit> hits, IDamageableEntity target, bool preview) => 
        hits.Where(h => h.target == target && h.result == Attack.HitResult.Successful).Sum(h => h.GetDamageTotal(preview));
    
    public static Attack.EntityHit.Damage GetBaseDamage(this Attack.EntityHit hit, bool preview) {
        float baseDamage;
        // Non-AI attackers, attackers with no current attack data, and any attack on a Unit
        // without AI use the attacker's own damage stat. An AI hitting another AI unit or a
        // non-Unit uses damageToOtherAllies.
        if (hit.attacker.ai == null || hit.attacker.currentAttackData == null || (hit.target is Unit targetUnit && targetUnit.ai == null)) {
            baseDamage = hit.attacker.damage.value;
        } else {
            baseDamage = hit.attacker.currentAttackData.damageToOtherAllies;
        }
        
        int value;
        // The preview rounds down with no randomness, so the shown number is stable. The real
        // attack randomizes by ±damageRandom percent and coin-flip rounds. Armor is subtracted in
        // both cases.
        if (preview) value = ((float)baseDamage).RoundDown().Minus((hit.target as Unit)?.armor ?? 0);
        
        else { 
            value = Renrovio.CoolUtils.RandomUtils.MoreOrLessPercent(baseDamage, Managers.U.data.damageRandom)
                            .CoinFlipRound().Minus((hit.target as Unit)?.armor ?? 0);
            // The real crit path returns with the crit flag already set; preview entries get it
            // later in GetDamages. Allied attackers use the run's base damage type, and everyone
            // else uses "base".
            if (hit.isCrit) return new Attack.EntityHit.Damage(value, DamageSource.BaseAttack, 
                                                               damageType: hit.attacker.isAlly ? Managers.S.currentRun.attackBaseDamageType : "base", isCrit: true);
        }
        
        
        return new Attack.EntityHit.Damage(value, DamageSource.BaseAttack, damageType: 
                                                 hit.attacker.isAlly ? Managers.S.currentRun.attackBaseDamageType : "base");
    }
    
    /// <summary>
    /// Each met condition adds one Power entry, valued by an advanced stat and typed by that stat's
    /// damage type. Boss and from-cover entries appear only when their stat is positive. Mark and
    /// low-health entries are added even at 0.
    /// </summary>
    public static List<Attack.EntityHit.Damage> GetHeroPowerDamages(IDamageableEntity target, bool preview) {
        ITargetableEntity sampleTarget = target as ITargetableEntity;
        List<Attack.EntityHit.Damage> res = new();
        
        if (target is Unit && Managers.HERO.player.markedUnit == (Unit)target) 
            res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MarkDamage), DamageSource.Power, 
                    damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.MarkDamage)));
        
        if (target is Unit && ((Unit)target)?.isBossOrElite == true)
            if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.BossDamage) > 0)
                res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.BossDamage), DamageSource.Power, 
                        damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.BossDamage)));
        
        if (Managers.HERO.player.lowHealthDamageEnabled)
            res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageIfLowHealth), DamageSource.Power, 
                                           damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.DamageIfLowHealth)));
        
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageFromCover) > 0 && target is Unit && 
            Managers.HERO.HasCoverFrom((Unit)target))
            res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageFromCover), DamageSource.Power, 
                                   damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.DamageFromCover)));
        
        if (PowerUtilsPlayer.HasFlankingBuff(Managers.HERO.player, sampleTarget))
            res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageToFlanking), DamageSource.Power, 
                                           damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.DamageToFlanking)));
        
        if (PowerUtilsPlayer.HasFlankingMeleeBuff(Managers.HERO.player, sampleTarget))
            res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.FlankingMeleeBonusDamage), DamageSource.Power, 
                                           damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.FlankingMeleeBonusDamage)));
        
        if (PowerUtilsPlayer.HasFlankingSelfCoveredBuff(Managers.HERO.player, sampleTarget))
            res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.FlankingSelfCoveredBonusDamage), DamageSource.Power, 
                                           damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.FlankingSelfCoveredBonusDamage)));
        
        if (PowerUtilsPlayer.HasFlankingSelfExposedBuff(Managers.HERO.player, sampleTarget))
            res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.FlankingSelfExposedBonusDamage), DamageSource.Power, 
                                           damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.FlankingSelfExposedBonusDamage)));
        
        if (PowerUtilsPlayer.HasStunDamageBuff(Managers.HERO.player, sampleTarget))
            res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageOnStun), DamageSource.Power, 
                                           damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.DamageOnStun)));
        
        // Scales with the number of currently frozen enemies.
        if (PowerUtilsPlayer.HasInterruptionOtherFrozenBuff(Managers.HERO.player, sampleTarget))
            res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.InterruptChainBonus) *
                                           Managers.HERO.player.currentFrozenEnemyCount, DamageSource.Power, damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.InterruptChainBonus)));
        
        // Owl damage appears only in previews: 1, times the turret multiplier when it applies,
        // times the owl count. A multiplier of 3 with 2 owls gives 6.
        if (PowerUtilsPlayer.HasAnyOwl(Managers.HERO.player) && preview) {
            int baseDamage = 1;
            // Locate and Destroy Ability
            if (PowerUtilsPlayer.HasTurretExposedMultiplier(Managers.HERO.player, sampleTarget))
                baseDamage *= Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.TurretExposedMultiplier);
            
            res.Add(new Attack.EntityHit.Damage(baseDamage * Managers.HERO.player.currentOwlCount, DamageSource.Power, 
                                   damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.MaxOwlCount)));
        }
        
        // The stat is multiplied by last turn's movement and rounded.
        if (PowerUtilsPlayer.HasMovementAttackBuff(Managers.HERO.player))
            res.Add(new Attack.EntityHit.Damage((Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MovementDamageBuff) * 
                                                   Managers.HERO.player.lastTurnMovement).Round(), DamageSource.Power, 
                                           damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.MovementDamageBuff)));
        
        if (PowerUtilsPlayer.HasMovementContactAttackBuff(Managers.HERO.player))
            res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.MovementContactDamageBuff), DamageSource.Power, 
                                           damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.MovementContactDamageBuff)));
        
        if (PowerUtilsPlayer.HasLinkMarkFullBonus(Managers.HERO.player))
            res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LinkMarkFullBonus), DamageSource.Power, 
                                           damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.LinkMarkFullBonus)));
        
        if (PowerUtilsPlayer.HasDestructionSurpriseAttack(Managers.HERO.player))
            res.Add(new Attack.EntityHit.Damage(Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DestructionSurpriseAttack), DamageSource.Power, 
                damageType: Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.DestructionSurpriseAttack)));
        
        // The conditional buff runs over the power entries alone, before GetDamages appends them.
        PowerUtilsPlayer.ApplyConditionalDamageBuff(res);
        
        return res;
    }
    
    /// <summary>
    /// Adds the run's flat bonus for this damage type, if it has one.
    /// </summary>
    public static void ApplyParchmentBuffs(this Attack.EntityHit.Damage damage) {
        if(Managers.S.currentRun.damageTypeBuffs.TryGetValue(damage.damageType, out int amount)){
            damage.amount += amount;
        };
    }
    
    /// <summary>
    /// Only Units resist, and only when their resistance names this damage type; an empty
    /// resistance or "base" never applies. A unit resistant to "fire" takes 1 from an 8-point fire
    /// entry.
    /// </summary>
    public static void ApplyResistances(IDamageableEntity target, Attack.EntityHit.Damage damage) {
        if (target is not Unit unit) return;
        if (unit.resistance == "") return;
        if (unit.resistance == "base") return;
        if (unit.resistance != damage.damageType) return;
        
        damage.amount = 1;
        damage.isResistant = true;
    }
    #endregion
    
    #region STATUS CALCULATIONS
    /// <summary>
    /// Only the hero's hits on Units gain status effects. Both checks can only set willStunOnHit,
    /// never clear it.
    /// </summary>
    public static void GetStatusEffects(this Attack.EntityHit hit) {
        if (hit.attacker != Managers.HERO || hit.target is not Unit) return;
        
        if (PowerUtilsPlayer.DoesInterrupt(Managers.HERO.player, (Unit)hit.target))
            hit.willStunOnHit = true;
        if (Managers.HERO.nextAttackStuns) 
            hit.willStunOnHit = true;
        
        PowerUtilsPlayer.ApplyConditionalStatusEffectBuff(hit);
    }

    /// <summary>
    /// When a hero hit stuns and the group-stun stat is positive, it tries to stun every enemy
    /// whose AI plans to attack next turn.
    /// </summary>
    public static void OnStunnedOnImpact(this Unit target, Attack.EntityHit hit) {
        if (hit.attacker == Managers.HERO) {
            if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.InterruptGroupStun) > 0) {
                Managers.U.enemies.FindAll(u => u.ai.nextTurnAction == UnitControllerAI.Action.Attack && u.ai.playNextTurn)
                    .ForEach(u => { if (u != null) EnemyUtils.TryStun(u.ai); });
            }
        }
    }
    #endregion
    
    #region CONDITIONAL BUFF CALCULATIONS
    
    /// <summary>
    /// Fills hero-only flags from the intended main target. triggersMinorPower reads
    /// triggeredAnyConditionalBonus from the hits already in entityHits.
    /// </summary>
    public static void UpdateConditionalBuffs(this Attack attack) {
        if (attack.attacker != Managers.HERO) return;

        attack.hasAnyConditionalBonus = Managers.HERO.player.HeroAttackAppliesConditionalBonus(attack.intendedMainTarget);
        
        attack.flankingBonus = PowerUtilsPlayer.HasFlankingBuff(Managers.HERO.player, attack.intendedMainTarget as ITargetableEntity);
        attack.interruptBonus = PowerUtilsPlayer.DoesInterrupt(Managers.HERO.player, attack.intendedMainTarget as ITargetableEntity);
        attack.triggersMinorPower = attack.entityHits.Any(h => h.triggeredAnyConditionalBonus);
    }

    /// <summary>
    /// Returns at the first match, testing mark, flanking variants, stun, interrupt chain and owls.
    /// Owls count here even outside previews, while GetHeroPowerDamages adds owl damage only in
    /// previews.
    /// </summary>
    public static bool HeroAttackAppliesConditionalBonus(this UnitControllerPlayer player, IDamageableEntity target) {
        ITargetableEntity target2 = target as ITargetableEntity;
        
        if (target is Unit && Managers.HERO.player.markedUnit == (Unit)target)
            return true;
        if (PowerUtilsPlayer.HasFlankingBuff(Managers.HERO.player, target2))
            return true;
        if (PowerUtilsPlayer.HasFlankingMeleeBuff(Managers.HERO.player, target2))
            return true;
        if (PowerUtilsPlayer.HasFlankingSelfCoveredBuff(Managers.HERO.player, target2))
            return true;
        if (PowerUtilsPlayer.HasFlankingSelfExposedBuff(Managers.HERO.player, target2))
            return true;
        if (PowerUtilsPlayer.HasStunDamageBuff(Managers.HERO.player, target2))
            return true;
        if (PowerUtilsPlayer.HasInterruptionOtherFrozenBuff(Managers.HERO.player, target2))
            return true;
        if (PowerUtilsPlayer.HasAnyOwl(Managers.HERO.player))
            return true;

        return false;
    }
    #endregion
    
    #region LOOT CALCULATIONS
    /// <summary>
    /// Every tile on the lines from the source to each destination, with nulls and duplicates
    /// dropped and the attacker's own tile removed.
    /// </summary>
    public static List<Tile> DangerZone(this Attack a) => 
        a.destinations.SelectMany(t => a.source.GetLineTo(t)).NotNull().Distinct().ToList().Except(a.attacker.tile).ToList();
    #endregion
    
    #region CHEATS
    /// <summary>
    /// Each cheat affects only the hero, and only while its flag is set.
    /// </summary>
    public static bool DodgesEverything(this Unit target) => target == Managers.HERO && Managers.S.cheats.dodgeEverything;
    public static bool OneShotsEveryone(this Unit attacker) => attacker == Managers.HERO && Managers.S.cheats.oneShotEveryone;
    public static bool DealsOneDamage(this Unit attacker) => attacker == Managers.HERO && Managers.S.cheats.dealOneDamage;
    #endregion
    #endregion
}
