// Stand-in for the FMOD for Unity integration (FMOD, FMOD.Studio, FMODUnity): the audio engine is not rebuilt.
// No sound plays; event instances, buses, VCAs and global parameters only keep what is set on them, until the
// engine is reset (a new start of the game).
using System.Collections.Generic;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }

    public struct VECTOR
    {
        public float x, y, z;
    }

    public struct ATTRIBUTES_3D
    {
        public VECTOR position, forward, up;
    }

    public struct GUID
    {
        public int Data1, Data2, Data3, Data4;

        public bool IsNull => Data1 == 0 && Data2 == 0 && Data3 == 0 && Data4 == 0;
        public static bool operator ==(GUID a, GUID b) => a.Equals(b);
        public static bool operator !=(GUID a, GUID b) => !a.Equals(b);
        public override bool Equals(object obj) => obj is GUID g && g.Data1 == Data1 && g.Data2 == Data2 && g.Data3 == Data3 && g.Data4 == Data4;
        public override int GetHashCode() => System.HashCode.Combine(Data1, Data2, Data3, Data4);
    }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED }

    public struct EventInstance
    {
        sealed class State
        {
            public PLAYBACK_STATE playback = PLAYBACK_STATE.STOPPED;
            public bool released;
            public ATTRIBUTES_3D attributes;
            public readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        }

        State state;

        internal static EventInstance Create() => new EventInstance { state = new State() };

        public bool isValid() => state != null && !(state.released && state.playback == PLAYBACK_STATE.STOPPED);

        RESULT Do(global::System.Action<State> action)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            action(state);
            return RESULT.OK;
        }

        public RESULT start() => Do(s => s.playback = PLAYBACK_STATE.PLAYING);
        /// <summary>
        /// The mode is ignored: playback goes straight to STOPPED, without FMOD's STOPPING phase
        /// for a fade-out.
        /// </summary>
        public RESULT stop(STOP_MODE mode) => Do(s => s.playback = PLAYBACK_STATE.STOPPED);
        public RESULT release() => Do(s => s.released = true);
        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false) => Do(s => s.parameters[name] = value);
        public RESULT set3DAttributes(ATTRIBUTES_3D attributes) => Do(s => s.attributes = attributes);
    }

    public struct Bus
    {
        internal string path;
        internal static readonly Dictionary<string, (float volume, bool paused)> states = new Dictionary<string, (float, bool)>();
        static Bus() => EngineHost.onReset += () => states.Clear();

        public bool isValid() => path != null;

        public RESULT setVolume(float volume)
        {
            states[path] = (volume, states.TryGetValue(path, out var s) && s.paused);
            return RESULT.OK;
        }

        /// <summary>
        /// Stops nothing, unlike FMOD: instances routed through the bus keep PLAYING.
        /// </summary>
        public RESULT stopAllEvents(STOP_MODE stopMode) => RESULT.OK;
    }

    public struct VCA
    {
        internal string path;
        internal static readonly Dictionary<string, float> volumes = new Dictionary<string, float>();
        static VCA() => EngineHost.onReset += () => volumes.Clear();

        public bool isValid() => path != null;

        public RESULT setVolume(float volume)
        {
            volumes[path] = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = volumes.TryGetValue(path, out var v) ? v : 1f;
            return RESULT.OK;
        }
    }

    public struct Bank
    {
    }

    public struct System
    {
        internal static readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        static System() => EngineHost.onReset += () => parameters.Clear();

        public RESULT setParameterByName(string name, float value, bool ignoreseekspeed = false)
        {
            parameters[name] = value;
            return RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    using FMOD;
    using FMOD.Studio;

    [global::System.AttributeUsage(global::System.AttributeTargets.Field)]
    public class ParamRefAttribute : global::System.Attribute
    {
    }

    [global::System.Serializable]
    public struct EventReference
    {
        public GUID Guid;

        public bool IsNull => Guid.IsNull;
    }

    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem => default;

        /// <summary>
        /// Any reference, even an unset one, gives a stopped instance; FMODUnity throws
        /// EventNotFoundException for an unknown event.
        /// </summary>
        public static EventInstance CreateInstance(EventReference eventReference) => EventInstance.Create();

        /// <summary>
        /// Does nothing: the attributes stay as set3DAttributes left them, while FMODUnity updates
        /// them from the transform.
        /// </summary>
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform)
        {
        }

        /// <summary>
        /// Any path gives a valid handle, here and in GetVCA; FMODUnity throws BusNotFoundException
        /// or VCANotFoundException for an unknown one.
        /// </summary>
        public static Bus GetBus(string path) => new Bus { path = path };

        public static VCA GetVCA(string path) => new VCA { path = path };
    }

    public static class RuntimeUtils
    {
        public static VECTOR ToFMODVector(this Vector3 vec) => new VECTOR { x = vec.x, y = vec.y, z = vec.z };

        public static ATTRIBUTES_3D To3DAttributes(this Vector3 pos) => new ATTRIBUTES_3D
        {
            position = pos.ToFMODVector(),
            forward = new VECTOR { z = 1f },
            up = new VECTOR { y = 1f },
        };
    }
}
