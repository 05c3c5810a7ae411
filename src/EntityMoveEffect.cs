/*
 * Serializable move settings: one of four push or pull kinds, plus a flag for blocked moves.
 */
using UnityEngine;

[System.Serializable]
public struct EntityMoveEffect
{
    public MoveEffectType moveEffect;
    public bool dealDamageIfCannotMove;

    public enum MoveEffectType
    {
        PushFromPlayer,
        PullToPlayer,
        PushFromAOECenter,
        PullToAOECenter
    };
}
