/*
 * Spawns hazard prefabs on random tiles of a tile area while its loop is active. Each loop step is
 * a TurnTrigger queued for the next turn that calls OnStartTurn; that method counts down a random
 * delay, spawns when the delay reaches zero, queues the next step and finishes the playing trigger
 * 0.1 s later. Spawn counts are capped by maxCovers minus currentCovers, which is tracked through
 * each hazard's OnCreateCover and the cover's destruction event. Completing a quest stops the
 * loop, and the next pending step then only ends its turn.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio;
using Renrovio.CoolUtils;
using UnityEngine;

public class HazardArea : MonoBehaviour
{
    public TileArea spawnArea;

    public GameObject hazardPrefab;

    public int minSpawnDelay;
    public int maxSpawnDelay;

    public int minSpawnCount;
    public int maxSpawnCount;

    public bool startActive;

    /// <summary>
    /// Zero or less disables the cap in Spawn.
    /// </summary>
    public int maxCovers;

    public bool editState;

    public bool isLooping;
    public int currentDelay;
    public int currentCovers;

    private void Start()
    {
        if (startActive)
        {
            ActivateSpawnLoop();
        }
        
        Managers.L.OnQuestComplete.AddListener(DeactivateSpawnLoop);
    }

    public void BakeTileArea()
    {
        spawnArea.Update(gameObject);
    }

    public void ActivateSpawnLoop()
    {
        // The guard keeps a second activation from starting a parallel chain of turn triggers.
        if (isLooping) return;
        isLooping = true;

        SetDelay();
        AddTriggerNextTurn();
    }

    public void DeactivateSpawnLoop()
    {
        if (!isLooping) return;
        isLooping = false;
    }

    public void OnStartTurn()
    {
        // The loop has stopped, so the already queued trigger just ends its turn and queues no
        // follow-up.
        if (!isLooping)
        {
            if (Managers.U.playingTrigger != null && Managers.U.playingTrigger.hazardArea == this)
            {
                Managers.U.playingTrigger.FinishTurn();
            }

            return;
        }
        
        // Example: a delay of 2 spawns on the second turn, then a new delay is rolled.
        currentDelay--;
        if (currentDelay <= 0)
        {
            Spawn();
            SetDelay();
        }

        AddTriggerNextTurn();
        this.Wait(0.1f,
            () =>
            {
                if (Managers.U.playingTrigger != null && Managers.U.playingTrigger.hazardArea == this)
                {
                    Managers.U.playingTrigger.FinishTurn();
                }
            });
    }

    public void AddTriggerNextTurn()
    {
        TurnTrigger t = new()
        {
            orderInPhase = 2,
            delay = 1,
            hazardArea = this,
            crashContext = "hazard area trigger next turn" 
        };
            
        t.onTrigger += OnStartTurn;
        Managers.U.triggersNextTurn.Add(t);
    }

    public void SetDelay()
    {
        // The +1 lets maxSpawnDelay itself be drawn, so min 2 and max 4 give delays of 2, 3 or 4.
        currentDelay = RandomUtils.Random(this, minSpawnDelay, maxSpawnDelay + 1);
    }

    private void Update()
    {
        spawnArea.Update();
    }

    public void Spawn()
    {
        int spawnCount = RandomUtils.Random(this, minSpawnCount, maxSpawnCount + 1);

        // Example: maxCovers 5 with 3 live covers allows at most 2 spawns even if 4 are rolled.
        int maxCurentSpawnsAllowed = maxCovers - currentCovers;
        if (maxCovers > 0)
        {
            spawnCount = Mathf.Min(maxCurentSpawnsAllowed, spawnCount);
        }
        
        int unitTargetingCount = RandomUtils.Random(this, 0, spawnCount);

        // Free tiles with a unit that can be targeted; the next list holds the remaining free
        // tiles, so the two never overlap.
        List<Tile> unitTargets = spawnArea.tiles.Where(t => t.cover == null && t.builder.cover == TileBuilder.Cover.None && t.currentHazards.IsEmpty() && t.targetedByAHazard <= 0 && t.unit != null && t.unit?.data.cannotBeTargetedByHazard != true)
                                                                            .Shuffle()
                                                                            .OrderBy(t => t.unit.isEnemy)
                                                                            .ToList();
        List<Tile> emptyTargets = spawnArea.tiles.Where(t => t.cover == null && t.builder.cover == TileBuilder.Cover.None && t.currentHazards.IsEmpty() && t.targetedByAHazard <= 0 && unitTargets.Contains(t) == false && t.unit?.data.cannotBeTargetedByHazard != true)
                                                                            .Shuffle()
                                                                            .ToList();

        List<Tile> finalTargets = new();
        
        int a = Mathf.Min(unitTargetingCount, unitTargets.Count);
        for (int i = 0; i < a; i++)
        {
            Tile possibleTile = TakeOnePossibleTargetTile(unitTargets, finalTargets);
            if (possibleTile != null)
            {
                finalTargets.Add(possibleTile);
            }
        }

        // Slots not filled with unit tiles go to empty tiles; if there are too few candidates,
        // fewer hazards spawn.
        int b = spawnCount - finalTargets.Count;
        for (int i = 0; i < b; i++)
        {
            Tile possibleTile = TakeOnePossibleTargetTile(emptyTargets, finalTargets);
            if (possibleTile != null)
            {
                finalTargets.Add(possibleTile);
            }
        }
        
        finalTargets.ForEach(SpawnHazard);
    }

    public Tile TakeOnePossibleTargetTile(List<Tile> targets, List<Tile> alreadyTargeted)
    {
        IEnumerable<Tile> possibilities = targets.Where(t => alreadyTargeted.Contains(t) == false);
        // Returns null once every candidate has been taken.
        if (possibilities.IsEmpty()) return null;
        
        return possibilities.Shuffle().First();
    }

    public void SpawnHazard(Tile target)
    {
        // Flags the tile before the hazard exists, so it already counts as possibly blocked this
        // turn.
        target.couldBeNotWalkableNextTurn = true;
        Hazard spawnedHazard = Instantiate(hazardPrefab, target.worldPos, Quaternion.identity).GetComponent<Hazard>();
        if (spawnedHazard)
        {
            spawnedHazard.OnCreateCover.AddListener(tile =>
            {
                currentCovers++;
                tile.cover.OnGetDestroyed.AddListener(() =>
                {
                    currentCovers--;
                });
            });
            // Deferred one frame so the hazard's Start can run Initialize, which sets its tile,
            // before activation uses it.
            this.WaitOneFrame(() => { spawnedHazard.ActivateHazard(); });
        }
    }

    public bool IsSafeForPath(Tile target)
    {
        // A tile counts as safe with at least two walkable, non-cover cardinal neighbours and more
        // than two such diagonals.
        if (TileUtils.CardinallyAdjacentTiles(target).Count(t => t != null && t.isCover == false && t.walkable) < 2) return false;
        return TileUtils.DiagonalTiles(target).Count(t => t != null && t.isCover == false && t.walkable) > 2;
    }
    
    /// <summary>
    /// Same test, but tiles already chosen as targets do not count as open.
    /// </summary>
    public bool IsSafeForPath(Tile target, List<Tile> alreadyTargeted)
    {
        if (TileUtils.CardinallyAdjacentTiles(target).Count(t => t != null && t.isCover == false && t.walkable && alreadyTargeted.Contains(t) == false) < 2) return false;
        return TileUtils.DiagonalTiles(target).Count(t => t != null && t.isCover == false && t.walkable && alreadyTargeted.Contains(t) == false) > 2;
    }
}
