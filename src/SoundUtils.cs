/*
 * Static wrappers around FMOD Studio for firing sounds, running looped instances, setting
 * parameters and adjusting bus or VCA volume. A one-shot creates an instance, sets any parameters,
 * positions it at a point or attaches it to a GameObject, then starts and releases it at once. A
 * loop is started without release and recorded in ongoingLoops, and the caller keeps the returned
 * instance to pass to StopLoop. Each event overload has a nullable twin that returns early on null
 * and otherwise forwards to the non-nullable version. The volume setters at the end forward to
 * Managers.SOUND.
 */
using FMOD.Studio;
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;


public static class SoundUtils
{

    /// <summary>
    /// Holds loop instances started here that have not gone through StopLoop. Only StartLoop adds
    /// to it and only StopLoop removes from it.
    /// </summary>
    public static List<EventInstance> ongoingLoops = new();
    /// <summary>
    /// Nullable overloads let callers pass optional references. Null returns immediately, and an
    /// unwrapped value goes to the matching overload below.
    /// </summary>
    public static void OneShot(EventReference? eventReference, Vector3 position = new()) 
    {  
        if (eventReference == null) return;
        OneShot((EventReference)eventReference, position); 
    }

    public static void OneShot(EventReference eventReference, Vector3 position = new()) 
    {
        // IsNull catches a reference left unassigned in the inspector, so no instance is created.
        if (eventReference.IsNull) return;
        EventInstance instance = RuntimeManager.CreateInstance(eventReference);
        // The default position is Vector3.zero, the world origin, when none is passed.
        instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
        instance.start();
        // Calling release() right after start() has FMOD destroy the instance once it finishes
        // playing, so the handle is not kept and needs no cleanup.
        instance.release();
    }

    public static void OneShot(EventReference? eventReference, Vector3 position = new(), params (string, float)[] parameters) 
    {  
        if (eventReference == null) return;
        OneShot((EventReference)eventReference, position, parameters); 
    }

    public static void OneShot(EventReference eventReference, Vector3 position = new(), params (string, float)[] parameters) 
    {
        if (eventReference.IsNull) return;
        EventInstance instance = RuntimeManager.CreateInstance(eventReference);
        // Parameters are set before start so the event begins with these values. Each tuple is a
        // parameter name and its value.
        foreach ((var c, var d) in parameters)
        {
            instance.setParameterByName(c, d);
        }
        instance.set3DAttributes(RuntimeUtils.To3DAttributes(position));
        instance.start();
        instance.release();
    }

    public static void OneShot(EventReference? eventReference, GameObject gameObject) 
    { 
        if (eventReference == null) return;
        OneShot((EventReference)eventReference, gameObject); 
    }

    public static void OneShot(EventReference eventReference, GameObject gameObject) 
    {
        if (eventReference.IsNull) return;
        EventInstance instance = RuntimeManager.CreateInstance(eventReference);
        // Attaching makes FMOD follow the transform's position instead of a fixed point.
        RuntimeManager.AttachInstanceToGameObject(instance, gameObject.transform);
        instance.start();
        instance.release();
    }

    public static void OneShot(EventReference? eventReference, GameObject gameObject, params (string, float)[] parameters) 
    {  
        if (eventReference == null) return;
        OneShot((EventReference)eventReference, gameObject, parameters); 
    }

    public static void OneShot(EventReference eventReference, GameObject gameObject, params (string, float)[] parameters) 
    {
        if (eventReference.IsNull) return;
        EventInstance instance = RuntimeManager.CreateInstance(eventReference);
        RuntimeManager.AttachInstanceToGameObject(instance, gameObject.transform);
        foreach ((var c, var d) in parameters)
        {
            instance.setParameterByName(c, d);
        }
        instance.start();
        instance.release();
    }


    public static EventInstance StartLoop(EventReference? eventReference) 
    { 
        // Null yields a default EventInstance whose isValid() is false, so StopLoop on it does
        // nothing.
        if (eventReference == null) return new EventInstance(); 
        return StartLoop((EventReference)eventReference); 
    }

    public static EventInstance StartLoop(EventReference eventReference) 
    {
        if (eventReference.IsNull) return new EventInstance();
        EventInstance instance = RuntimeManager.CreateInstance(eventReference);
        // Unlike one-shots, the instance is not released. It stays alive until stopped and is
        // tracked here before it starts.
        ongoingLoops.Add(instance);
        instance.start();
        return instance;
    }

    public static EventInstance StartLoop(EventReference? eventReference, GameObject gameObject) 
    { 
        if (eventReference == null) return new EventInstance(); 
        return StartLoop((EventReference)eventReference, gameObject); 
    }

    public static EventInstance StartLoop(EventReference eventReference, GameObject gameObject) 
    {
        if (eventReference.IsNull) return new EventInstance();
        EventInstance instance = RuntimeManager.CreateInstance(eventReference);
        RuntimeManager.AttachInstanceToGameObject(instance, gameObject.transform);
        ongoingLoops.Add(instance);
        instance.start();
        return instance;
    }

    public static EventInstance StartLoop(EventReference? eventReference, GameObject gameObject, params (string, float)[] parameters) 
    { 
        if (eventReference == null) return new EventInstance(); 
        return StartLoop((EventReference)eventReference, gameObject, parameters); 
    }
    
    public static EventInstance StartLoop(EventReference eventReference, GameObject gameObject, params (string, float)[] parameters) 
    {
        if (eventReference.IsNull) return new EventInstance();
        EventInstance instance = RuntimeManager.CreateInstance(eventReference);
        RuntimeManager.AttachInstanceToGameObject(instance, gameObject.transform);
        ongoingLoops.Add(instance);
        // Parameters are applied after tracking but before start, as in the one-shot overloads.
        foreach ((var c, var d) in parameters)
        {
            instance.setParameterByName(c, d);
        }
        instance.start();
        return instance;
    }

