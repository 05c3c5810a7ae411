/*
 * Heals by calling Interact on the health pack reward component of the mango prefab asset, and
 * repeats that heal on every upgrade.
 */
using UnityEngine;

public class PowerEffectHeal : PowerEffect
{
    public override bool CanActivate()
    {
        return true;
    }

    public override void Activate()
    {
        Managers.B.data.mangoPrefab.gameObject.GetComponent<HealthPackReward>().Interact();
    }

    public override void Upgrade()
    {
        Activate();
    }
}
