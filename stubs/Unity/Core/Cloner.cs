// Stand-in for Unity's Object.Instantiate cloning (engine not rebuilt): copies a whole GameObject
// hierarchy (or a ScriptableObject); every component field is copied, collections into new
// collections, [Serializable] plain objects and UnityEvent-like objects deep-copied, and references
// into the original hierarchy (delegate targets included) retargeted to the clone's counterparts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Copies an object for Instantiate. A GameObject tree is first rebuilt by CloneTree while
    /// EngineCore.s_defer holds activation back, and each original is recorded against its copy in
    /// a reference-keyed map. Only then are fields copied pair by pair, so references into the
    /// source tree land on the clone's counterparts before Activate runs Awake and OnEnable. Copy
    /// recurses through values and enters each new container or deep object in the map before
    /// filling it, so cycles and shared references end on one copy.
    /// </summary>
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<Type, FieldInfo[]> s_topFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_allFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_deep = new Dictionary<Type, bool>(), s_refs = new Dictionary<Type, bool>();

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject so) return CloneAsset(so, map);
            if (!(original is GameObject) && !(original is Component)) return CloneObject(original, map);
            var src = original as GameObject ?? ((Component)original).gameObject;
            var pairs = new List<(Component, Component)>();
            GameObject root;
            EngineCore.s_defer++;
            try
            {
                root = CloneTree(src, null, map, pairs);
                foreach (var (a, b) in pairs) CopyFields(a, b, TopFields(a.GetType()), map);
                root.name = src.name + "(Clone)";
                var t = root.transform;
                var st = src.transform;
                if ((object)parent == null)
                {
                    t.localPosition = st.position;
                    t.localRotation = st.rotation;
                }
                else if (worldStays)
                {
                    t.SetParent(parent, false);
                    t.position = st.position;
                    t.rotation = st.rotation;
                }
                else t.SetParent(parent, false);
                if (position.HasValue) t.position = position.Value;
                if (rotation.HasValue) t.rotation = rotation.Value;
            }
            finally { EngineCore.s_defer--; }
            if (root.activeInHierarchy) EngineCore.Activate(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.transform.GetType(), src.name, null) { tag = src.tag, layer = src.layer };
            go.m_activeSelf = src.m_activeSelf;
            var t = go.transform;
            var st = src.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if ((object)parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
            }
            map[src] = go;
            map[st] = t;
            pairs.Add((st, t));
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_dead) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_gameObject = go;
                go.m_components.Add(nc);
                EngineCore.Register(nc);
                if (c is Behaviour b) ((Behaviour)nc).m_enabled = b.m_enabled;
                map[c] = nc;
                pairs.Add((c, nc));
            }
            foreach (var child in st.m_children)
                if (!child.m_gameObject.m_dead) CloneTree(child.m_gameObject, t, map, pairs);
            return go;
        }

        static ScriptableObject CloneAsset(ScriptableObject so, Dictionary<object, object> map)
        {
            var type = so.GetType();
            var copy = (ScriptableObject)Activator.CreateInstance(type, true);
            map[so] = copy;
            CopyFields(so, copy, TopFields(type), map);
            copy.name = so.name + "(Clone)";
            var info = EngineCore.Info(type);
            EngineCore.Send(copy, info.awake);
            EngineCore.Send(copy, info.onEnable);
            return copy;
        }

        static Object CloneObject(Object o, Dictionary<object, object> map)
        {
            var type = o.GetType(); // an asset without a parameterless constructor (Material) is made from its source, as its copy constructor does
            var copy = (Object)(type.GetConstructor(Declared, null, Type.EmptyTypes, null) == null ? Activator.CreateInstance(type, new object[] { o }) : Activator.CreateInstance(type, true));
            map[o] = copy;
            for (var t = o.GetType(); t != typeof(Object); t = t.BaseType) CopyFields(o, copy, t.GetFields(Declared), map);
            copy.name = o.name + "(Clone)";
            return copy;
        }

        // Fields declared below the engine's own classes; delegates and [NonSerialized] ones are runtime state, not copied.
        static FieldInfo[] TopFields(Type type)
        {
            if (s_topFields.TryGetValue(type, out var res)) return res;
            var list = new List<FieldInfo>();
            // Private fields without [SerializeField] are copied here too, and Copy also copies
            // Dictionary and HashSet values. Unity's Instantiate copies only serialized fields and
            // leaves the rest at their initial values.
            for (var t = type; !EngineCore.IsCore(t); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
            return s_topFields[type] = list.ToArray();
        }

        static FieldInfo[] AllFields(Type type)
        {
            if (s_allFields.TryGetValue(type, out var res)) return res;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetFields(Declared));
            return s_allFields[type] = list.ToArray();
        }

        static void CopyFields(object from, object to, FieldInfo[] fields, Dictionary<object, object> map)
        {
            foreach (var f in fields)
                f.SetValue(to, Copy(f.GetValue(from), map));
        }

        static bool IsDeep(Type t)
        {
            if (s_deep.TryGetValue(t, out var deep)) return deep;
            var asm = t.Assembly.GetName().Name;
            bool system = asm.StartsWith("System") || asm == "mscorlib" || asm.StartsWith("Newtonsoft");
            deep = !system && (t.IsDefined(typeof(SerializableAttribute), false) || IsEventLike(t));
            return s_deep[t] = deep;
        }

        static bool HasRefs(Type t)
        {
            if (s_refs.TryGetValue(t, out var r)) return r;
            s_refs[t] = false;
            foreach (var f in AllFields(t))
            {
                var ft = f.FieldType;
                if (!ft.IsPrimitive && !ft.IsEnum && ft != typeof(string) && (!ft.IsValueType || HasRefs(ft))) { r = true; break; }
            }
            return s_refs[t] = r;
        }

        static bool IsEventLike(Type t)
        {
            for (; t != null; t = t.BaseType)
                if (t.Name.StartsWith("UnityEvent")) return true;
            return false;
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Type || v is MemberInfo) return v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Delegate d) return Retarget(d, map);
            if (t.IsValueType)
            {
                if (!HasRefs(t)) return v;
                var box = RuntimeHelpers.GetUninitializedObject(t);
                foreach (var f in AllFields(t)) f.SetValue(box, Copy(f.GetValue(v), map));
                return box;
            }
            if (v is Array a)
            {
                if (a.Rank != 1) return a.Clone();
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType)
            {
                var def = t.GetGenericTypeDefinition();
                if (def == typeof(List<>))
                {
                    var nl = (IList)Activator.CreateInstance(t);
                    map[v] = nl;
                    foreach (var e in (IList)v) nl.Add(Copy(e, map));
                    return nl;
                }
                if (def == typeof(Dictionary<,>))
                {
                    var nd = (IDictionary)Activator.CreateInstance(t);
                    map[v] = nd;
                    foreach (DictionaryEntry e in (IDictionary)v) nd[Copy(e.Key, map)] = Copy(e.Value, map);
                    return nd;
                }
                if (def == typeof(HashSet<>))
                {
                    var ns = Activator.CreateInstance(t);
                    map[v] = ns;
                    var add = t.GetMethod("Add");
                    foreach (var e in (IEnumerable)v) add.Invoke(ns, new[] { Copy(e, map) });
                    return ns;
                }
            }
            if (!IsDeep(t)) return v;
            // Every field of a deep object is copied, [NonSerialized] ones included, and one
            // object reached from two fields stays one shared copy through map. Unity's serializer
            // instead resets non-serialized fields and gives each field its own copy of a plain
            // class.
            var copy = RuntimeHelpers.GetUninitializedObject(t);
            map[v] = copy;
            foreach (var f in AllFields(t)) f.SetValue(copy, Copy(f.GetValue(v), map));
            return copy;
        }

        static Delegate Retarget(Delegate d, Dictionary<object, object> map)
        {
            Delegate res = null;
            bool changed = false;
            foreach (var part in d.GetInvocationList())
            {
                var p = part;
                if (p.Target is Object o && map.TryGetValue(o, out var nt))
                {
                    p = Delegate.CreateDelegate(p.GetType(), nt, p.Method);
                    changed = true;
                }
                res = Delegate.Combine(res, p);
            }
            return changed ? res : d;
        }
    }
}