    /// <summary>
    /// Sets parameters on an existing instance, such as one returned by StartLoop, while it plays.
    /// </summary>
    public static void UpdateInstanceParameters(EventInstance instance, params (string, float)[] parameters)
    {
        foreach ((var c, var d) in parameters)
        {
            instance.setParameterByName(c, d);
        }
    }

    /// <summary>
    /// Writes each pair to the Studio system's global parameters. SoundManager uses this for camera
    /// zoom and FORCE_MONO.
    /// </summary>
    public static void UpdateGlobalParameters(params (string, float)[] parameters)
    {
        foreach ((var c, var d) in parameters)
        {
            RuntimeManager.StudioSystem.setParameterByName(c, d);
        }
    }

    /// <summary>
    /// Removes the instance from ongoingLoops and stops it, with fade-out unless sudden is true. An
    /// invalid handle, such as the default returned for a null reference, is ignored entirely.
    /// </summary>
    public static void StopLoop(EventInstance instance, bool sudden = false)
    {
        if (instance.isValid())
        {
            ongoingLoops.Remove(instance);
            instance.stop(sudden ? FMOD.Studio.STOP_MODE.IMMEDIATE : FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
    }

    /// <summary>
    /// Stops every event on the bus, using IMMEDIATE when sudden is true and ALLOWFADEOUT
    /// otherwise. Invalid buses are skipped silently.
    /// </summary>
    public static void StopBusEvents(FMOD.Studio.Bus bus, bool sudden = false)
    {
        if (bus.isValid())
        {    
            bus.stopAllEvents(sudden ? FMOD.Studio.STOP_MODE.IMMEDIATE : FMOD.Studio.STOP_MODE.ALLOWFADEOUT);     
        }
    }

    /// <summary>
    /// Joins each tracked loop's ToString with no separator and logs the result as one line.
    /// </summary>
    public static void DebugLoops()
    {
        string s = "";
        foreach (EventInstance i in ongoingLoops)
        {
            s += i.ToString();
        }
        Debug.Log(s);
    }


    /// <summary>
    /// Logs a warning instead of failing when the bus handle is not valid.
    /// </summary>
    public static void UpdateBusVolume(FMOD.Studio.Bus busRef, float newVolumeNormalized)
    {
        if (busRef.isValid())
        {
            busRef.setVolume(newVolumeNormalized);
        }
        else
        {
            Debug.LogWarning("FMOD : Attempting to access a bus that doesn't exist !");
        }
    }

    /// <summary>
    /// The SoundManager volume setters land here. The value goes to setVolume unchanged, so 1 keeps
    /// the VCA at its authored level and 0 silences it.
    /// </summary>
    public static void UpdateVCAVolume(VCA VCARef, float newVolumeNormalized)
    {
        if (VCARef.isValid())
        {
            VCARef.setVolume(newVolumeNormalized);
        }
        else
        {
            Debug.LogWarning("FMOD : Attempting to access a VCA that doesn't exist !");
        }
    }

    /// <summary>
    /// With the default flag, -6 gives 10^(-0.3) ≈ 0.5. With false, 0.5 gives 20·log10(0.5) ≈ -6,
    /// and 0 gives negative infinity.
    /// </summary>
    public static float ConvertVolume(float volume, bool LinearToDb = true)
    {
        if (LinearToDb)
            return Mathf.Pow(10, volume / 20f);
        else
            return 20f * Mathf.Log10(volume);
    }


    /// <summary>
    /// These overloads turn bools into 1 or 0 and pass ints and floats through as floats, so
    /// callers can hand any of these types to setParameterByName.
    /// </summary>
    public static float ConvertParamValue(bool value)
    {
        return value ? 1 : 0;
    }
    public static float ConvertParamValue(int value)
    {
        return value;
    }
    public static float ConvertParamValue(float value)
    {
        return value;
    }

    /// <summary>
    /// Looks up handles by path through RuntimeManager. SoundManager passes VCA paths such as
    /// vca:/SETTINGS_MUSIC.
    /// </summary>
    public static FMOD.Studio.Bus InitiateBus(string buspath)
    {
        return RuntimeManager.GetBus(buspath);
    }

    public static VCA InitiateVCA(string VCApath)
    {
        return RuntimeManager.GetVCA(VCApath);
    }

    /// <summary>
    /// Static forwarders for UI callbacks. Each one does nothing when Managers.SOUND is null.
    /// </summary>
    public static void SetGeneralVolume(float f) => Managers.SOUND?.SetGeneralVolume(f);
    public static void SetMusicVolume(float f) => Managers.SOUND?.SetMusicVolume(f);
    public static void SetSFXVolume(float f) => Managers.SOUND?.SetSFXVolume(f);
    public static void SetDialogueVolume(float f) => Managers.SOUND?.SetDialogueVolume(f);
    public static void SetAmbientVolume(float f) => Managers.SOUND?.SetAmbientVolume(f);
    public static void SetInterfaceVolume(float f) => Managers.SOUND?.SetInterfaceVolume(f);
    public static void SetStereo(bool b) => Managers.SOUND?.SetStereo(b);
    /// <summary>
    /// SetMono inverts its argument so that true means mono, which SetStereo then writes as
    /// FORCE_MONO 1.
    /// </summary>
    public static void SetMono(bool b) => Managers.SOUND?.SetStereo(!b);

}
