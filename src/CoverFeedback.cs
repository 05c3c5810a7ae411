/*
 * Shows a marker on a cover tile facing the tile it protects, with intact or broken frames and an
 * optional half or full interior. Every instance adds itself to a static list in Awake and removes
 * itself in OnDestroy. That list supports lookup by tile pair and a two-step cleanup:
 * SetOldInstancesForDestroy flags every instance, and DestroyOldInstances later scales down and
 * destroys those still flagged.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio.CoolerTween;
using UnityEngine;

using static Utils;
using static Renrovio.CoolUtils.DelayUtils;
using static Renrovio.CoolUtils.ListUtils;
using static Renrovio.CoolUtils.Vector3Utils;
using static Renrovio.CoolUtils.T2Utils;
using static Renrovio.CoolerTween.Style;
using static Renrovio.CoolUtils.RandomUtils;
using static UnityEngine.Vector3;

public class CoverFeedback : MonoBehaviour {

    public bool editState;
    public Tile protectedTile;
    public Tile coverTile;
    public bool setForDestroy;

    public GameObject intactFrame;
    public GameObject intactInteriorHalf, intactInteriorFull;
    public GameObject brokenFrame;
    public GameObject brokenInteriorHalf, brokenInteriorFull;
    
    /// <summary>
    /// Returns the broken frame whenever the intact frame is inactive.
    /// </summary>
    public GameObject visuals => !intactFrame.activeSelf ? brokenFrame : intactFrame;

    static List<CoverFeedback> _instances;
    public static List<CoverFeedback> instances => _instances ?? (_instances = new List<CoverFeedback>());

    public void Awake() => instances.Add(this);
    public void OnDestroy() => instances.Remove(this);

    public void Init(Tile newCoverTile, Tile newProtectedTile) {
        coverTile = newCoverTile;
        protectedTile = newProtectedTile;
        name = $"Cover Feedback {protectedTile.pos}";
        SpawnVisuals();
    }

    public void DestroyGracefully() {
        // Unregisters at once, so lookups stop finding this marker during the fade. Unity's own
        // OnDestroy call later removes it again, which leaves the list unchanged.
        OnDestroy();
        DestroyVisuals(0.3f);
        this.Wait(0.3f, () => Destroy(gameObject));
    }

    public void UpdateVisuals(bool isBroken, bool hasInterior, bool isFull) {
        brokenFrame.SetActive(isBroken);
        // At most one interior object is active: it needs hasInterior, and isFull picks full over
        // half. The broken flag selects the frame set.
        brokenInteriorHalf.SetActive(isBroken & hasInterior & !isFull);
        brokenInteriorFull.SetActive(isBroken & hasInterior & isFull);
        
        intactFrame.SetActive(!isBroken);
        intactInteriorHalf.SetActive(!isBroken & hasInterior & !isFull);
        intactInteriorFull.SetActive(!isBroken & hasInterior & isFull);
    }

    public void SpawnVisuals() {
        visuals.transform.localScale = zero;
        visuals.ScaleTo();
    }
    
    public void DestroyVisuals(float duration) {
        visuals.ScaleTo(0, 0.3f, SquareOut);
    }

    public static void SetOldInstancesForDestroy() => instances.ForEach(cf => cf.setForDestroy = true);

    public static void DestroyOldInstances() {
        // Iterates over a copy, because each DestroyGracefully removes its marker from the list
        // being enumerated.
        instances.Where(cf => cf.setForDestroy).Clone().ForEach(cf => cf.DestroyGracefully());
    }

    public static CoverFeedback FindExisting(Tile coverTile, Tile protectedTile) {
        return instances.FirstOrDefault(cf => cf.protectedTile == protectedTile && cf.coverTile == coverTile);
    }

    public static CoverFeedback CreateNew(Tile coverTile, Tile protectedTile) {
        Vector3 pos = coverTile.highPos;
        // Rotates the marker about Y toward the protected tile. A protected tile offset of (0, 1)
        // gives 0 degrees, and (1, 0) gives 90.
        float angle = Vector2.SignedAngle(protectedTile.pos - pos.ToPos(), Vector2.up);
        var rot = Quaternion.Euler(0, angle, 0);
        CoverFeedback cf = Instantiate(Managers.B.coverFeedbackPrefab, pos, rot, Managers.B.coverHolder);
        cf.Init(coverTile, protectedTile);
        return cf;
    }
}
