/*
 * Turn contract: an order within the phase, a start, and an optionally forced finish.
 */
using DamageNumbersPro;
using Unity.VisualScripting;
using UnityEngine;

public interface ITurnBaseEntity
{
    int GetOrderInPhase();
    void StartTurn();
    void FinishTurn(bool force = false);
}
