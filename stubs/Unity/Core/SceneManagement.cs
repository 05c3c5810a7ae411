// Stand-in for Unity's UnityEngine.SceneManagement (engine not rebuilt): no scene files; a scene is
// the set of root objects created while it loads. Hosts register a builder per scene name
// (EngineHost.RegisterScene, build indices in registration order); other names load empty. Objects
// the builder creates get Awake/OnEnable after it returns (fields can be wired first, as in a scene).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Only Single exists here; Unity's enum also has Additive.
    /// </summary>
    public enum LoadSceneMode { Single = 0 }

    internal sealed class SceneData
    {
        public int handle, buildIndex;
        public string name, path;
        public bool isLoaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly SceneData m_data;
        internal Scene(SceneData data) { m_data = data; }
        internal SceneData data => m_data;

        public int handle => m_data?.handle ?? 0;
        public string name => m_data?.name;
        public bool isLoaded => m_data?.isLoaded ?? false;
        /// <summary>
        /// A scene that is unloaded or default gives an empty array here, whereas Unity throws for
        /// a scene that is not loaded.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            var res = new List<GameObject>();
            foreach (var go in EngineCore.s_gameObjects)
                if (!go.m_dead && (object)go.transform.m_parent == null && go.m_scene == m_data) res.Add(go);
            return res.ToArray();
        }

        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        sealed class Pending
        {
            public string name;
            public LoadSceneMode mode;
            public SceneData unload;
            public AsyncOperation op;
        }

        static readonly List<(string name, Action build)> s_registered = new List<(string, Action)>();
        static readonly List<SceneData> s_loaded = new List<SceneData>();
        static readonly List<Pending> s_pending = new List<Pending>();
        static int s_nextHandle;
        internal static SceneData s_active, s_building, s_ddol;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() => ResetState();

        internal static void ResetState()
        {
            s_loaded.Clear();
            s_pending.Clear();
            s_building = null;
            s_ddol = new SceneData { handle = -1, name = "DontDestroyOnLoad", path = "", buildIndex = -1, isLoaded = true };
            s_active = NewScene("");
            sceneLoaded = null;
        }

        internal static void Register(string name, Action build)
        {
            int i = s_registered.FindIndex(r => r.name == name);
            if (i >= 0) s_registered[i] = (name, build);
            else s_registered.Add((name, build));
        }

        static SceneData NewScene(string name)
        {
            int index = s_registered.FindIndex(r => r.name == name);
            var sd = new SceneData { handle = ++s_nextHandle, name = name, buildIndex = index, path = index >= 0 ? ScenePath(name) : "", isLoaded = true };
            s_loaded.Add(sd);
            return sd;
        }

        /// <summary>
        /// Every registered scene gets a path under this fixed folder; in Unity the path is where
        /// the scene asset actually sits.
        /// </summary>
        static string ScenePath(string name) => "Assets/Scenes/" + name + ".unity";
        internal static string PathOf(int buildIndex) => NameOf(buildIndex) is string n ? ScenePath(n) : "";

        public static int sceneCount => s_loaded.Count;
        public static int sceneCountInBuildSettings => s_registered.Count;
        public static Scene GetActiveScene() => new Scene(s_active);
        public static Scene GetSceneAt(int index) => new Scene(s_loaded[index]);
        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scene.data.isLoaded || scene.data == s_ddol) return false;
            s_active = scene.data;
            return true;
        }

        static string NameOf(int buildIndex) => buildIndex >= 0 && buildIndex < s_registered.Count ? s_registered[buildIndex].name : null;

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneName, mode);
        /// <summary>
        /// An unregistered name still yields an operation and an empty scene here; Unity logs an
        /// error and returns null.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var p = new Pending { name = sceneName, mode = mode, op = new AsyncOperation() };
            s_pending.Add(p);
            return p.op;
        }

        /// <summary>
        /// The last loaded scene can be unloaded here too, which Unity refuses.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.data == null || !scene.data.isLoaded) return null;
            var p = new Pending { unload = scene.data, op = new AsyncOperation() };
            s_pending.Add(p);
            return p.op;
        }
        // Called by the player loop: at the start of a frame (loads requested between frames) and at its end.
        internal static void ProcessPending()
        {
            while (s_pending.Count > 0)
            {
                var p = s_pending[0];
                p.op.progress = 0.9f;
                if (p.unload == null && !p.op.allowSceneActivation) return;
                s_pending.RemoveAt(0);
                if (p.unload != null) Unload(p.unload);
                else Load(p.name, p.mode);
                p.op.Finish();
            }
        }

        // As the engine unloads a scene: every object is deactivated (OnDisable) before any is destroyed (OnDestroy).
        static void DestroyRoots(SceneData sd)
        {
            var roots = new Scene(sd).GetRootGameObjects();
            foreach (var go in roots) if (go.activeInHierarchy) EngineCore.Deactivate(go);
            foreach (var go in roots) EngineCore.DestroyNow(go);
        }

        static void Unload(SceneData sd)
        {
            if (!sd.isLoaded) return;
            DestroyRoots(sd);
            sd.isLoaded = false;
            s_loaded.Remove(sd);
            if (s_active == sd && s_loaded.Count > 0) SetActiveScene(new Scene(s_loaded[0]));
        }

        static void Load(string name, LoadSceneMode mode)
        {
            Application.isPlaying = true;
            if (mode == LoadSceneMode.Single)
                foreach (var old in s_loaded.ToArray()) Unload(old);
            var sd = NewScene(name);
            if (mode == LoadSceneMode.Single) s_active = sd;
            var build = s_registered.Find(r => r.name == name).build;
            var created = new List<GameObject>();
            var outerCreated = EngineCore.s_createdWhileDeferred;
            var outerBuilding = s_building;
            s_building = sd;
            EngineCore.s_createdWhileDeferred = created;
            EngineCore.s_defer++;
            var assets = new List<ScriptableObject>();
            var outerAssets = EngineCore.s_assetsCreatedWhileBuilding;
            EngineCore.s_assetsCreatedWhileBuilding = assets;
            try { build?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                EngineCore.s_defer--;
                s_building = outerBuilding;
                EngineCore.s_createdWhileDeferred = outerCreated;
                outerCreated?.AddRange(created);
                foreach (var go in created) foreach (var c in go.m_components) SerializedDefaults.Fill(c);
                EngineCore.s_assetsCreatedWhileBuilding = outerAssets;
                outerAssets?.AddRange(assets);
                foreach (var so in assets) SerializedDefaults.Fill(so);
            }
            if (EngineCore.s_defer == 0)
                foreach (var go in created)
                    if (!go.m_dead && go.activeInHierarchy) EngineCore.Activate(go);
            Raise(sceneLoaded, new Scene(sd), mode);
        }

        static void Raise(Delegate d, params object[] args)
        {
            if (d == null) return;
            foreach (var h in d.GetInvocationList())
            {
                try { h.DynamicInvoke(args); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => SceneManager.PathOf(buildIndex);
    }
}
