/*
 * Holds the configured power-ups and looks one up by ID.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/PowerUp Loot Data", fileName = "PowerUp Loot Data")]
public class PowerUpLootData : ScriptableObject
{
    public List<PowerUpData> powerUps;
    
    public bool editPowerUpId;

    public PowerUpData GetPowerUp(string id)
    {
        // Unlike damage types, an unknown ID returns null instead of falling back.
        return powerUps.FirstOrDefault(d => d.powerUpID == id);
    }
}
