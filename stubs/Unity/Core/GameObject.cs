// Stand-in for Unity's UnityEngine.GameObject (engine not rebuilt): a component list, a Transform
// (a RectTransform when asked for), AddComponent running Awake/OnEnable, GetComponent* searches,
// SetActive with OnEnable/OnDisable along the hierarchy, tag, layer, scene and SendMessage.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal SceneData m_scene;
        Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(null, name, null) { }
        internal GameObject(Type transformType, string name, Type[] components)
        {
            this.name = name;
            m_scene = SceneManager.s_building ?? SceneManager.s_active;
            if (transformType == null && components != null)
                transformType = Array.Find(components, t => typeof(Transform).IsAssignableFrom(t));
            m_transform = (Transform)Activator.CreateInstance(transformType ?? typeof(Transform), true);
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            EngineCore.Register(this);
            if (components != null)
                foreach (var t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is stored as the tag here, whereas Unity rejects a tag that is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is kept as the layer here; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }
        public Scene scene => new Scene(transform.root.gameObject.m_scene);

        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy
        {
            get
            {
                for (var t = m_transform; (object)t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            EngineCore.s_version++;
            bool now = activeInHierarchy;
            if (!was && now) EngineCore.Activate(this);
            else if (was && !now) EngineCore.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
                return componentType == m_transform.GetType() || componentType == typeof(Transform) ? m_transform : ReplaceTransform(componentType);
            var c = (Component)Activator.CreateInstance(componentType, true);
            SerializedDefaults.Fill(c);
            c.m_gameObject = this;
            m_components.Add(c);
            EngineCore.Register(c);
            if (activeInHierarchy) EngineCore.Awaken(c);
            return c;
        }

        Transform ReplaceTransform(Type type)
        {
            var old = m_transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_gameObject = this;
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            t.m_parent = old.m_parent;
            if ((object)old.m_parent != null) old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = t;
            t.m_children.AddRange(old.m_children);
            foreach (var c in t.m_children) c.m_parent = t;
            old.m_children.Clear();
            old.m_dead = true;
            m_components[0] = m_transform = t;
            EngineCore.s_version++;
            return t;
        }

        internal void RemoveComponent(Component c)
        {
            m_components.Remove(c);
            EngineCore.s_version++;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_components)
                if (c is T t) return t;
            return default;
        }
        public T[] GetComponents<T>()
        {
            var res = new List<T>();
            foreach (var c in m_components)
                if (c is T t) res.Add(t);
            return res.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                var c = GetComponent<T>();
                if (c != null) return c;
            }
            foreach (var child in m_transform.m_children)
            {
                var c = child.m_gameObject.GetComponentInChildren<T>(includeInactive);
                if (c != null) return c;
            }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var res = new List<T>();
            CollectInChildren(res, includeInactive);
            return res.ToArray();
        }
        void CollectInChildren<T>(List<T> res, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_components)
                if (c is T t) res.Add(t);
            foreach (var child in m_transform.m_children)
                child.m_gameObject.CollectInChildren(res, includeInactive);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_transform; (object)t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                var c = t.m_gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (var c in m_components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_dead) received |= EngineCore.SendMessage(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }
    }
}
