/*
 * Serializable description of one bonus: its kind (plain stat change, status, attack buff or
 * darkness), the stat it targets with a modifier, a damage type and amount, and a status. The
 * default constructor fills placeholder values, and the copy constructor copies each field.
 * StatModifier is a value type carrying an amount, a lifetime type, a duration, a source kind and
 * an optional source unit. Its conversion and + operators let modifiers be summed as plain floats.
 */
using System;
using UnityEngine;

[Serializable]
public class StatBonusData
{
    public StatBonusData()
    {
        type = StatType.BASE;
        statName = UnitStats.Name.MoveSpeed;
        modifier = new StatModifier(0, StatModifier.SourceType.UNDEFINED);
        damageType = "";
        damageAmount = 0;
        status = StatusType.PROTECTED;
    }

    public StatBonusData(StatBonusData other)
    {
        type = other.type;
        statName = other.statName;
        // StatModifier is a struct, so the modifier is copied by value; only its unitSource
        // reference is shared.
        modifier = other.modifier;
        damageType = other.damageType;
        damageAmount = other.damageAmount;
        status = other.status;
    }

    public StatType type;
    public enum BuffType
    {
        SELF,
        SQUAD,
        EVERY_ENEMY,
        AOE,
        NEAREST,
        HERO
    }

    public enum StatusType
    {
        PROTECTED,
        STUN,
        ICE_SHIELD,
        EVASIVE,
        BULLS_EYE,
        NEXT_ATTACK_STUNS
    }

    /// <summary>
    /// The explicit numbers fix the stored values (BASE 0, STATUS 1, INVOKE_DARKNESS 2, ATTACK_BUFF
    /// 3). Unity serializes enums as integers, so changing them would change what saved data means.
    /// </summary>
    public enum StatType
    {
        BASE,
        ATTACK_BUFF = 3,
        STATUS = 1,
        INVOKE_DARKNESS = 2
    }

    public UnitStats.Name statName;
    [SerializeField]
    public StatModifier modifier;
    public string damageType;
    public int damageAmount;
    public StatBonusData.StatusType status;

    public StatModifier ComputeModifierMetadata(StatModifier.SourceType source, Unit unitSource)
    {
        // Copies value, type and duration and then replaces the source kind and the source unit.
        return new StatModifier(modifier) {unitSource = unitSource, source = source};
    }
}

[Serializable]
public struct StatModifier
{
    // INSTANCE DATA
    
    [SerializeField]
    public float value;
    [SerializeField]
    public Type type;
    public int duration;
    public SourceType source;

    public Unit unitSource;


    // TYPES

    public enum Type
    {
        /// <summary>
        /// As with StatType, the numbers are explicit: TEMPORARY is 2 and THIS_COMBAT is 3.
        /// </summary>
        PERMANENT,
        THIS_RUN,
        THIS_COMBAT = 3,
        TEMPORARY = 2
    }
    
    public enum SourceType
    {
        UNDEFINED, RELIC, UNIT, COLLECTIBLE, POWER
    }


    // CONSTRUCTION

    public StatModifier(float value, SourceType source) : this(value, Type.PERMANENT, source) { }
    /// <summary>
    /// All constructors end in the full one below. Forms taking a duration make TEMPORARY
    /// modifiers, and forms taking a Unit set the source kind to UNIT.
    /// </summary>
    public StatModifier(float value, Unit source) : this(value, Type.PERMANENT, source) { }
    public StatModifier(float value, int duration, SourceType source) : this(value, Type.TEMPORARY, source, duration) { }
    public StatModifier(float value, int duration, Unit unitSource) : this(value, Type.TEMPORARY, SourceType.UNIT, duration, unitSource) { }
    public StatModifier(float value, Type type, Unit unitSource, int duration = 0) : this(value, type, SourceType.UNIT, duration, unitSource) { }

    public StatModifier(StatModifier other)
    {
        value = other.value;
        type = other.type;
        duration = other.duration;
        source = other.source;
        unitSource = other.unitSource;
    }
    
    public StatModifier(float value, Type type, SourceType source, int duration = 0, Unit unitSource = null)
    {
        this.value = value;
        this.type = type;
        this.duration = duration;
        this.source = source;
        this.unitSource = unitSource;
    }

    /// <summary>
    /// These operators let modifiers be added to floats or to each other; the result is always a
    /// float.
    /// </summary>
    public static implicit operator float(StatModifier s) => s.value;    
    public static float operator +(StatModifier a, StatModifier b) => a.value + b.value;
    public static float operator +(float a, StatModifier b) => a + b.value;
    public static float operator +(StatModifier a, float b) => a.value + b;
}
