/*
 * Places a darkness effect on the grid tile under this object and takes part in turns as a turn
 * entity. Start registers it on that tile and in the turn list, then activates it. When
 * dissipated, it removes its visuals and counts down its turns, reactivating when the count
 * reaches zero. If dissipateDefinitely is set, it instead leaves its tile and destroys itself
 * shortly after dissipating.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using static Renrovio.CoolUtils.DelayUtils;

using Random = UnityEngine.Random;

public class DarknessArea : MonoBehaviour, ITurnBaseEntity {

    public bool dissipateDefinitely;
    public int darknessPrecisionLoss;
    public int dissipatedDuration;
    public GameObject darknessVisualsPrefab;
    public GameObject fxDissipate, fxActivate;
    
    public bool editState;
    public bool isDissipated;
    public int currentDelay;
    public Tile tile;
    public List<GameObject> visuals;

    public UnityEvent OnDissipate;
    public UnityEvent OnActivate;

    void Start() {
        tile = Managers.B.grid.Get(new Vector2Int(Mathf.RoundToInt(transform.position.x), Mathf.RoundToInt(transform.position.z)));
        tile.darknessArea.Add(this);

        // Marks the area dissipated first, because Activate returns early unless the area is
        // dissipated.
        isDissipated = true;
        Managers.U.otherTurnEntities.Add(this);
        Activate();
    }
    
    public void Dissipate() {
        if (isDissipated) return;
        
        isDissipated = true;
        OnDissipate.Invoke();
        
        // Example with a duration of 2: the next turn lowers it to 1, and the turn after reaches 0
        // and reactivates. A duration of 0 or 1 reactivates on the first turn.
        currentDelay = dissipatedDuration;
        visuals.ForEach(Destroy);
        visuals.Clear();

        if (fxDissipate != null) 
            Instantiate(fxDissipate, tile.highPos, Quaternion.identity, transform);

        if (dissipateDefinitely) {
            // Leaves the tile at once, so the tile no longer counts this area during the 0.5 s
            // before destruction.
            tile.darknessArea.Remove(this);
            this.Wait(0.5f, () => {
                Destroy();
            });
        }
    }

    public void Destroy() {
        // Removed from both turn lists, so the turn loop never reaches a destroyed entity.
        Managers.U.otherTurnEntitiesWaitingForTurn.Remove(this);
        Managers.U.otherTurnEntities.Remove(this);
        Destroy(gameObject);
    }

    public void Activate() {
        if (!isDissipated) return;
        
        isDissipated = false;
        if (fxActivate != null) 
            Instantiate(fxActivate, tile.highPos, Quaternion.identity, transform);
        OnActivate.Invoke();

        visuals.Add(Instantiate(darknessVisualsPrefab, tile.highPos, Quaternion.identity, transform));
    }

    public int GetOrderInPhase() => 1000;

    public void StartTurn() {
        // An active area has nothing to do on its turn and hands it back immediately.
        if (!isDissipated) {
            FinishTurn();
            return;
        }
        currentDelay--;

        if (currentDelay <= 0) 
            Activate();
        
        FinishTurn();
    }

    public void FinishTurn(bool force = false) {
        // Advances the turn only if this area is the entity whose turn is being played.
        if ((DarknessArea)Managers.U.playingEntity == this) 
            Managers.U.NextTurn();
    }
}
