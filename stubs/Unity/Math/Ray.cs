// Stand-in for Unity's UnityEngine.Ray, RaycastHit and LayerMask (engine not rebuilt): plain value types; layer names come from a fixed table.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }

        public Vector3 GetPoint(float distance) => origin + m_Direction * distance;
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Only these eight layers exist here; Unity reads layer names from the project settings.
        /// </summary>
        private static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Interactibles", "Enemies" };
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : names.IndexOf(layerName);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames ?? Array.Empty<string>())
            {
                int l = NameToLayer(n);
                if (l != -1) mask |= 1 << l;
            }
            return mask;
        }
    }
}
