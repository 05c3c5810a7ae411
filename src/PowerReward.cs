/*
 * Opens the power choice menu when the hero picks up a reward. Interact pauses play, switches
 * input to the standby layer, adds the hero to unitsWaitingForTurn, and after 0.25 s shows either
 * a cached selection or a freshly generated one. GetPowersList builds fresh lists, returning the
 * fixed power if one is set or three picks chosen by type. LoadCachedPowerList and
 * LoadCachedWeaponList rebuild cached lists from saved name keys. GetPowerType maps the reward
 * type to the menu's power type. At Start, an Arcana reward in a WeaponReward room with weapons
 * enabled spawns the weapon prefab and destroys itself.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolerTween;
using Renrovio.CoolUtils;
using Sirenix.OdinInspector;
using UnityEngine;

public class PowerReward : MonoBehaviour {
    public enum Type {
        None,
        Arcana,
        Relic,
        Upgrade,
        ArcanaUpgrade,
        Scroll,
        MinorPower,
        Weapon,
        TypedPower,
        TypedScroll
    }
    public enum PowerPool {
        NewPower, UpdatedPower, PrerequisitePower
    }

    public Type type;
    public string powerType;
    public bool editState;
    
    /// <summary>
    /// When set, GetPowersList offers only this power, whatever the type.
    /// </summary>
    public Power power;
    public GameObject weaponPrefab;

    public void Start() {
        if (type != Type.Arcana) { return; }
        if (Managers.L.data.enableWeapons && Managers.L.GetCurrentRoomType() == ProcDifRoom.Type.WeaponReward) {
            PrefabUtils.Instantiate(weaponPrefab, transform.position, Quaternion.identity, null);
            Destroy(gameObject);
        }
    }

    public void Interact() {
        Managers.L.RequestPause();
        Managers.INPUT.SetLayerActive(InputManager.Layer.Standby, true);
        Managers.HERO.OnPickUpPearl.Invoke();
        Managers.U.unitsWaitingForTurn.Add(Managers.HERO);
        Managers.CAM.SetCardPostProcessWeightTo(1, 2f);
        List<Power.PowerQuality> qualities = new List<Power.PowerQuality>();
        // Both loaders assign the out argument, so the empty list created above is always
        // replaced.
        List<Power> cachedPowers = type == Type.Weapon ? LoadCachedWeaponList(out qualities) : LoadCachedPowerList(out qualities);
        if (NeedGenerateNewPowers(cachedPowers)) {
            // Only Scroll and MinorPower draw three fresh mixed-bag qualities; other types keep
            // what the cache loader returned. If that list is shorter than three, GetPowersList
            // uses three Common qualities internally, but the loop and menu below still use this
            // list.
            if (type == Type.Scroll || type == Type.MinorPower) {
                qualities = ListUtils.GenerateList(3, PowerUtilsPlayer.GetMixedBagPowerQuality);
            }
            DelayUtils.Wait(this, 0.25f, () => {
                var powers = GetPowersList(qualities);
                for (int i = 0; i < qualities.Count; i++) {
                    // Caps quality so an upgrade cannot exceed the max level. With max 5 and
                    // current level 3, quality is capped at 1; a power at max is held at Common.
                    if (powers[i] != null && powers[i].canUpgrade && powers[i].maxLevel > 0) {
                        var levelsToMax = powers[i].maxLevel - powers[i].GetCurrentLevel();
                        qualities[i] = (Power.PowerQuality) Mathf.Max((int) Power.PowerQuality.Common, Mathf.Min((int) qualities[i], levelsToMax - 1));
                    }
                }
                Managers.UI.OpenPowersMenu(powers, GetPowerType(), true, qualities);
            });
        } else {
            DelayUtils.Wait(this, 0.25f, () => {
                // The cached list reopens with its stored qualities; the third argument is true
                // only when no rerolls were used, and rerolled is set when some were.
                Managers.UI.OpenPowersMenu(cachedPowers, GetPowerType(),
                    Managers.S.currentRun.cachedUsedRerolls == 0, qualities:qualities,
                    rerolled: Managers.S.currentRun.cachedUsedRerolls > 0, loadedCachedPowers:true);
            });
        }
        
        PowerUtilsPlayer.TriggerConditionalTriggersOnTile(ConditionalTriggerPower.TriggerCondition.OnPickCollectible, Managers.HERO.tile);
    }

    /// <summary>
    /// A cache is reused only in the hub or a PowerReward room; anywhere else a new selection is
    /// generated even if one is cached.
    /// </summary>
    public static bool NeedGenerateNewPowers(List<Power> cachedPowers) {
        if (cachedPowers == null || cachedPowers.IsEmpty()) { return true; }
        if (Managers.B.isHub || Managers.L.GetCurrentRoomType() == ProcDifRoom.Type.PowerReward) {
            return false;
        }
        return true;
    }

    public List<Power> GetPowersList(List<Power.PowerQuality> qualities = null) {
        if (power != null) {
            return power.ToSingletonList();
        }
        // A null list or one with fewer than three qualities becomes three Common. Only Scroll and
        // MinorPower consume the qualities; Weapon and the typed variants draw three by other
        // means, and every other type, Arcana included, gets an empty list.
        if (qualities == null || qualities.Count < 3) {
            qualities = ListUtils.GenerateList<Power.PowerQuality>(3, () => Power.PowerQuality.Common);
        }
        return type switch {
            Type.Scroll => PickPowers(qualities),
            Type.MinorPower => PickPowers(qualities),
            Type.Weapon => Managers.L.RandomWeapons(3),
            Type.TypedPower => Managers.L.RandomPowersOfElement(3, powerType),
            Type.TypedScroll => Managers.L.RandomScrollsOfElement(3, powerType),
            _ => new List<Power>()
        };
    }

    /// <summary>
    /// Draws one power per quality and passes the picks made so far in res to each draw. Scroll
    /// draws from a new random pool each time, and MinorPower from the NewPower pool. For any other
    /// type res stays empty.
    /// </summary>
    private List<Power> PickPowers(List<Power.PowerQuality> qualities = null) {
        List<Power> res = new List<Power>();
        for (int i = 0; i < qualities.Count; i++) {
            var pool = Managers.L.data.GetRandomPool();
            if (type == Type.Scroll) {
                Power scroll = Managers.L.PickOneScrollOrUpgradable(pool, qualities[i], res);
                res.Add(scroll);
            }
            if (type == Type.MinorPower) {
                Power scroll = Managers.L.PickOnePower(PowerPool.NewPower, qualities[i], res);
                res.Add(scroll);
            }
        }
        return res;
    }

    /// <summary>
    /// Each cached name is looked up first among minor powers, then among parchments. An unknown
    /// name is skipped together with its quality, so the two lists stay aligned index by index.
    /// </summary>
    public List<Power> LoadCachedPowerList(out List<Power.PowerQuality> qualities) {
        List<Power> res = new List<Power>();
        List<Power.PowerQuality> qual = new List<Power.PowerQuality>();
        Managers.S.currentRun.cachedPowerSelection.ForEach(pair => {
            if (Managers.L.data.allMinorPowers.Any(p => p.name == pair.Key)) {
                res.Add(Managers.L.data.allMinorPowers.First(p => p.name == pair.Key));
            } else if (Managers.L.data.allParchments.Any(p => p.name == pair.Key)) {
                res.Add(Managers.L.data.allParchments.First(p => p.name == pair.Key));
            } else { return; }
            qual.Add(pair.Value);
        });
        qualities = qual;
        
        return res;
    }

    public List<Power> LoadCachedWeaponList(out List<Power.PowerQuality> qualities) {
        List<Power> res = new List<Power>();
        List<Power.PowerQuality> qual = new List<Power.PowerQuality>();
        // The weapon cache comes from the persistent save, not the current run, and names resolve
        // against WIP weapons when enableWipWeapons is on.
        Managers.S.save.cachedWeaponSelection.ForEach(pair => {
            var sourceList = Managers.S.buildData.gameConfig.enableWipWeapons ? 
                Managers.L.data.allWipWeapons : Managers.L.data.allWeapons;
            if (sourceList.Any(p => p.name == pair.Key)) {
               res.Add(sourceList.First(p => p.name == pair.Key));
            } else { return; }
            qual.Add(pair.Value);
        });
        qualities = qual;
        
        return res;
    }

    /// <summary>
    /// TypedPower maps to MinorPower and TypedScroll to Scroll; every other type, Arcana included,
    /// falls back to MinorPower.
    /// </summary>
    public Power.Type GetPowerType() {
        return type switch {
            Type.Scroll => Power.Type.Scroll,
            Type.MinorPower => Power.Type.MinorPower,
            Type.Weapon => Power.Type.Weapon,
            Type.TypedPower => Power.Type.MinorPower,
            Type.TypedScroll => Power.Type.Scroll,
            _ => Power.Type.MinorPower
        };
    }
}
