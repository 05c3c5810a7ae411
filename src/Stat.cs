/*
 * A numeric stat whose value is a base plus the sum of a list of modifiers, readable directly as a
 * float or as a rounded int. Modifiers are added with a type (permanent, this run, this combat or
 * temporary), a source and, for temporary ones, a turn count. DecrementTemporary lowers each
 * temporary duration by one and drops those that reach zero. A modifier with duration 1 is removed
 * after one call.
 */
using System;
using System.Collections.Generic;
using Renrovio.CoolUtils;
using UnityEngine;

[Serializable]
public class Stat
{
    [HideInInspector]
    public bool expand;
    [HideInInspector]
    public string suffix;
    
    public float baseValue;
    public List<StatModifier> modifiers;

    public float value
    {
        // Setting value overwrites only the base; existing modifiers still add on top when it is
        // read back.
        get { return baseValue + Utils.Sum(modifiers); }
        set { baseValue = value; }
    }

    public static implicit operator float(Stat s)
    {
        return s.value;
    }
    
    public static implicit operator int(Stat s)
    {
        return ((float) s.value).Round();
    }
    
    public Stat(float baseValue, string suffix)
    {
        this.baseValue = baseValue;
        this.suffix = suffix;
        modifiers = new List<StatModifier>();
    }

    public void DecrementTemporary()
    {
        for (var i = 0; i < modifiers.Count; i++)
        {
            if (modifiers[i].type == StatModifier.Type.TEMPORARY)
            {
                // StatModifier is a struct, so the list item is replaced with a new copy rather
                // than changed in place.
                modifiers[i] = new StatModifier(modifiers[i].value, modifiers[i].type, modifiers[i].source, modifiers[i].duration-1, modifiers[i].unitSource);
            }
        }
        // Temporary modifiers already at zero or below are removed here too; other types are never
        // removed by this method.
        modifiers.RemoveAll(m => m.duration <= 0 && m.type == StatModifier.Type.TEMPORARY);
    }

    public void SetTotalValueTo(float newValue)
    {
        // Drops every modifier, of any type, so the stat reads exactly newValue.
        modifiers.Clear();
        baseValue = newValue;
    }

    public void AddPermanent(float i, StatModifier.SourceType source)
    {
        // Goes through the two-argument Add, which builds a PERMANENT modifier.
        Add(i, source);
    }
    
    public void AddThisRun(float i, StatModifier.SourceType source)
    {
        modifiers.Add(new StatModifier(i, type: StatModifier.Type.THIS_RUN, source: source));
    }
    
    public void AddThisCombat(float i, StatModifier.SourceType source)
    {
        modifiers.Add(new StatModifier(i, type: StatModifier.Type.THIS_COMBAT, source: source));
    }
    
    public void AddTemporary(float i, int duration, StatModifier.SourceType source)
    {
        Add(i, duration, source);
    }
    
    public void AddTemporary(float i, int duration, Unit source)
    {
        Add(i, duration, source);
    }

    public void Add(StatModifier modifier)
    {
        modifiers.Add(modifier);
    }
    public void Add(float i, StatModifier.SourceType source)
    {
        modifiers.Add(new StatModifier(i, source));
    }
    
    public void Add(float i, int duration, StatModifier.SourceType source)
    {
        modifiers.Add(new StatModifier(i, duration, source));
    }

    public void Add(float i, int duration, Unit source)
    {
        modifiers.Add(new StatModifier(i, duration, source));

    }
    public void Add(float i, Unit source)
    {
        modifiers.Add(new StatModifier(i, source));
    }
}
