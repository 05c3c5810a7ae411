// Stand-in for Unity's SRP core (UnityEngine.Rendering), UnityEngine.Video, Unity.Cinemachine and
// Unity.VisualScripting (not rebuilt): plain holders of what src sets, and the two VisualScripting
// helpers src calls. Also the Unity namespaces that src only imports, each with a placeholder type.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Rendering
{
    public class VolumeProfile : ScriptableObject { }

    public class Volume : MonoBehaviour
    {
        public float weight = 1f;
        public VolumeProfile profile { get; set; }
    }

    public sealed class DebugManager
    {
        public static DebugManager instance { get; } = new DebugManager();
        public bool enableRuntimeUI { get; set; } = true;
    }

    [Serializable]
    public class SerializedDictionary<K, V> : Dictionary<K, V> { }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object { }

    public sealed class VideoPlayer : Behaviour
    {
        public VideoClip clip { get; set; }
    }
}

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        public int Priority;
    }
}

namespace Unity.VisualScripting
{
    public static class XColor
    {
        public static string ToHexString(this Color color) => Hex(color.r) + Hex(color.g) + Hex(color.b);
        static string Hex(float c) => ((int)MathF.Round(Math.Clamp(c, 0f, 1f) * 255f)).ToString("X2");
    }

    public static class UnityObjectUtility
    {
        public static bool IsUnityNull(this object obj) => obj == null || obj is UnityEngine.Object o && o == null;
    }
}

namespace UnityEngine.UIElements { internal class ImportedNamespace { } }
namespace UnityEngine.Diagnostics { internal class ImportedNamespace { } }
namespace UnityEngine.Assertions { internal class ImportedNamespace { } }
namespace UnityEngine.Localization.SmartFormat.Utilities { internal class ImportedNamespace { } }
