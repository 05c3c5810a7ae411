/*
 * Counts balancing data: two plain tallies that go up by one on each call, and a list of per-squad
 * turn totals that merges entries by squad.
 */
using FMODUnity;
using Renrovio.CoolUtils;
using UnityEngine;

public class BalancingTests : MonoBehaviour
{
    #region Variables
    public int turnCount = 0;
    public int powerCount = 0;

    public System.Collections.Generic.List<SquadTotalTurns> squadsTotalTurns;
    #endregion

    public void TurnCount() => turnCount++;

    public void PowerCount() => powerCount++;


    /// <summary>
    /// Logs the entry, then adds its count to the first stored entry with the same squad. Only a
    /// squad not yet in the list is appended, and then the passed object itself is stored, so later
    /// merges change that caller's object too.
    /// </summary>
    public void AddUnitInSquadTurns(SquadTotalTurns toAdd)
    {
        print(toAdd.squad + " : " + toAdd.totalCount.ToString());
        foreach (var squadTotalTurn in squadsTotalTurns)
        {
            if (squadTotalTurn.squad == toAdd.squad)
            {
                squadTotalTurn.totalCount += toAdd.totalCount;
                return;
            }
        }
        squadsTotalTurns.Add(toAdd);
        
    }
}

[System.Serializable]
public class SquadTotalTurns
{
    public UnitSquad squad;
    public int totalCount;
}
