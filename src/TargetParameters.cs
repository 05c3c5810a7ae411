/*
 * Serializable targeting settings: target kind, AOE shape and radius, random count, and three
 * ignore flags.
 */
using UnityEngine;

[System.Serializable]
public struct TargetParameters
{
    public EffectTarget effectTarget;
    public bool isAOE;
    public AIBehavior.AOEShape areaShape;
    public int radius;
    public int randomEntityCount;
    public bool ignoreHero;
    public bool ignoreNonUnits;
    public bool ignoreTargetTile;
}
