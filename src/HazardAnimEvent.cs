/*
 * Raises OnHazardImpact when HazardImpact is called, then destroys its own object two seconds
 * later.
 */
using Renrovio.CoolUtils;
using UnityEngine;
using UnityEngine.Events;

public class HazardAnimEvent : MonoBehaviour
{
    public UnityEvent OnHazardImpact;

    public void HazardImpact()
    {
        OnHazardImpact.Invoke();
        
        this.Wait(2, () =>
        {
            Destroy(gameObject);
        });
    }
}
