/*
 * Holds a unit's eight combat stats and the lookups that turn a stat enum into its Stat object,
 * localized name, description and icon. Init replaces every Stat with a new one built from the
 * unit data's base values. It then adds the permanent and current-run modifiers whose team matches
 * the unit's team. GetStat depends on the enum values matching positions in the stats list.
 */
using static Save;
using Sirenix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

[Serializable]
public class UnitStats
{
	/// <summary>
	/// The values have gaps: MoveSpeed 0, MaxHealth 2, Precision 3, Damage 4, Evasion 6, Armor 7,
	/// Crit 8, CritMult 9. These are the indexes GetStat uses.
	/// </summary>
	public enum Name
	{
		MoveSpeed,
		MaxHealth = 2,
		Precision,
		Damage,
		Evasion = 6,
		Armor,
		Crit,
		CritMult
	}

	public Stat moveSpeed = new Stat(3f, "tiles");

	public Stat maxHealth = new Stat(5f, "");

	public Stat precision = new Stat(100f, "%");

	public Stat damage = new Stat(1f, "");

	public Stat evasion = new Stat(0f, "%");

	public Stat armor = new Stat(0f, "");

	public Stat crit = new Stat(0f, "%");

	public Stat critMult = new Stat(200f, "%");

	/// <summary>
	/// Rebuilt on each access from the current fields. The nulls at indexes 1 and 5 keep positions
	/// aligned with Name values, so Evasion (6) reads the seventh entry, evasion.
	/// </summary>
	public List<Stat> stats => new List<Stat> { moveSpeed, null, maxHealth, precision, damage, null, evasion, armor, crit, critMult };

	public Stat GetStat(Name statName)
	{
		// A cast value of 1 or 5 returns null, and any value outside 0 to 9 throws
		// ArgumentOutOfRangeException.
		return stats[(int)statName];
	}

	public static string StatToString(Name statName)
	{
		return statName switch
		{
			Name.MoveSpeed => Managers.U.data.statNameMoveSpeed.GetLocalizedString(), 
			Name.MaxHealth => Managers.U.data.statNameHealth.GetLocalizedString(), 
			Name.Precision => Managers.U.data.statNamePrecision.GetLocalizedString(), 
			Name.Damage => Managers.U.data.statNameDamage.GetLocalizedString(), 
			Name.Evasion => Managers.U.data.statNameEvasion.GetLocalizedString(), 
			Name.Armor => Managers.U.data.statNameArmor.GetLocalizedString(), 
			Name.Crit => Managers.U.data.statNameCrit.GetLocalizedString(), 
			Name.CritMult => Managers.U.data.statNameCritMult.GetLocalizedString(), 
			_ => "", 
		};
	}

	public static string GetDescription(Name statName)
	{
		// Only five stats have descriptions; MaxHealth, Armor and CritMult return the empty
		// string.
		return statName switch
		{
			Name.MoveSpeed => Utils.Format(Managers.U.data.statDescriptionMoveSpeed.GetLocalizedString()), 
			Name.Precision => Utils.Format(Managers.U.data.statDescriptionPrecision.GetLocalizedString()), 
			Name.Damage => Utils.Format(Managers.U.data.statDescriptionDamage.GetLocalizedString()), 
			Name.Evasion => Utils.Format(Managers.U.data.statDescriptionEvasion.GetLocalizedString()), 
			Name.Crit => Utils.Format(Managers.U.data.statDescriptionCrit.GetLocalizedString()), 
			_ => "", 
		};
	}

	public static string GetStatSymbol(Name statName)
	{
		// CritMult has no icon and returns null rather than an empty string, so callers must
		// handle null.
		return statName switch
		{
			Name.MoveSpeed => Utils.iconMoveSpeed, 
			Name.MaxHealth => Utils.iconHeart, 
			Name.Precision => Utils.iconPrecision, 
			Name.Damage => Utils.iconDamage, 
			Name.Evasion => Utils.iconEvasion, 
			Name.Armor => Utils.iconArmor, 
			Name.Crit => Utils.iconCrit, 
			_ => null, 
		};
	}

	public void Init(UnitData data)
	{
		// Creating new Stat objects drops any modifiers from an earlier Init, so calling Init
		// again does not stack modifiers twice.
		moveSpeed = new Stat(data.baseStats.moveSpeed, " tiles");
		maxHealth = new Stat(data.baseStats.maxHealth, "");
		precision = new Stat(data.baseStats.precision, "%");
		damage = new Stat(data.baseStats.damage, "");
		evasion = new Stat(data.baseStats.evasion, "%");
		armor = new Stat(data.baseStats.armor, "");
		crit = new Stat(data.baseStats.crit, "%");
		critMult = new Stat(data.baseStats.critMult, "%");
		// Each saved permanent modifier for this team is added as a RELIC-sourced permanent bonus.
		// tm.stat must name a defined stat, because the gap values 1 and 5 have no Stat.
		Managers.S.save.permanentStatModifiers.Where((TeamModifier tm) => tm.team == data.team).ForEach(delegate(TeamModifier tm)
		{
			GetStat(tm.stat).AddPermanent(tm.value, StatModifier.SourceType.RELIC);
		});
		// Run-scoped modifiers for the same team are then added with AddThisRun, also as RELIC
		// sources.
		Managers.S.currentRun.temporaryStatModifiers.Where((TeamModifier tm) => tm.team == data.team).ForEach(delegate(TeamModifier tm)
		{
			GetStat(tm.stat).AddThisRun(tm.value, StatModifier.SourceType.RELIC);
		});
	}
}
