// Stand-in for Unity's UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject (engine
// not rebuilt): components forward to their GameObject; Behaviour.enabled runs OnEnable/OnDisable;
// MonoBehaviour runs coroutines and Invoke timers on the player loop (EngineCore.cs).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Components reach the engine only through their GameObject and EngineCore. Behaviour.enabled
    /// calls EngineCore.Awaken when switched on in an awoken, active object, and EngineCore.Disable
    /// when switched off. MonoBehaviour hands coroutines and Invoke timers to EngineCore, and
    /// ScriptableObject registers itself when constructed.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>(false);
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => m_gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true, m_awoken, m_live, m_started;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (value) { if (m_awoken && m_gameObject.activeInHierarchy) EngineCore.Awaken(this); }
                else EngineCore.Disable(this);
            }
        }

        public bool isActiveAndEnabled => m_live;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!m_gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return EngineCore.StartCoroutine(this, routine);
        }
        public void Invoke(string methodName, float time) => EngineCore.AddInvoke(this, methodName, time, -1f);
        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() => EngineCore.Register(this);

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            SerializedDefaults.Fill(so);
            EngineCore.Send(so, EngineCore.Info(type).awake);
            EngineCore.Send(so, EngineCore.Info(type).onEnable);
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
