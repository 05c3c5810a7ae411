/*
 * Serializable wrapper holding a single GameObject prefab reference for a hazard.
 */
using UnityEngine;

[System.Serializable]
public struct  HazardSpawnEffect
{
    public GameObject hazardPrefab;
}
