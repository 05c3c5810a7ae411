/*
 * Shows and clears the visuals that appear while the player aims at a target, and previews
 * incoming damage on info boxes. SetCurrentAimFeedbacks picks between EnableAimFeedbacks and
 * DisableAimFeedbacks. Enable raises cover and darkness warnings, tweens the shooting-line shader
 * parameter on targets one frame later, spawns FX kept in static fields or on the hero's player,
 * and draws one of several line renderers. Disable undoes each of these. PreviewDamageHUD merges
 * damage dictionaries into per-entity totals and strings and starts info-box blinking, which
 * HideDamagePreview stops.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.Utilities;
using UnityEngine;

public static class AttackUtilsPlayer
{
    /// <summary>
    /// Holds the live instance. Enable destroys the old one before creating a new one, and Disable
    /// fades it out and clears the field.
    /// </summary>
    public static GameObject? aimFromCoverFX;
    public static GameObject? flankingPrecision;

    /// <summary>
    /// Feedback is enabled only when active is true and the target has a tile. Any other input,
    /// including a null target with active set, clears all feedback.
    /// </summary>
    public static void SetCurrentAimFeedbacks(bool active, ITargetableEntity? target = null)
    {
        if (active && target != null && target.GetTile() != null)
        {
            EnableAimFeedbacks(target);
        }
        else
        {
            DisableAimFeedbacks();
        }
    }

    public static void EnableAimFeedbacks(ITargetableEntity target)
    {
        // When DamageToEnemiesBehind is nonzero, every non-null entity on the tiles from
        // LOSUtils.GetLongLineTo becomes a target. Otherwise the target is the only one.
        var allTargets = Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageToEnemiesBehind) != 0
            ? LOSUtils.GetLongLineTo(Managers.HERO.tile, target.GetTile()).Select(t => t.entity).NotNull().ToList()
            : new List<ITargetableEntity> { target };
        // With an empty list, nothing is shown at all: no warnings, FX or line.
        if (allTargets.Count == 0)
        {
            return;
        }

        DarknessArea? darkness = null;
        var cover = target != null ? LOSUtils.ComputeCoverFrom(target.GetTile(), Managers.HERO, out darkness) : null;
        if (cover)
        {
            // Only High cover raises a warning. Any earlier warning is faded first, so only one
            // permanent warning exists at a time. The darkness warning below follows the same
            // pattern.
            if (cover.cover?.cover == TileBuilder.Cover.High)
            {
                if (Managers.UI.coverWarning != null)
                {
                    Managers.UI.coverWarning.FadeOut();
                }

                Managers.UI.coverWarning = TextFeedback.NewPermanent()
                    .Init(cover, Managers.U.data.blockedFeedbackText.GetLocalizedString(), TextFeedback.Color.WHITE);
            }
        }

        if (darkness != null)
        {
            if (Managers.UI.darknessWarning != null)
            {
                Managers.UI.darknessWarning.FadeOut();
            }

            Managers.UI.darknessWarning = TextFeedback.NewPermanent()
                .Init(darkness.tile, Managers.U.data.darknessFeedbackText.GetLocalizedString(),
                    TextFeedback.Color.BLACK);
        }

        // Only TileContent targets that have a renderer are highlighted, and only their first
        // renderer gets the full value of 1.
        allTargets.NotNull().ForEach(e =>
        {
            if (e is not TileContent tile)
            {
                return;
            }

            var renderer = tile.renderers.FirstOrDefault();
            if (renderer == null)
            {
                return;
            }

            DelayUtils.WaitOneFrame(Managers.L, () => renderer.TweenMaterialParamTo("_isInShootingLine", 1, 0.15f, Style.EASE));
        });
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageToAdjacent) > 0)
        {
            // Units on tiles adjacent to any target, other than the targets themselves, get a
            // weaker 0.20 highlight. Each of them is cast to TileContent.
            allTargets.SelectMany(u => Utils.ToUnit(u.GetTile().AdjacentTiles())).Except(allTargets).ForEach(e =>
            {
                var renderer = ((TileContent)e).renderers.FirstOrDefault();
                if (renderer == null)
                {
                    return;
                }

                DelayUtils.WaitOneFrame(Managers.L, () => renderer.TweenMaterialParamTo("_isInShootingLine", 0.20f, 0.15f, Style.EASE));
            });
        }

        // The cover FX is parented to the hero at its chest, and the hero is shaded. This happens
        // only when the target's tile has cover from the hero and DamageFromCover is positive.
        if (target.GetTile().HasCoverFrom(Managers.HERO) &&
            Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageFromCover) > 0)
        {
            if (aimFromCoverFX != null)
                Object.Destroy(aimFromCoverFX);
            aimFromCoverFX = Object.Instantiate(Managers.U.aimFromCoverPrefab, Managers.HERO.chest, Quaternion.identity,
                Managers.HERO.transform);
            Managers.HERO.TweenMaterialParamTo("_isShadow", 1, 0.25f);
        }

        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.PrecisionIfFlanking) > 0)
        {
            if (flankingPrecision != null)
                Object.Destroy(flankingPrecision);
            // The marker is placed 0.2 above the hero, rotated to lie flat, and parented to the
            // VFX holder. It turns red when the target has cover from the hero and cyan otherwise.
            flankingPrecision = Object.Instantiate(Managers.U.flankingPrecisionPrefab,
                Managers.HERO.transform.position.AddY(0.2f), Quaternion.Euler(90, 0, 0), Managers.B.VFXHolder);
            if (target.GetTile().HasCoverFrom(Managers.HERO))
            {
                flankingPrecision.GetComponent<Renderer>().material.color = Color.red;
            }
            else
            {
                flankingPrecision.GetComponent<Renderer>().material.color = Color.cyan;
            }
        }

        // An attack that triggers a minor power turns on the weapon post-process and tints the
        // weapon's flicker colour. It falls back to white when no visuals colour is found.
        if (Managers.HERO.attack.triggersMinorPower)
        {
            Managers.CAM.SetWeaponPostProcessWeightTo(1f);
            Managers.HERO.player?.weaponHolder?.GetComponentsInChildren<Renderer>()?.ForEach(r =>
            {
                r.material.SetColor("_Flicker", Managers.HERO.player?.weaponVisuals.powerFlickerColor ?? Color.white);
            });
        }

        // The line ends half a unit above the high position of the last entry in allTargets. If
        // the rounded distance from the gun falls below 1, the method returns before any line is
        // drawn.
        var targetPos = allTargets.Last().GetTile().highPos.AddY(.5f);
        if ((Managers.HERO.gunPos.DistanceTo(targetPos)).Round() < 1)
        {
            return;
        }

        var shootHighlight = Managers.B.shootHighlight;
        var shootHighlightPos = Managers.HERO.gunPos;
        // Later checks override earlier ones, so bull's-eye beats flanking, and flanking beats
        // spear. Flanking also moves the line's start to the player's spear line position.
        if (Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.DamageToEnemiesBehind) > 0)
        {
            shootHighlight = Managers.B.spearShootHighlight;
        }

        if (PowerUtilsPlayer.HasFlankingBuff(Managers.HERO.player, target))
        {
            shootHighlight = Managers.B.flankingShootHighlight;
            shootHighlightPos = Managers.HERO.player.spearShootLinePos;
        }
        if (Managers.HERO.bullsEye || Managers.HERO.attack.bullsEyePrecisionBonus > 0)
        {
            shootHighlight = Managers.B.bullsEyeShootHighlight;
            if(Managers.HERO.player.bullseyeFX)
                Object.Destroy(Managers.HERO.player.bullseyeFX);
            Managers.HERO.player.bullseyeFX = Object.Instantiate(Managers.U.powerData.bullsEyeTargetFX, target.GetTile().highPos + Vector3.up * 0.3f, Quaternion.identity, Managers.B.VFXHolder);
        }
        if (cover != null)
        {
            // High cover splits the line at projB. The chosen highlight runs from the start to
            // projB, and the blocking line runs from projB to the target. projB is the cover
            // position, pulled 0.7 back along the aim direction, projected onto the aim line. For
            // example, with start (0,0,0), target (10,0,0) and cover at (5,0,1), permArrowB is
            // (4.3,0,1) and projB is (4.3,0,0).
            if (cover.cover?.cover == TileBuilder.Cover.High)
            {
                var shootHighlightB = Managers.B.shootHighlightCoverBlocking;
                var dir = targetPos - shootHighlightPos;
                var permArrowB = cover.coverPos - dir.normalized * 0.7f - shootHighlightPos;
                var projB = shootHighlightPos + Vector3.Project(permArrowB, dir);
                shootHighlightB.positionCount = 2;
                shootHighlightB.SetPositions(new[] { projB, targetPos });
                shootHighlightB.gameObject.SetActive(true);
                shootHighlight.positionCount = 2;
                shootHighlight.SetPositions(new[] { shootHighlightPos, projB });
            }
            else
            {
                shootHighlight.positionCount = 2;
                shootHighlight.SetPositions(new[] { shootHighlightPos, targetPos });
            }
        }
        else
        {
            shootHighlight.positionCount = 2;
            shootHighlight.SetPositions(new[] { shootHighlightPos, targetPos });
        }

        shootHighlight.gameObject.SetActive(true);
    }

    /// <summary>
    /// Clears everything that EnableAimFeedbacks may have set. All units and other damageable
    /// entities are reset, not just the previous targets, so no earlier target list is needed.
    /// </summary>
    public static void DisableAimFeedbacks()
    {
        if (Managers.UI.coverWarning != null)
        {
            Managers.UI.coverWarning.FadeOut();
        }

        if (Managers.UI.darknessWarning != null)
        {
            Managers.UI.darknessWarning.FadeOut();
        }

        // The reset waits one frame, as the highlight in EnableAimFeedbacks does, so a disable and
        // an enable in the same frame take effect in the order they were called.
        Managers.U.units.ForEach(u => DelayUtils.WaitOneFrame(Managers.L, () =>
            u.TweenMaterialParamTo("_isInShootingLine", 0, 0.15f, Style.EASE)));
        Managers.U.otherDamageableEntities.ForEach(e =>
            DelayUtils.WaitOneFrame(Managers.L, () => (e as TileContent)
                ?.TweenMaterialParamTo("_isInShootingLine", 0, 0.15f, Style.EASE)));
        Managers.HERO.TweenMaterialParamTo("_isShadow", 0, 0.25f);
        if (aimFromCoverFX != null)
        {
            // Each FX is faded or shrunk over one second, then destroyed. The static field is
            // cleared once the fade starts.
            aimFromCoverFX.TweenAlphaTo(0, 1, Style.EASE).ThenDestroy(aimFromCoverFX);
            aimFromCoverFX = null;
        }

        if (flankingPrecision != null)
        {
            flankingPrecision.ScaleTo(Vector3.zero, 1, Style.EASE).ThenDestroy(flankingPrecision);
            flankingPrecision = null;
        }
        
        // The bull's-eye FX is destroyed at once rather than faded.
        if(Managers.HERO.player.bullseyeFX)
            Object.Destroy(Managers.HERO.player.bullseyeFX);
        
        Managers.CAM.SetWeaponPostProcessWeightTo(0f);
        Managers.HERO.player?.weaponHolder?.GetComponentsInChildren<Renderer>()?.ForEach(r =>
        {
            r.material?.SetColor("_Flicker", Color.black);
        });

        // All five line renderers are hidden, whichever one Enable used.
        Managers.B.shootHighlight.gameObject.SetActive(false);
        Managers.B.shootHighlightCoverBlocking.gameObject.SetActive(false);
        Managers.B.spearShootHighlight.gameObject.SetActive(false);
        Managers.B.flankingShootHighlight.gameObject.SetActive(false);
        Managers.B.bullsEyeShootHighlight.gameObject.SetActive(false);
    }

    public static void PreviewDamageHUD(Dictionary<IDamageableEntity, int> previewEnemyDamage,
        Dictionary<IDamageableEntity, int> playerPreviewedDamage, IEnumerable<Attack.EntityHit>? previewedPlayerHits)
    {
        // Four maps are built per entity: the total damage, the damage type names, a detailed
        // string and a simpler string.
        var totalPreviewedDamage = new Dictionary<IDamageableEntity, int>();
        var totalPreviewedDamageTypes = new Dictionary<IDamageableEntity, List<string>>();
        var damagePreviewString = new Dictionary<IDamageableEntity, string>();
        var damagePreviewStringSimpler = new Dictionary<IDamageableEntity, string>();
        // The player-side values seed the totals. Enemy damage is then added on top, and each
        // enemy value is appended to the detailed string as "value icon", joined with " + ".
        playerPreviewedDamage.ForEach(p => totalPreviewedDamage.Add(p.Key, p.Value));
        previewEnemyDamage.ForEach(p =>
        {
            totalPreviewedDamage.TryAdd(p.Key, 0);
            totalPreviewedDamage[p.Key] += p.Value;
            damagePreviewString.TryAdd(p.Key, "");
            if (damagePreviewString[p.Key] != "")
            {
                damagePreviewString[p.Key] += " + ";
            }

            damagePreviewString[p.Key] += p.Value + Utils.iconDamage;
        });
        previewedPlayerHits.NotNull().ForEach(hit =>
        {
            // Hits whose target has no info box add nothing here.
            if (hit?.target?.TryGetInfoBox() == null)
            {
                return;
            }

            totalPreviewedDamageTypes.TryAdd(hit.target, new List<string>());
            hit.damages.ForEach(d =>
            {
                // A damage type is recorded unless it is "base". "base" counts only when every
                // damage in the hit is base. For example, damages [base, fire] record only fire,
                // while [base] records base.
                if (!d.damageType.Equals("base") || hit.damages.All(d2 => d2.damageType == "base"))
                {
                    totalPreviewedDamageTypes[hit.target].AddUnique(d.damageType);
                }
            });
            // The simpler string is the entity's total plus the base damage icon tag. TryAdd keeps
            // the first string written for an entity.
            damagePreviewStringSimpler.TryAdd(hit.target,
                totalPreviewedDamage[hit.target] + Managers.U.data.damageData.GetDamageType("base").iconTag);

            damagePreviewString.TryAdd(hit.target, "");
            if (damagePreviewString[hit.target] != "")
            {
                damagePreviewString[hit.target] += " + ";
            }

            damagePreviewString[hit.target] += AttackUtils.DamagePreviewString(hit);
        });
        totalPreviewedDamage.ForEach(d =>
        {
            // Entities with no hit keep a simpler string of their total plus the generic damage
            // icon.
            damagePreviewStringSimpler.TryAdd(d.Key, d.Value + Utils.iconDamage);
            // Entities in the totals without an info box are skipped for blinking.
            d.Key.TryGetInfoBox()?.StartBlinkingDamage(d.Value, damagePreviewStringSimpler[d.Key]);
            d.Key.SetPreviewedDamage(d.Value);
        });
    }

    public static void HideDamagePreview()
    {
        // Enemies are reached through their AI's info box, and other entities through
        // TryGetInfoBox.
        Managers.U.enemies.ForEach(e =>
            e.ai.infoBox?.StopBlinkingDamage());
        Managers.U.otherDamageableEntities.ForEach(e =>
            e.TryGetInfoBox()?.StopBlinkingDamage());
    }

    public static Attack GetPlayerAttack(Tile target)
    {
        // The attack starts from the hero's current tile.
        return new Attack(Managers.HERO, Managers.HERO.tile, target);
    }
}
