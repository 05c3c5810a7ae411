/*
 * Describes one damage type as a serializable record of ID, feedback colour, localized names,
 * impact VFX and resistance visuals. Both name getters return an empty string when their localized
 * entry is empty, instead of resolving it.
 */
using UnityEngine;
using UnityEngine.Localization;

[System.Serializable]
public class DamageType
{
    public string damageID;
    public Color damageFeedbackColor;
    public LocalizedString damageDisplayName;
    public LocalizedString typedDamageDisplayName;

    public GameObject impactVFX;
    
    public string resistanceMaterialParameterName;
    public GameObject resistanceRune;
    
    public string iconTag = "<sprite index=X>";
    
    /// <summary>
    /// Reads one shared flag through Managers.U, so ID editability for every entry follows a single
    /// switch.
    /// </summary>
    public bool canEditId => Managers.U.data.damageData.editDamageIds;

    public string GetName()
    {
        if (!damageDisplayName.IsEmpty)
            return damageDisplayName.GetLocalizedString();
        return "";
    }

    public string GetDamageName()
    {
        if (!typedDamageDisplayName.IsEmpty)
            return typedDamageDisplayName.GetLocalizedString();
        return "";

    }

    public Color GetColor()
    {
        return damageFeedbackColor;
    }
}
