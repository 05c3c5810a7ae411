// Stand-in for Unity's UnityEngine.Transform (engine not rebuilt): a real parent/children hierarchy;
// local position/rotation/scale are stored, world values are composed through the parents
// (translate * rotate * scale, as Unity's matrices).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_lp;
        Quaternion m_lr = Quaternion.identity;
        Vector3 m_ls = Vector3.one;

        public Vector3 localPosition { get => m_lp; set => m_lp = value; }
        public Quaternion localRotation { get => m_lr; set => m_lr = value; }
        public Vector3 localScale { get => m_ls; set => m_ls = value; }
        public Vector3 localEulerAngles { get => m_lr.eulerAngles; set => m_lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => (object)m_parent == null ? m_lp : m_parent.TransformPoint(m_lp);
            set => m_lp = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => (object)m_parent == null ? m_lr : m_parent.rotation * m_lr;
            set => m_lr = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Scales multiply axis by axis and ignore rotations, while Unity derives lossyScale from
        /// the world matrix, so under a rotated parent with non-uniform scale the two can differ.
        /// </summary>
        public Vector3 lossyScale => (object)m_parent == null ? m_ls : Mul(m_parent.lossyScale, m_ls);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static float Div(float a, float b) => b == 0f ? 0f : a / b;
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z));

        public Vector3 TransformPoint(Vector3 position)
        {
            var p = m_lp + m_lr * Mul(m_ls, position);
            return (object)m_parent == null ? p : m_parent.TransformPoint(p);
        }
        public Vector3 InverseTransformPoint(Vector3 position)
        {
            var p = (object)m_parent == null ? position : m_parent.InverseTransformPoint(position);
            return Div(Quaternion.Inverse(m_lr) * (p - m_lp), m_ls);
        }
        public void Rotate(Vector3 eulers) => m_lr = m_lr * Quaternion.Euler(eulers);
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle));
        public void Rotate(Vector3 axis, float angle) => m_lr = m_lr * Quaternion.AngleAxis(angle, axis);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == m_parent || (object)parent != null && parent.IsChildOf(this)) return;
            var go = m_gameObject;
            bool was = go.activeInHierarchy;
            var scene = root.m_gameObject.m_scene;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            if ((object)parent != null) parent.m_children.Add(this);
            else go.m_scene = scene;
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                m_ls = (object)parent == null ? ws : Div(ws, parent.lossyScale);
            }
            EngineCore.s_version++;
            bool now = go.activeInHierarchy;
            if (!was && now) EngineCore.Activate(go);
            else if (was && !now) EngineCore.Deactivate(go);
        }

        public Transform root
        {
            get
            {
                var t = this;
                while ((object)t.m_parent != null) t = t.m_parent;
                return t;
            }
        }
        public int childCount => m_children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException saying the transform child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_children.Count; i++) yield return m_children[i];
        }
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; (object)t != null; t = t.m_parent)
                if ((object)t == parent) return true;
            return false;
        }
        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is here, while Unity moves a root object among its
            // scene's root objects.
            if ((object)m_parent == null) return;
            var list = m_parent.m_children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
    }
}
