// Stand-in for Unity's UnityEngine.Object (engine not rebuilt): identity and name, fake null after
// destruction (==, !=, implicit bool), Instantiate (see Cloner.cs), deferred Destroy, DestroyImmediate,
// DontDestroyOnLoad and FindObject(s)OfType over the live objects.
using System;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        readonly int m_id = ++s_nextId;
        internal bool m_dead;
        string m_name = "";

        public string name
        {
            get => this is Component c ? c.gameObject.name : m_name;
            set { if (this is Component c) c.gameObject.name = value; else m_name = value; }
        }
        public override string ToString() => m_dead ? "null" : $"{name} ({GetType().FullName})";
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_dead;

        static bool IsNull(Object o) => (object)o == null || o.m_dead;
        public static bool operator ==(Object x, Object y)
        {
            if ((object)x == null && (object)y == null) return true;
            if ((object)y == null) return x.m_dead;
            if ((object)x == null) return y.m_dead;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        public static Object Instantiate(Object original) => Cloner.Clone(original, null, true, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj)) EngineCore.QueueDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) EngineCore.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go)) return;
            if ((object)go.transform.m_parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.m_scene = SceneManagement.SceneManager.s_ddol;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            var all = EngineCore.FindAll(typeof(T), includeInactive);
            return all.Length == 0 ? null : (T)all[0];
        }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var all = EngineCore.FindAll(typeof(T), includeInactive);
            var res = new T[all.Length];
            for (int i = 0; i < all.Length; i++) res[i] = (T)all[i];
            return res;
        }
        public static Object[] FindObjectsOfType(Type type) => (Object[])EngineCore.FindAll(type, false).Clone();
    }
}
