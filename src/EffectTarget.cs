using UnityEngine;

public enum EffectTarget
{
    Hero,
    Enemy,
    TargetTile,
    CoverHit,
    /// <summary>
    /// Unity stores enum fields as integers, so these explicit values keep existing assets stable:
    /// CoverHit is 3, TargetOrCover is 9, and RandomEntity restarts at 4, which puts
    /// LineFromHeroToTarget at 8. New members must not reuse 9 or any earlier number.
    /// </summary>
    TargetOrCover = 9, // For moving (coverhit can be a valid target here)
    RandomEntity = 4,
    AllExposed,
    All,
    RandomExposed,
    LineFromHeroToTarget
}
