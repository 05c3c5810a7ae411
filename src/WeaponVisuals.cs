/*
 * Holds a weapon's visual hooks and plays them around the hero's attack. Init registers the
 * weapon's renderers with the hero, then spawns its post-process volume and swaps in its animator.
 * AttackAnim spawns the muzzle flash and shell casing, AttackTry marks the struck spot, and
 * AttackImpact and AttackMiss fire their events. Every step after renderer registration returns
 * early when the level disables weapons. Positions and targets are read from the hero's current
 * attack on each access.
 */
using System.Linq;
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using UnityEngine.Rendering;

public class WeaponVisuals : MonoBehaviour
{
    public UnityEvent OnShootProjectile;
    public UnityEvent OnAttackTry;
    public UnityEvent OnAttackImpact;
    public UnityEvent OnAttackMiss;
    public UnityEvent OnReload;
    public Color powerFlickerColor = Color.white;
    public bool shootProjectile;
    public float reloadDuration = 0.5f;
    public Vector3 shootPosOffset;
    public bool projectileIsVisible;
    public bool muzzleFlashIgnoresYRotation;
    public Transform projectilePlaceholder;
    public GameObject shellCasingFXPrefab;
    public GameObject muzzleFlashFXPrefab;
    public Volume postProcessPrefab;
    public GameObject pickupFXPrefab;
    public Projectile projectilePrefab;

    public AnimatorOverrideController animatorOverride;
    /// <summary>
    /// The offset is in the hero body's local axes, so (0, 1, 0.5) means one unit up and half a
    /// unit forward from the hero's position.
    /// </summary>
    public Vector3 shootPosition => Managers.HERO.transform.position + shootPosOffset.x * Managers.HERO.body.right + shootPosOffset.y * Managers.HERO.body.up + shootPosOffset.z * Managers.HERO.body.forward;
    public Quaternion shootDirection => QuaternionUtil.LookAt(Managers.HERO.tile.worldPos, heroIntendedTarget.worldPos);
    public Tile heroIntendedTarget => Managers.HERO?.attack?.intendedMainTarget?.GetTile();
    /// <summary>
    /// On a successful attack the actual target is the intended one. Otherwise it is the first
    /// cover hit's tile, or null when there is none.
    /// </summary>
    public Tile heroActualTarget => (Managers.HERO?.attack?.isSuccessful == true) ? (Managers.HERO?.attack?.intendedMainTarget?.GetTile()) : Managers.HERO?.attack?.coverHits?.FirstOrDefault()?.target;
    public GameObject impactPosition;
    public LocalizedString localizedName;
    /// <summary>
    /// The marker height is fixed at 0.75 above the tile's position, and a null tile maps to the
    /// origin.
    /// </summary>
    public Vector3 HitPos(Tile tile) => (tile == null) ? Vector3.zero : ((tile).transform.position).WithY(0.75f);

    /// <summary>
    /// Weapons without an override controller use the default hero animator.
    /// </summary>
    public RuntimeAnimatorController anim => animatorOverride != null ? animatorOverride : Managers.U.data.defaultHeroAnimator;

    public Sprite smallIcon;
    public Sprite bigIcon;
    public void Init()
    {
        // Renderers are registered before the enableWeapons check, so the hero tracks them even
        // when weapons are off.
        Managers.HERO.renderers.Add(GetComponentsInChildren<Renderer>().ToList());
        if (!Managers.L.data.enableWeapons)
        {
            return;
        }
        // The weapon volume goes under the same parent as the danger post-process volume and is
        // stored on the camera manager.
        Managers.CAM.weaponPostProcess = postProcessPrefab?.Instantiate(Managers.CAM.transform.position, Quaternion.identity, Managers.CAM.dangerPostProcess.transform.parent);
        Managers.HERO.animator.runtimeAnimatorController = anim;
        Managers.HERO.UpdateCoverAnim();
    }

    public void AttackAnim()
    {
        if (!Managers.L.data.enableWeapons)
        {
            return;
        }
        muzzleFlashFXPrefab?.Instantiate(shootPosition, shootDirection, Managers.B.VFXHolder);
        // Casings spawn at the weapon, tipped 90 degrees on X with a random yaw.
        shellCasingFXPrefab?.Instantiate(transform.position, Quaternion.Euler(90, RandomUtils.Random(this, 360), 0), Managers.B.shellCasingsHolder);
        // Only a visible projectile is hidden and reloaded here. The placeholder reappears after
        // reloadDuration, which defaults to 0.5 s.
        if (shootProjectile && projectileIsVisible)
        {
            ShootProjectileAndReload();
        }
    }
    
    public void ShootProjectileAndReload()
    {
        projectilePlaceholder?.SetActive(false);
        OnShootProjectile.Invoke();
        DelayUtils.Wait(this, reloadDuration, Reload);
    }

    public void Reload()
    {
        projectilePlaceholder?.SetActive(true);
        OnReload.Invoke();
    }

    public void AttackTry()
    {
        if (!Managers.L.data.enableWeapons)
        {
            return;
        }
        if (impactPosition != null)
        {
            SpawnImpactPosition();
        }
        OnAttackTry.Invoke();
    }

    public void AttackImpact()
    {
        if (!Managers.L.data.enableWeapons)
        {
            return;
        }
        OnAttackImpact.Invoke();
    }

    public void AttackMiss()
    {
        if (!Managers.L.data.enableWeapons)
        {
            return;
        }
        OnAttackMiss.Invoke();
    }

    public void SpawnImpactPosition()
    {
        // A miss that hits no cover has no struck tile, so no marker is spawned.
        if (heroActualTarget == null) return;
        Quaternion rotation = QuaternionUtil.LookAt(heroActualTarget.worldPos, Managers.HERO.tile.worldPos);
        // The marker faces back toward the hero's tile and is destroyed after 5 s.
        Destroy(impactPosition.Instantiate(HitPos(heroActualTarget), rotation, Managers.B.VFXHolder), 5f);
    }
}
