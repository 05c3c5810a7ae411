/*
 * Serializable pairing of a power-up ID with its prefab; ID editability follows one shared flag.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class PowerUpData
{
    public string powerUpID;
    public GameObject powerUpPrefab;
    
    public bool canEditId => Managers.B.data.powerUpLootData.editPowerUpId;
}
