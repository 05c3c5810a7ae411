// Stand-in for Unity's serializer defaults (engine not rebuilt): as Unity does for a new component or
// ScriptableObject, null serialized fields (public or [SerializeField], not [NonSerialized]) of a
// string, list, array or [Serializable] class type get an empty value, nested classes too; the
// objects and assets that a scene's builder made are filled again once it returns, as a loaded scene is.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedDefaults
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        internal static void Fill(object o, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(o.GetType()))
            {
                var t = f.FieldType;
                var v = f.GetValue(o);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                    else if (IsPlainSerializable(t)) v = Activator.CreateInstance(t, true);
                    if (v != null) f.SetValue(o, v);
                }
                if (v is IList list) { foreach (var e in list) if (e != null && IsPlainSerializable(e.GetType())) Fill(e, depth + 1); }
                else if (v != null && IsPlainSerializable(v.GetType())) Fill(v, depth + 1);
            }
        }

        static bool IsPlainSerializable(Type t) => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
            && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false)
            && !t.Assembly.GetName().Name.StartsWith("System") && t.GetConstructor(Declared, null, Type.EmptyTypes, null) != null
            && !typeof(Delegate).IsAssignableFrom(t);

        static FieldInfo[] Fields(Type type)
        {
            if (s_fields.TryGetValue(type, out var res)) return res;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && !EngineCore.IsCore(t); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false)
                        && !f.IsDefined(typeof(SerializeReference), false) && !f.IsInitOnly)
                        list.Add(f);
            return s_fields[type] = list.ToArray();
        }
    }
}
