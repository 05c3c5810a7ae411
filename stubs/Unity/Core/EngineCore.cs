// Stand-in for the Unity engine's native object registry and player loop (engine not rebuilt): live
// objects, message dispatch by reflection (cached per type), activation, Start/Update/LateUpdate,
// coroutines, Invoke timers, deferred destruction. Internal; hosts drive it through EngineHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps live GameObjects, ScriptableObjects and updating Behaviours in static lists, and calls
    /// message methods found by reflection, with each type's lookups cached in a TypeMessages.
    /// Activation goes from Activate to Awaken, which runs Awake once, runs OnEnable when the
    /// behaviour is enabled and active in the hierarchy, and then queues it for Start. While
    /// s_defer is above zero, all of this is held back so clones can be built. Frame works through
    /// the queues step by step. s_version is raised by registrations and GameObject kills, and it
    /// clears FindAll's cached results. Dead GameObjects leave s_gameObjects at the end of a frame.
    /// </summary>
    internal sealed class TypeMessages
    {
        public MethodInfo awake, start, update, lateUpdate, onEnable, onDisable, onDestroy;
        public readonly Dictionary<string, MethodInfo[]> byName = new Dictionary<string, MethodInfo[]>();
    }

    internal static class EngineCore
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        internal static int s_version, s_defer;
        internal static List<ScriptableObject> s_assetsCreatedWhileBuilding;
        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        internal static List<GameObject> s_createdWhileDeferred;
        static readonly List<Behaviour> s_updaters = new List<Behaviour>(), s_lateUpdaters = new List<Behaviour>();
        static List<Behaviour> s_startQueue = new List<Behaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>(), s_endOfFrame = new List<Coroutine>();
        static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float due)> s_destroys = new List<(Object, float)>();
        static readonly Dictionary<Type, TypeMessages> s_types = new Dictionary<Type, TypeMessages>();
        static readonly Dictionary<(Type, bool), Object[]> s_find = new Dictionary<(Type, bool), Object[]>();
        static readonly List<WeakReference<ScriptableObject>> s_assets = new List<WeakReference<ScriptableObject>>();
        static int s_findVersion = -1;
        static bool s_dirtyList;

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public float due, repeat;
            public bool cancelled;
        }

        internal static bool IsCore(Type t) => t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component)
            || t == typeof(Transform) || t == typeof(ScriptableObject) || t == typeof(Object) || t == typeof(object) || t == null;

        internal static TypeMessages Info(Type type)
        {
            if (s_types.TryGetValue(type, out var info)) return info;
            info = new TypeMessages
            {
                awake = Message(type, "Awake"), start = Message(type, "Start"), update = Message(type, "Update"),
                lateUpdate = Message(type, "LateUpdate"), onEnable = Message(type, "OnEnable"),
                onDisable = Message(type, "OnDisable"), onDestroy = Message(type, "OnDestroy"),
            };
            s_types[type] = info;
            return info;
        }

        static MethodInfo Message(Type type, string name)
        {
            for (var t = type; !IsCore(t); t = t.BaseType)
            {
                var m = t.GetMethod(name, Declared, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        static MethodInfo[] Methods(Type type, string name)
        {
            var info = Info(type);
            if (info.byName.TryGetValue(name, out var ms)) return ms;
            var list = new List<MethodInfo>();
            for (var t = type; !IsCore(t); t = t.BaseType)
                foreach (var m in t.GetMethods(Declared))
                    if (m.Name == name && m.GetParameters().Length <= 1) list.Add(m);
            return info.byName[name] = list.ToArray();
        }

        internal static void Send(Object target, MethodInfo m, object[] args = null)
        {
            if (m == null) return;
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static bool SendMessage(MonoBehaviour target, string name, object value)
        {
            MethodInfo zero = null, one = null;
            foreach (var m in Methods(target.GetType(), name))
            {
                var ps = m.GetParameters();
                if (ps.Length == 0) { zero ??= m; continue; }
                if (one == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) one = m;
            }
            if (one != null && (value != null || zero == null)) Send(target, one, new[] { value });
            else if (zero != null) Send(target, zero);
            else return false;
            return true;
        }

        internal static void Register(GameObject go)
        {
            s_gameObjects.Add(go);
            s_createdWhileDeferred?.Add(go);
            s_version++;
        }

        internal static void Register(Component c)
        {
            s_version++;
            if (!(c is Behaviour b)) return;
            var info = Info(c.GetType());
            if (info.update != null) s_updaters.Add(b);
            if (info.lateUpdate != null) s_lateUpdaters.Add(b);
        }

        // The GameObject has become active in the hierarchy: Awake and OnEnable down the tree.
        internal static void Activate(GameObject go)
        {
            if (s_defer > 0) return;
            foreach (var c in go.m_components.ToArray())
            {
                if (!go.activeInHierarchy || go.m_dead) return;
                if (!c.m_dead) Awaken(c);
            }
            foreach (var child in go.transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf && go.activeInHierarchy) Activate(child.m_gameObject);
        }

        internal static void Awaken(Component c)
        {
            if (s_defer > 0 || !(c is Behaviour b)) return;
            var info = Info(b.GetType());
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                Send(b, info.awake);
            }
            if (b.m_enabled && !b.m_live && !b.m_dead && b.m_gameObject.activeInHierarchy)
            {
                b.m_live = true;
                Send(b, info.onEnable);
                if (!b.m_started) s_startQueue.Add(b);
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.m_live) return;
            b.m_live = false;
            Send(b, Info(b.GetType()).onDisable);
        }

        // The GameObject is no longer active in the hierarchy: OnDisable down the tree; coroutines stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
                if (c is Behaviour b)
                {
                    Disable(b);
                    if (b is MonoBehaviour mb) foreach (var co in mb.m_coroutines.ToArray()) co.Stop();
                }
            foreach (var child in go.transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf) Deactivate(child.m_gameObject);
        }

        internal static void Register(ScriptableObject so)
        {
            s_assets.Add(new WeakReference<ScriptableObject>(so));
            s_assetsCreatedWhileBuilding?.Add(so);
            s_version++;
        }

        internal static Object[] FindAll(Type type, bool includeInactive)
        {
            if (s_findVersion != s_version) { s_find.Clear(); s_findVersion = s_version; }
            if (s_find.TryGetValue((type, includeInactive), out var res)) return res;
            var list = new List<Object>();
            foreach (var go in s_gameObjects)
                if (!go.m_dead && (includeInactive || go.activeInHierarchy))
                    foreach (var c in go.m_components)
                        if (!c.m_dead && type.IsInstanceOfType(c)) list.Add(c);
            if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                s_assets.RemoveAll(w => !w.TryGetTarget(out var so) || so.m_dead);
                foreach (var w in s_assets)
                    if (w.TryGetTarget(out var so) && type.IsInstanceOfType(so)) list.Add(so);
            }
            return s_find[(type, includeInactive)] = list.ToArray();
        }

        internal static void QueueDestroy(Object obj, float t) => s_destroys.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_dead) return;
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Deactivate(go);
                    var parent = go.transform.m_parent;
                    if ((object)parent != null) parent.m_children.Remove(go.transform);
                    go.transform.m_parent = null;
                    Kill(go);
                    break;
                case Transform _:
                    Debug.LogError("Can't destroy Transform component. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                    break;
                case Component c:
                    if (c is Behaviour b)
                    {
                        Disable(b);
                        if (b.m_awoken) Send(b, Info(b.GetType()).onDestroy);
                        if (b is MonoBehaviour mb) Stop(mb);
                    }
                    c.m_dead = true;
                    c.m_gameObject.RemoveComponent(c);
                    break;
                case ScriptableObject so:
                    var info = Info(so.GetType());
                    Send(so, info.onDisable);
                    Send(so, info.onDestroy);
                    so.m_dead = true;
                    break;
                default:
                    obj.m_dead = true;
                    break;
            }
        }

        static void Kill(GameObject go)
        {
            go.m_dead = true;
            s_dirtyList = true;
            s_version++;
            foreach (var c in go.m_components.ToArray())
            {
                if (c is Behaviour b && b.m_awoken) Send(b, Info(b.GetType()).onDestroy);
                if (c is MonoBehaviour mb) Stop(mb);
                c.m_dead = true;
            }
            foreach (var child in go.transform.m_children.ToArray()) Kill(child.m_gameObject);
        }

        static void Stop(MonoBehaviour mb)
        {
            foreach (var co in mb.m_coroutines.ToArray()) co.Stop();
            CancelInvoke(mb, null);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            owner.m_coroutines.Add(co);
            Advance(co);
            if (!co.m_done) s_coroutines.Add(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.m_frame = Time.frameCount;
            co.m_wait = null;
            while (!co.m_done)
            {
                if (co.m_stack.Count == 0) { co.Stop(); return; }
                var e = co.m_stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.Stop(); return; }
                if (!more) { co.m_stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator nested) { co.m_stack.Push(nested); continue; }
                co.m_wait = y;
                if (y is WaitForSeconds w) co.m_until = Time.time + w.m_Seconds;
                else if (y is WaitForEndOfFrame) s_endOfFrame.Add(co);
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            if (co.m_frame >= Time.frameCount) return false;
            switch (co.m_wait)
            {
                case WaitForSeconds _: return Time.time >= co.m_until;
                case WaitForEndOfFrame _: return false;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.m_done;
                default: return true;
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float repeat) =>
            s_invokes.Add(new InvokeEntry { owner = owner, name = name, due = Time.time + time, repeat = repeat });

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            foreach (var e in s_invokes)
                if (ReferenceEquals(e.owner, owner) && (name == null || e.name == name)) e.cancelled = true;
        }

        static void CallInvoke(InvokeEntry e)
        {
            foreach (var m in Methods(e.owner.GetType(), e.name))
                if (m.GetParameters().Length == 0) { Send(e.owner, m); return; }
            Debug.LogError($"Trying to Invoke method: {e.owner.GetType().Name}.{e.name} couldn't be called.");
        }

        static void Call(List<Behaviour> list, Func<TypeMessages, MethodInfo> pick)
        {
            int n = list.Count;
            for (int i = 0; i < n; i++)
            {
                var b = list[i];
                if (b.m_live && b.m_started && !b.m_dead) Send(b, pick(Info(b.GetType())));
            }
            list.RemoveAll(b => b.m_dead);
        }

        /// <summary>
        /// Each frame runs Start, Update, ready coroutines, due Invoke timers, EngineHost's update
        /// event, LateUpdate, end-of-frame coroutines and due destroys, in that order. Unlike
        /// Unity's player loop, it has no FixedUpdate step, no OnGUI and no rendering.
        /// </summary>
        internal static void Frame()
        {
            Application.isPlaying = true;
            Time.Advance(EngineHost.frameStep);
            SceneManager.ProcessPending();

            for (int round = 0; round < 8 && s_startQueue.Count > 0; round++)
            {
                var queue = s_startQueue;
                s_startQueue = new List<Behaviour>();
                foreach (var b in queue)
                    if (!b.m_started && b.m_live && !b.m_dead)
                    {
                        b.m_started = true;
                        // An IEnumerator Start is only called here, which builds its enumerator
                        // without running its body. Unity runs such a Start as a coroutine.
                        Send(b, Info(b.GetType()).start);
                    }
            }

            Call(s_updaters, i => i.update);

            int n = s_coroutines.Count;
            for (int i = 0; i < n; i++)
            {
                var co = s_coroutines[i];
                if (!co.m_done && co.m_owner.m_dead) co.Stop();
                if (!co.m_done && Ready(co)) Advance(co);
            }
            s_coroutines.RemoveAll(c => c.m_done);

            n = s_invokes.Count;
            for (int i = 0; i < n; i++)
            {
                var e = s_invokes[i];
                if (e.cancelled || e.owner.m_dead) { e.cancelled = true; continue; }
                if (Time.time < e.due) continue;
                CallInvoke(e);
                if (e.repeat > 0f) e.due += e.repeat;
                else e.cancelled = true;
            }
            s_invokes.RemoveAll(e => e.cancelled);

            EngineHost.RaiseUpdate();
            Call(s_lateUpdaters, i => i.lateUpdate);

            var eof = s_endOfFrame.ToArray();
            s_endOfFrame.Clear();
            foreach (var co in eof)
                if (!co.m_done && !co.m_owner.m_dead) Advance(co);

            for (int i = 0; i < s_destroys.Count; i++)
            {
                var (obj, due) = s_destroys[i];
                if (due > Time.time) continue;
                s_destroys.RemoveAt(i--);
                if (!obj.m_dead) DestroyNow(obj);
            }

            SceneManager.ProcessPending();
            if (s_dirtyList)
            {
                s_gameObjects.RemoveAll(g => g.m_dead);
                s_dirtyList = false;
            }
        }

        internal static void Reset()
        {
            s_defer = 0;
            s_createdWhileDeferred = null;
            foreach (var go in s_gameObjects.ToArray())
                if (!go.m_dead && (object)go.transform.m_parent == null) DestroyNow(go);
            foreach (var go in s_gameObjects.ToArray())
            {
                go.m_dead = true;
                foreach (var c in go.m_components) c.m_dead = true;
            }
            s_gameObjects.Clear();
            s_updaters.Clear();
            s_lateUpdaters.Clear();
            s_startQueue.Clear();
            s_coroutines.Clear();
            s_endOfFrame.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            s_find.Clear();
            s_version++;
        }
    }
}
