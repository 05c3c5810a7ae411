/*
 * Project-wide configuration asset, created from the asset menu, that lists the selectable
 * localization locales, platform achievement data and a community server link.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;

[CreateAssetMenu(menuName = "Day of the Shell/ConfigData/Meta Data", fileName = "Meta Data")]
public class MetaData : ScriptableObject
{
    /// <summary>
    /// NonSerialized, so the value is not saved with the asset and resets to false when it is
    /// loaded.
    /// </summary>
    [NonSerialized]
    public bool edit = false;

    [Header("Meta")]
    public List<Locale> locales;

    public PlatformAchievementData achievementData;

    public string discordServerUrl;
}
