/*
 * Static extension helpers for the grid and UI text. They convert between tile positions, world
 * positions, tiles and units, filter hover targets, draw random powers by weighted rarity, and
 * build rich text from localized strings. Tile coordinates put x and y on the world x and z axes
 * at height 0. Many lookups read the global Managers (battle grid, hero, current run, level and
 * unit data), so those must exist before such calls. Text flows through a Format overload that
 * fills its own placeholders and then through the general Format pass, which adds bold, italics,
 * sprite tags and live stat values.
 */
#nullable enable
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public static class Utils {

    #region tile conversion
    /// <summary>
    /// Tile y becomes world z and height is fixed at 0, so (3,5) becomes (3,0,5).
    /// </summary>
    public static Vector3 ToWorld(this Vector2Int target) {
        return new Vector3(target.x, 0, target.y);
    }

    public static Vector3 ToWorld(this Vector2 target) {
        return new Vector3(target.x, 0, target.y);
    }

    /// <summary>
    /// Null units are skipped, so the result can be shorter than the input. Each remaining unit's
    /// tile field is added as is.
    /// </summary>
    public static List<Tile> ToTile(this List<Unit> units) {
        List<Tile> tiles = new List<Tile>(units.Count);
        for(int i = 0; i < units.Count; i++) {
            if (units[i] != null) {
                tiles.Add(units[i].tile);
            }
        }

        return tiles;
    }

    /// <summary>
    /// Works like the unit overload but asks each target for its tile through GetTile.
    /// </summary>
    public static List<Tile> ToTile(this List<ITargetableEntity> targets) {
        List<Tile> tiles = new List<Tile>(targets.Count);
        for(int i = 0; i < targets.Count; i++) {
            if (targets[i] != null) {
                tiles.Add(targets[i].GetTile());
            }
        }

        return tiles;
    }

    /// <summary>
    /// Resolves the position against the grid held by Managers.B.
    /// </summary>
    public static Tile ToTile(this Vector2Int target) {
        return Managers.B.grid.Get(target);
    }

    /// <summary>
    /// A null sequence yields a new empty list instead of throwing, because the null-conditional
    /// call short-circuits into the coalescing fallback.
    /// </summary>
    public static List<Tile> ToTile(this IEnumerable<Vector2Int> target) {
        return target
            ?.SelectImmediateExt(ToTile)
            ?? new List<Tile>();
    }

    /// <summary>
    /// Height is dropped and x and z are rounded to the nearest tile, so (2.6, 4, -1.2) gives (3,
    /// -1).
    /// </summary>
    public static Vector2Int ToPos(this Vector3 target) {
        return new Vector2Int(target.x.Round(), target.z.Round());
    }

    public static List<Vector2Int> ToPos(this IEnumerable<Tile> target) {
        return target
            .SelectImmediateExt(t => t.pos);
    }

    /// <summary>
    /// Names that match no asset produce null entries rather than being dropped.
    /// </summary>
    public static List<Power> ToPower(this List<string> target) {
            return target.SelectImmediateExt(s => ToPower(s));
        }

    /// <summary>
    /// Searches parchments, minor powers, weapons, skins and the mango prefab in that order and
    /// returns the first asset whose name equals the string exactly, or null. The work-in-progress
    /// weapon set replaces the regular one when the build config enables it. Union drops duplicate
    /// entries, so an asset found in two pools is checked once.
    /// </summary>
    public static Power? ToPower(this string target) {
        return Managers.L.data.allParchments
                .Union(Managers.L.data.allMinorPowers)
                .Union(
                    Managers.S.buildData.gameConfig.enableWipWeapons
                    ? Managers.L.data.allWipWeapons
                    : Managers.L.data.allWeapons
                )
                .Union(Managers.L.data.allSkins)
                .Append(Managers.L.data.mangoPrefab)
                .FirstOrDefault(p => target == p.name);
    }

    /// <summary>
    /// Takes each tile's unit field directly; unlike the unit-to-tile overload, entries are not
    /// null-checked.
    /// </summary>
    public static List<Unit> ToUnit(this List<Tile> tiles) {
        return tiles.SelectImmediateExt(t => t.unit);
    }

    /// <summary>
    /// Reading renderer.material makes Unity give this renderer its own material instance, so the
    /// change does not reach other renderers sharing the asset.
    /// </summary>
    public static void SetMaterialParam(this Renderer renderer, string paramName, float value) {
        renderer.material.SetFloat(paramName, value);
    }

    /// <summary>
    /// Gives the angle in degrees, from 0 to 180, at target's tile between the directions to a and
    /// b. For example, target at (0,0), a at (1,0) and b at (0,1) gives 90.
    /// </summary>
    public static float Angle(this Unit target, Unit a, Unit b) {
        return Vector2.Angle(a.tile.pos - target.tile.pos, b.tile.pos - target.tile.pos);
    }

    public static float Angle(this Tile target, Tile a, Tile b) {
        return Vector2.Angle(a.pos - target.pos, b.pos - target.pos);
    }

    /// <summary>
    /// Ranges are tried in list order and the first containing value wins; no match or an empty
    /// list gives white.
    /// </summary>
    public static Color GetColor(this List<UnitManagerData.ColorRange> target, float value) {
        return target
            .FirstOrDefault(range => range.Contains(value))?.color
            ?? Color.white;
    }

    /// <summary>
    /// Hands the tile's entity, which may be null, to the entity overload so the same hover rules
    /// apply.
    /// </summary>
    public static ITargetableEntity AsHoveredEntity(this Tile tile) {
        return tile.entity.AsHoveredEntity();
    }

    /// <summary>
    /// A null entity, the hero, a damageable entity at zero health or below, and an entity that
    /// reports itself not hoverable all give null; anything else is returned unchanged.
    /// </summary>
    public static ITargetableEntity AsHoveredEntity(this ITargetableEntity entity) {
        // Doesn't hover hero
        if (entity == null) {
            return null;
        }
        if ((entity is Unit) && (Unit) entity == Managers.HERO) {
            return null;
        }
        // For an entity that is not damageable, the null-conditional yields null, and null <= 0 is
        // false, so it passes this check.
        if ((entity as IDamageableEntity)?.GetCurrentHealth() <= 0) {
            return null;
        }

        if (!entity.GetHoverable()) {
            return null;
        }

        return entity;
    }

    /// <summary>
    /// A tile is returned only if it is non-null, in range by its own IsInRange and free according
    /// to PathfindingUtils; otherwise the result is null.
    /// </summary>
    public static Tile AsHoveredTileInRange(this Tile tile) {
        if (tile == null) {
            return null;
        }
        if (!tile.IsInRange()) {
            return null;
        }
        if (!PathfindingUtils.IsFree(tile)) {
            return null;
        }

        return tile;
    }
    #endregion

    #region power random
    /// <summary>
    /// Draws one rarity by its weight among the rarities present, then returns up to amount
    /// shuffled powers of that rarity. The result is shorter when that rarity has fewer powers: if
    /// it has 2 and amount is 3, 2 come back.
    /// </summary>
    public static List<Power> PickWithSameRarity(this IEnumerable<Power> target, int amount) {
        PowerRarity randomRarity = target
            .SelectImmediateExt(p => p.rarity)
            .Distinct()
            .WeightedRandom(r => r.weight);

        return target
            .WhereImmediate(p => p.rarity == randomRarity)
            .Shuffle()
            .Take(amount)
            .ToList();
    }

    /// <summary>
    /// Draws one power at a time through PickOne, excluding those already chosen, so no power
    /// appears twice. It stops early when the pool runs out, so asking for 5 from 3 powers gives 3,
    /// and an amount of 0 or less gives an empty list. Each draw re-rolls rarity among what is
    /// left, so a rarity drops out once all its powers are taken.
    /// </summary>
    public static List<Power> Pick(this IEnumerable<Power> target, int amount) {
        List<Power> res = new List<Power>();
        for(int i = 0; i < amount; i++) {
            var targetPowers = target.WhereImmediate(p => !res.Contains(p));
            if (targetPowers.IsEmpty()) {
                return res;
            }

            res.Add(targetPowers.PickOne());
        }

        return res;
    }

    /// <summary>
    /// This is a two-step draw: a rarity is chosen by weight, then a random power of that rarity.
    /// Distinct means the number of powers sharing a rarity does not change that rarity's chance.
    /// </summary>
    public static Power PickOne(this IEnumerable<Power> target) {
        PowerRarity randomRarity = target
            .SelectImmediateExt(p => p.rarity)
            .Distinct()
            .WeightedRandom(r => r.weight);

        return target
            .RandomWhere(p => p.rarity == randomRarity);
    }

    /// <summary>
    /// Adds the modifier values; an empty list sums to 0.
    /// </summary>
    public static float Sum(this List<StatModifier> list) {
        return list
            .SelectImmediateExt(s => s.value)
            .Sum();
    }
    #endregion

    #region sprite
    /// <summary>
    /// Sprite tags select an image by its index in the active sprite asset, so these numbers must
    /// follow that asset's order.
    /// </summary>
    public static string iconDamage => "<sprite index=0>";
    public static string iconPrecision => "<sprite index=1>";
    public static string iconCrit => "<sprite index=2>";
    public static string iconEvasion => "<sprite index=3>";
    public static string iconMoveSpeed => "<sprite index=4>";
    public static string iconMoonShard => "<sprite index=5>";
    public static string iconGold => "<sprite index=6>";
    public static string iconHeart => "<sprite index=7>";
    public static string iconProtected => "<sprite index=8>";
    public static string iconArmor => "<sprite index=9>";
    public static string iconHourglass => "<sprite index=10>";
    public static string iconFreeze => "<sprite index=12>";
    public static string iconMark => "<sprite index=13>";
    public static string iconLightning => "<sprite index=14>";
    public static string iconPoison => "<sprite index=15>";
    public static string iconSpike => "<sprite index=16>";

    public static string iconBossSoul => "<sprite index=35>";
    public static string iconCrown => "<sprite index=40>";
    public static string iconFeather => "<sprite index=41>";
    public static string iconBullsEye => "<sprite index=42>";
    public static string iconEvasive => "<sprite index=43>";
    public static string iconIceShield => "<sprite index=44>";
    public static string iconExplosion => "<sprite index=45>";
    #endregion

    /// <summary>
    /// A localized string counts as set only when both its table reference and its entry reference
    /// are non-empty.
    /// </summary>
    public static bool Exists(this LocalizedString ls) {
        return ls.TableReference.ReferenceType != TableReference.Type.Empty
                && ls.TableEntryReference.ReferenceType != TableEntryReference.Type.Empty;
    }

    /// <summary>
    /// Null or unset references give an empty string; otherwise the entry is read in the project
    /// locale, with fallback following project settings.
    /// </summary>
    public static string EditorPreview(this LocalizedString? ls) {
        if ((ls == null) || !ls.Exists()) {
            return "";
        }

        return LocalizationSettings.StringDatabase.GetLocalizedString(
            ls.TableReference,
            ls.TableEntryReference,
            LocalizationSettings.ProjectLocale, FallbackBehavior.UseProjectSettings
        );
    }

    /// <summary>
    /// Finds the available locale matching the given system language and reads the entry there.
    /// </summary>
    public static string GetStringIn(this LocalizedString ls, SystemLanguage language) {
        return LocalizationSettings.StringDatabase.GetLocalizedString(
            ls.TableReference,
            ls.TableEntryReference,
            LocalizationSettings.AvailableLocales.GetLocale(language), FallbackBehavior.UseProjectSettings
        );
    }

    /// <summary>
    /// Treats the second available locale as English, so this depends on the locale order in the
    /// project settings.
    /// </summary>
    public static string GetStringInEnglish(this LocalizedString ls) {
        return LocalizationSettings.StringDatabase.GetLocalizedString(
            ls.TableReference,
            ls.TableEntryReference,
            LocalizationSettings.AvailableLocales.Locales[1], FallbackBehavior.UseProjectSettings
        );
    }

    /// <summary>
    /// Applies markup in a fixed order: bold signed numbers, then double asterisks, then single
    /// asterisks, then placeholder replacement. The double-asterisk pass must run first, or the
    /// single-asterisk pattern would consume each pair and leave bold text as empty italic runs.
    /// Values inserted for placeholders come after the bolding pass, so that pass does not bold
    /// them. When the hero, run or unit data is missing, the null-conditional chain yields null,
    /// and string.Replace with a null value removes the placeholder.
    /// </summary>
    public static string Format(this string s) {
        // With "Gain +2 damage", the text "+2 " matches, including its sign and trailing space,
        // and is bolded. Underscores become non-breaking spaces only after this pass, so "+2_" is
        // not bolded by it.
        return s
            .Regex("([+\\- \u00A0][0-9]+[% \u00A0])", SetBold("$1")).Replace("_", "\u00A0") // all +-numbers are bolded
            .Regex(@"\*\*(.*?)\*\*", SetBold("$1")) // double asterisks are bold
            .Regex(@"\*(.*?)\*", SetItalics("$1")) // single asterisks are italics
            .Replace("[health]", "<sprite index=7>")
            .Replace("[maxHealth]", "<sprite index=7>")
            .Replace("[coins]", "<sprite index=6>")
            .Replace("[crystals]", "<sprite index=5>")
            .Replace("[freeze]", "<sprite index=12>")
            .Replace("[mangos]", "<sprite index=33>")
            .Replace("[bolt]", "<sprite index=14>")
            .Replace("[soul]", "<sprite index=35>")
            .Replace("[feather]", "<sprite index=41>")
            .Replace("[bullseye]", "<sprite index=42>")
            .Replace("[evasive]", "<sprite index=43>")
            .Replace("[iceShield]", "<sprite index=28>")
            .Replace("[explosion]", "<sprite index=45>")
            .Replace("[power]", "<sprite index=46>")
            .Replace("[relic]", "<sprite index=47>")
            .Replace("[frostMoon]", "<sprite index=50>")
            .Replace("[critic]", "<sprite index=52>")
            .Replace("[move]", "<sprite index=51>")
            .Replace("[collision]", "<sprite index=56>")
            .Replace("[turns]", "<sprite index=10>")
            .Replace("[coverHigh]", "<sprite index=9>")
            .Replace("[coverLow]", "<sprite index=11>")
            .Replace("[adjacent]", "<sprite index=31>")
            .Replace("[diagonal]", "<sprite index=49>")
            .Replace("[aligned]", "<sprite index=48>")
            .Replace("[damage]", Managers.HERO?.GetCurrentStatValue(UnitStats.Name.Damage, CultureInfo.InvariantCulture))
            .Replace("[hp]", Managers.HERO?.GetCurrentStatValue(UnitStats.Name.MaxHealth, CultureInfo.InvariantCulture))
            .Replace("[movement]", Managers.HERO?.GetCurrentStatValue(UnitStats.Name.MoveSpeed, CultureInfo.InvariantCulture))
            .Replace("[crit]", Managers.HERO?.GetCurrentStatValue(UnitStats.Name.Crit, CultureInfo.InvariantCulture))
            .Replace("[evasion]", Managers.HERO?.GetCurrentStatValue(UnitStats.Name.Evasion, CultureInfo.InvariantCulture))
            .Replace("[precision]", Managers.HERO?.GetCurrentStatValue(UnitStats.Name.Precision, CultureInfo.InvariantCulture))
            .Replace("[boltDamage]", Managers.S?.currentRun?.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.LightningBoltDamage).ToString())
            .Replace("[explosionDamage]", Managers.S?.currentRun?.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.ExplosionDamage).ToString())
            .Replace("[shieldDuration]", Managers.S?.currentRun?.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.ShieldDuration).ToString())
            .Replace("[fire]", Managers.U?.data?.damageData.GetDamageType("fire").Format())
            .Replace("[ice]", Managers.U?.data?.damageData.GetDamageType("ice").Format())
            .Replace("[thunder]", Managers.U?.data?.damageData.GetDamageType("thunder").Format())
            .Replace("[fireDamage]", Managers.U?.data?.damageData.GetDamageType("fire").FormatDamage())
            .Replace("[iceDamage]", Managers.U?.data?.damageData.GetDamageType("ice").FormatDamage())
            .Replace("[thunderDamage]", Managers.U?.data?.damageData.GetDamageType("thunder").FormatDamage());
    }

    /// <summary>
    /// [X] is filled before the general pass so the number can still be caught by the signed-number
    /// bolding. For example, "+[X]% crit" with 5 becomes "+5% crit" with "+5%" bolded.
    /// </summary>
    public static string Format(this string s, int x) {
        return s
            .Replace("[X]", x.ToString())
            .Format();
    }

    /// <summary>
    /// Fills [Y] and then hands on to the X overload, which ends with the general pass.
    /// </summary>
    public static string Format(this string s, int x, int y) {
        return s
            .Replace("[Y]", y.ToString())
            .Format(x);
    }

    /// <summary>
    /// Builds the icon tag, a non-breaking space and the type's name in its own colour, wrapped by
    /// SetBold.
    /// </summary>
    public static string Format(this DamageType type) {
        return type.iconTag + "\u00A0" + SetBold(SetColor(type.GetName(), type.GetColor()));
    }

    public static string FormatDamage(this DamageType type) {
        return type.iconTag + "\u00A0" + SetBold(SetColor(type.GetDamageName(), type.GetColor()));
    }

    /// <summary>
    /// Fills a power's placeholders: X previewed for the given quality and bolded, Y bolded, and
    /// the first and second damage types as names or damage names. The general pass runs
    /// afterwards.
    /// </summary>
    public static string Format(this string s, Power p, Power.PowerQuality quality) {
        return s
            .Replace("[X]", SetBold($"{p.PreviewXWithQuality(quality)}"))
            .Replace("[Y]", SetBold($"{p.y}"))
            .Replace("[type]", p.damType.Format())
            .Replace("[type2]", p.damType2.Format())
            .Replace("[typeDamage]", p.damType.FormatDamage())
            .Replace("[type2Damage]", p.damType2.FormatDamage())
            .Format();
    }

    /// <summary>
    /// Reads a fixed Weapons entry and sets [X] to a bold 1. A missing table short-circuits the
    /// chain to null.
    /// </summary>
    public static string? GetFormattedWeaponUpgradedDescription() {
        return LocalizationSettings.StringDatabase
            .GetTable("Weapons")
            ?.GetEntry("Generic_UPG_Damage_boss_desc")
            .GetLocalizedString()
            ?.Replace("[X]", SetBold($"{1}"))
            .Format();
    }

    /// <summary>
    /// Concatenating with the prefix turns a null lookup into an empty string, so the result is ""
    /// rather than null when the table is missing. Every FFFFFF in the result, a white hex code, is
    /// then replaced with F8CA24.
    /// </summary>
    public static string? GetFormattedFavoriteWeaponDescription() {
        string prefix = "";
        return (prefix
            + LocalizationSettings.StringDatabase
            .GetTable("Weapons")
            ?.GetEntry("Generic_UPG_crystals_desc")
            .GetLocalizedString()
            ?.Replace("[X]", SetBold($"{Managers.S.save.weaponCristalBuffChance}"))
            .Format())
            ?.Replace("FFFFFF", "F8CA24");
    }

    /// <summary>
    /// Runs the general pass, then rewrites each [X] with an optional leading +, - or x and a
    /// trailing % into "(old -&gt; new)". Old is grey-blue, new is green, and the brackets and
    /// arrow are at 90% size. Group references keep the sign and percent on both sides: with x 2,
    /// an upgrade preview of 1 and "+[X]%", the text becomes "(+2% -&gt; +3%)". [Y] is then filled
    /// in bold.
    /// </summary>
    public static string FormatUpgrade(this string s, Power p, Power.PowerQuality quality) {
        return s
            .Format()
            .Regex(@"([+\-x]?)(\[X\])([%]?)", SetSizePercent(
                "(" // start to replace for "upgrade +x -> +y"
                + SetColor(GetUpgradeReplaceOld(p), new Color(0.62f, 0.66f, 0.77f))
                + " -> ",
                90
            ) + SetColor(
                GetUpgradeReplaceNew(p, quality),
                new Color(0.25f, 1f, 0.19f)
            ) + SetSizePercent(")", 90))
            .Replace("[Y]", SetBold($"{p.y}"));
    }

    /// <summary>
    /// Builds a substitution of group 1, the value and group 3. The braced ${1} form is needed
    /// because digits follow directly, and "$12" would be read as a different group number. Doubled
    /// braces escape them for string.Format.
    /// </summary>
    public static string GetUpgradeReplaceOld(Power p) {
        return string.Format("${{1}}{0}${{3}}", p.x);
    }

    /// <summary>
    /// Uses the same pattern with the value raised by the upgrade preview for the given quality.
    /// </summary>
    public static string GetUpgradeReplaceNew(Power p, Power.PowerQuality quality) {
        return string.Format("${{1}}{0}${{3}}", p.x + p.PreviewXWithUpgradeQuality(quality));
    }

    /// <summary>
    /// The opening tag is the ToHex(false) text in angle brackets; the closing tag is always
    /// &lt;/color&gt;.
    /// </summary>
    public static string SetColor(this string s, Color color) {
        return "<" + color.ToHex(false) + ">" + s + "</color>";
    }

    public static string SetSizePercent(this string s, int percent) {
        return $"<size={percent}%>{s}</size>";
    }

    /// <summary>
    /// Bold text also gets its own white colour tag.
    /// </summary>
    public static string SetBold(this string s) {
        return SetColor("<b>" + s + "</b>", Color.white);
    }

    /// <summary>
    /// Italic text is also shrunk to 80% size.
    /// </summary>
    public static string SetItalics(this string s) {
        return SetSizePercent("<i>" + s + "</i>", 80);
    }

    /// <summary>
    /// Struck-through text is also shown at 90% size.
    /// </summary>
    public static string SetStrikethrough(this string s) {
        return SetSizePercent("<s>" + s + "</s>", 90);
    }
}
