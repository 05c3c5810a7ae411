/*
 * Runs a summoned owl turret. It scales in on spawn and turns toward a target tile when told to
 * attack. Attack stores the target and whether the shot succeeds, and ShootProjectile and
 * ProjectileImpact read both later, so Attack must run first. On impact the shot damages the
 * target's entity on success or strikes its cover on a miss. Every impact path decrements the
 * hero's sentProjectiles count once. Despawn scales the owl out and destroys it after 0.3 s.
 */
using System.Collections.Generic;
using DG.Tweening;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;

public class TurretOwl : MonoBehaviour
{
    public Animator animator;
    public UnityEvent OnSpawn;
    public UnityEvent OnDisappear;
    public UnityEvent OnShoot;
    public UnityEvent OnProjectileImpact;

    [HideInInspector]
    public Tile projectileTarget;
    [HideInInspector]
    public bool succeed;

    public void Attack(bool succeed, Tile target)
    {
        projectileTarget = target;
        this.succeed = succeed;
        LookTowards(target);
        animator.SetTrigger("ATTACK");
        OnShoot.Invoke();
    }

    public void LookTowards(Tile target)
    {
        // Facing uses the direction from the hero's tile to the target, not from the owl's own
        // position.
        transform.rotation = Quaternion.LookRotation(target.worldPos - Managers.HERO.tile.worldPos, Vector3.up);
    }

    public void ShootProjectile()
    {
        Vector3 projectileSpawnPosition = transform.position;

        // The projectile spawns at the owl and is parented to it.
        Projectile projectile = Instantiate(Managers.U.powerData.TurretOwlProjectile, projectileSpawnPosition, Quaternion.identity, transform);

        projectile.OnImpactTry.AddListener(ProjectileImpact);
        projectile.FireAt(projectileTarget, succeed);
    }

    public void Start()
    {
        OnSpawn.Invoke();
        SoundUtils.OneShot(Managers.HERO.player.heroSounds.owlSpawn, transform.position);
        transform.localScale = Vector3.zero;
        this.ScaleTo(Vector3.one, 0.3f, Style.EaseOutBack);
    }

    public void ProjectileImpact()
    {
        // There is nothing to hit when a successful shot's tile has no entity, or a missed shot's
        // tile has no cover. In that case only the projectile count and the impact event are
        // handled.
        if (succeed && projectileTarget.entity == null || !succeed && projectileTarget.cover == null)
        {
            Managers.HERO.sentProjectiles--;
            OnProjectileImpact.Invoke();
            return;
        }

        // Damage starts at 1 and is multiplied by the TurretExposedMultiplier stat when the target
        // counts as exposed, so a stat of 3 gives 3.
        int multiplier = 1;
        if (PowerUtilsPlayer.HasTurretExposedMultiplier(Managers.HERO.player, projectileTarget.entity))
        {
            multiplier *= Managers.S.currentRun.GetAdvancedStat(PowerEffectChangeStat.AdvancedStat.TurretExposedMultiplier);
        }
        Attack attack = new Attack(Managers.HERO, Managers.HERO.tile, projectileTarget, projectileTarget);
        List<Attack.EntityHit.Damage> damages = new List<Attack.EntityHit.Damage>();
        // The damage type is the run's type for the MaxOwlCount stat, and each damage entry is
        // then passed to ApplyParchmentBuffs.
        damages.Add(new Attack.EntityHit.Damage(multiplier, AttackUtils.DamageSource.Power, Managers.S.currentRun.GetDamageType(PowerEffectChangeStat.AdvancedStat.MaxOwlCount), false));
        damages.ForEach(AttackUtils.ApplyParchmentBuffs);

        if (succeed)
        {
            attack.entityHits.Add(new Attack.EntityHit(Managers.HERO, projectileTarget.damageableEntity, global::Attack.HitResult.Successful, false, damages));
        }
        else
        {
            attack.coverHits.Add(new Attack.CoverHit(Managers.HERO, projectileTarget, new Attack.EntityHit(Managers.HERO, projectileTarget.damageableEntity, global::Attack.HitResult.Missed, false, damages)));
        }

        // Hits are applied from cloned lists. The target's entity and cover are null-checked at
        // each hit, and a cover hit calls TakeHit with 0 and the hero.
        attack.entityHits.Clone().ForEach((h) =>
        {
            projectileTarget?.damageableEntity?.TakeAttackDamage(h);
        });
        attack.coverHits.Clone().ForEach((h) =>
        {
            projectileTarget?.cover?.TakeHit(0, Managers.HERO);
        });
        Managers.HERO.sentProjectiles--;
        OnProjectileImpact.Invoke();
    }

    public void Despawn()
    {
        OnDisappear.Invoke();
        SoundUtils.OneShot(Managers.HERO.player.heroSounds.owlDespawn, transform.position);
        this.ScaleTo(Vector3.zero, 0.3f, Style.EaseIn);
        // Destruction waits 0.3 s, the same length as the scale-out tween.
        DelayUtils.Wait(this, 0.3f, () => Destroy(gameObject));
    }
}
