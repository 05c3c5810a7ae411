// Stand-in for Unity's rendering, camera, light, particle, physics and UI-canvas components
// (engine not rebuilt): plain holders of what the code sets and reads; nothing is drawn.
// Camera projects with a plain perspective; Physics hits nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, float> floats;
        Dictionary<string, Color> colors;
        Dictionary<string, float> F => floats ??= new Dictionary<string, float>();
        Dictionary<string, Color> C => colors ??= new Dictionary<string, Color>();
        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }

        Material() { } // Instantiate's copy fills the fields

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floats = new Dictionary<string, float>(source.F);
            colors = new Dictionary<string, Color>(source.C);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetFloat(string name, float value) => F[name] = value;
        public float GetFloat(string name) => F.TryGetValue(name, out var v) ? v : 0f;
        /// <summary>
        /// HasFloat here is true only for names set with SetFloat or copied from another material,
        /// unlike Unity, where it reports whether the shader declares the property.
        /// </summary>
        public bool HasFloat(string name) => F.ContainsKey(name);
        public void SetColor(string name, Color value) => C[name] = value;
        public Color GetColor(string name) => C.TryGetValue(name, out var v) ? v : default;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Both global setters ignore their arguments in this stub, unlike Unity, which stores the
        /// value for every shader that reads the property.
        /// </summary>
        public static void SetGlobalFloat(string name, float value) { }
        public static void SetGlobalColor(string name, Color value) { }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class Sprite : Object { }

    public class Renderer : Component
    {
        [NonSerialized] bool instanced;
        Material shared;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => shared ??= new Material((Shader)null); set { shared = value; instanced = false; } }

        // As in Unity, the first read of material gives this renderer its own copy of the shared one.
        public Material material
        {
            get
            {
                if (!instanced) { shared = new Material(sharedMaterial); instanced = true; }
                return shared;
            }
            set { shared = value; instanced = true; }
        }

        /// <summary>
        /// This gives a one-element array holding the instanced material, unlike Unity, which gives
        /// one material per slot of the renderer.
        /// </summary>
        public Material[] materials => new[] { material };
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < points.Length; i++) points[i] = positions[i];
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public Color backgroundColor { get; set; }

        public static Camera main
        {
            get
            {
                var cams = FindObjectsOfType<Camera>().Where(c => c.enabled).ToList();
                // When no enabled camera is tagged MainCamera this stub falls back to the first
                // enabled camera, unlike Unity, which gives null.
                return cams.FirstOrDefault(c => c.gameObject.tag == "MainCamera") ?? cams.FirstOrDefault();
            }
        }

        /// <summary>
        /// Render does nothing here, unlike Unity, which draws the camera's view into its target.
        /// </summary>
        public void Render() { }

        float Focal => Screen.height * 0.5f / MathF.Tan(fieldOfView * 0.5f * MathF.PI / 180f);
        static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var t = transform;
            var d = position - t.position;
            float z = Dot(d, t.forward), f = Focal / (MathF.Abs(z) < 1e-6f ? 1e-6f : z);
            return new Vector3(Screen.width * 0.5f + Dot(d, t.right) * f, Screen.height * 0.5f + Dot(d, t.up) * f, z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            var t = transform;
            var dir = t.right * ((pos.x - Screen.width * 0.5f) / Focal) + t.up * ((pos.y - Screen.height * 0.5f) / Focal) + t.forward;
            return new Ray(t.position, dir);
        }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play(bool withChildren = true) => isPlaying = true;
        public void Stop(bool withChildren = true) => isPlaying = false;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            return false;
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public static class RenderSettings
    {
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
    }

    // Only imported with `using static` by src; nothing is used from it.
    public sealed class GraphicsBuffer { }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal }

        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        // No layout: the anchors are taken at the parent's pivot, so this is the local x/y.
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);
    }
}
