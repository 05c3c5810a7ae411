/*
 * Contract for tile-based entities with health that can be damaged, healed, pushed and protected;
 * implementers supply all of the behavior.
 */
using DamageNumbersPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Diagnostics;


public interface IDamageableEntity
{
    int GetCurrentHealth();
    int GetMaxHealth();
    int GetHealthbarWidth();
    bool GetUndamageable();
    bool GetPhysicallyNotOnTile();
    bool GetProtected();
    bool GetTakeOnlyOneDamageWhenHurt();

    void SetProtection(bool newProtection);

    // Receive Damage and Visually Show
    void TakeAttackDamage(Attack.EntityHit hit, Attack inAttack = null);

    // Receive Damage with Feedback
    void TakeDamage(int amount, AttackUtils.DamageSource source, Unit damageDealer, TextFeedback.Color color = TextFeedback.Color.NONE);

    // Death Impact
    void DeathImpact(Unit damageDealer, float delay = 0);
    void Heal(int amount);
    // Add or Remove HP
    void AddHealth(int amount, bool instant = false);

    /// <summary>
    /// Optional defaults declared here apply to calls made through the interface type, whatever
    /// defaults an implementer declares.
    /// </summary>
    void SetHealth(int amount, bool instant = false);
    AIInfoBox TryGetInfoBox();
    /// <summary>
    /// Previewed damage is set and read back as a pair; how it is stored is up to implementers.
    /// </summary>
    void SetPreviewedDamage(int amount);
    int GetPreviewedDamage();

    /// <summary>
    /// Push takes a grid offset vector; the flag asks for damage when the move is blocked.
    /// </summary>
    void PushBy(Vector2Int movementVector, bool damageIfCantMove);
    void DealPushDamage(int tileCount, Vector2Int movementVector);
    public Tile GetTile();
}
