/*
 * Spawns a copy of a unit prefab on the free tile closest to the spawner. SpawnEnemy does this at
 * once; SpawnEnemyNextTurn first shows a rune effect and queues a turn trigger that calls
 * SpawnEnemy one turn later. Spawners register in Managers.U.spawners on Start and unregister on
 * destroy, which also removes the rune and the squad link. Once the main quest is completed,
 * nothing more is spawned.
 */
using System.Linq;
using Renrovio.CoolUtils;
using UnityEngine;

public class EnemySpawner : MonoBehaviour
{
    public Unit UnitPrefab;
    public bool setInitialDelay;
    public int initialDelay;
    public bool destroyAfterSpawn;

    public bool editState;
    public GameObject spotFX;
    
    public UnitSquad squad;
    
    /// <summary>
    /// Recomputed on every read, so it follows the spawner and any change in tile occupancy.
    /// </summary>
    public Tile tile => GeometryUtils.ClosestFreeTile(transform.position);
    public Vector3 pos => tile.highPos;
    
    public bool hasSpawnedAtLeastOnce;
    public TurnTrigger delayedTrigger;
    public GameObject visuals;
    public void UpdateVisuals()
    {
        // Deletes every Unit under visuals, inactive ones included. If DestroyImmediate throws,
        // the object is only deactivated.
        DelayUtils.ForEach(visuals.GetComponentsInChildren<Unit>(true).Select(u => u.gameObject), (go) =>
        {
            try
            {
                DestroyImmediate(go);
            }
            catch
            {
                go.SetActive(false);
            }
        });
    }

    public void Start()
    {
        Managers.U.spawners.Add(this);
        visuals.SetActive(false);
    }

    public void OnDestroy()
    {
        Managers.U.spawners.Remove(this);
        Destroy(spotFX?.gameObject);
        
        squad?.RemoveSpawner(this);
    }
    
    public void SpawnEnemyNextTurn()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        
        if (Managers.L.mainQuest.completed) return;
        
        SpawnSpotFX();

        // Fires after a delay of 1, with orderInPhase 1000, and calls SpawnEnemy.
        delayedTrigger = new TurnTrigger()
        {
            orderInPhase = 1000,
            delay = 1,
            crashContext = "spawn enemy delayed trigger : " + name,
            onTrigger = SpawnEnemy
        };
        
        Managers.U.triggersNextTurn.Add(delayedTrigger);
    }

    public void SpawnEnemy()
    {
        if (!isActiveAndEnabled)
        {
            return;
        }
        
        // The rune is swapped for the burst effect before the quest check, so it is cleared even
        // when no unit appears.
        if (spotFX != null) SpawnBurstFX();
        
        if (Managers.L.mainQuest.completed) return;
        
        if (UnitPrefab == null)
        {
            Debug.LogError("Spawner has null unit");
            return;
        }

        // The free tile is found again at spawn time, because it may have been taken since the
        // rune appeared.
        var t = GeometryUtils.ClosestFreeTile(transform.position);

        hasSpawnedAtLeastOnce = true;
        
        Unit unit = Instantiate(UnitPrefab, t.highPos, transform.rotation, transform.parent);

        unit.unitPrefab = UnitPrefab;

        Managers.U.AddUnit(unit);
        
        if (squad != null)
        {
            // The squad's idle setting is applied before the unit joins the squad and before the
            // spawn event fires.
            unit.ai.SetIdle(squad.spawnIdle, false);
        }
        
        Managers.U.OnEnemySpawned.Invoke();

        squad?.AddUnitToSquad(unit);

        
        if (setInitialDelay)
        {
            // A negative initialDelay is clamped to 0.
            unit.ai.delayLeft = Mathf.Max(0, initialDelay);
        }
        if (destroyAfterSpawn)
        {
            Destroy(gameObject);
        }
    }

    public void SpawnBurstFX()
    {
        // Removes the waiting rune, then plays the prefab's spawn effect if it has one.
        Destroy(spotFX?.gameObject);

        if (!UnitPrefab.data.SpawnFX) return;
        Instantiate(UnitPrefab.data.SpawnFX, pos, Quaternion.identity, Managers.B.VFXHolder);
    }

    public void SpawnSpotFX()
    {
        if (!UnitPrefab.data.SpawnRune) return;
        spotFX = Instantiate(UnitPrefab.data.SpawnRune, pos, Quaternion.identity, Managers.B.VFXHolder);
    }
}
