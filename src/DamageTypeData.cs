/*
 * Holds the configured damage types and looks one up by ID.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Damage Type Data", fileName = "Damage Type Data")]
public class DamageTypeData : ScriptableObject
{
    public List<DamageType> damages;
    
    public bool editDamageIds;

    public DamageType GetDamageType(string id)
    {
        // An unknown ID falls back to the first entry, and an empty list yields null.
        return damages.FirstOrDefault(d => d.damageID == id) ?? damages.FirstOrDefault();
    }
}
