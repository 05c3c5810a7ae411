/*
 * When the component is enabled, it finds the ambience entry whose biome matches
 * Managers.L.GetBiome(), starts each of that entry's loops on this object and keeps the handles.
 * When it is disabled, it stops every handle it has kept.
 */
using UnityEngine;
using FMODUnity;
using System.Collections.Generic;

public class GlobalAmbienceSounds : MonoBehaviour
{
    /// <summary>
    /// Each enable adds that enable's newly started instances to this list.
    /// </summary>
    [SerializeField] List<FMOD.Studio.EventInstance> globalAmbienceInstances = new List<FMOD.Studio.EventInstance>();

    public void OnDisable() { StopGlobalAmbience(); }
    public void OnEnable() { StartGlobalAmbience(); }

    void StartGlobalAmbience()
    {
        // If no entry matches the biome, no ambience plays. The same Find runs again below, so
        // both lookups must return the same entry.
        if (Managers.SOUND.ambiances.Find(a => a.biome == Managers.L.GetBiome()) == null)
            return;

        foreach (var ambianceRef in Managers.SOUND.ambiances.Find(a => a.biome == Managers.L.GetBiome()).ambiances)
        {
            var instance = SoundUtils.StartLoop(ambianceRef, this.gameObject);
            globalAmbienceInstances.Add(instance);
        }
    }

    void StopGlobalAmbience()
    {
        foreach (var instance in globalAmbienceInstances)
        {
            SoundUtils.StopLoop(instance);
        }
    }
}
