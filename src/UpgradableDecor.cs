/*
 * Reveals a decor object once a required power reaches level 1 or more. If this is already true at
 * Start the decor appears silently; if it happens later through HUD power updates, it appears with
 * an effect and a punch-scale.
 */
using DG.Tweening;
using UnityEngine;

public class UpgradableDecor : MonoBehaviour
{
    public GameObject decor;
    public Power requirement;
    public GameObject spawnFX;

    void Start()
    {
        Managers.UI.hUD.OnPowersUpdated.AddListener(OnPowersUpdated);

        if (requirement.GetCurrentLevel() > 0)
        {
            decor.SetActive(true);
        }
    }

    private void OnDestroy()
    {
        Managers.UI.hUD?.OnPowersUpdated.RemoveListener(OnPowersUpdated);
    }

    void OnPowersUpdated()
    {
        // The activeInHierarchy check stops repeats, so the effect plays only once; nothing here
        // hides the decor again.
        if (requirement.GetCurrentLevel() > 0 && !decor.activeInHierarchy)
        {
            decor.SetActive(true);
            Instantiate(spawnFX, transform.position - new Vector3(0f, .5f, 0f), Quaternion.identity, transform);
            decor.transform.DOPunchScale(new Vector3(.2f, -.2f, .2f), .5f, 10, 1f);
        }
    }
}
