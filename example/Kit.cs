// The engine's part shared by every scene builder: a scene's root objects are made inactive and
// woken together once the builder has filled them, as a loaded scene is; prefabs that a scene
// instantiates stay under an inactive root, as assets do. Every scene also holds the persistent
// managers (built once, kept by their own Awake) and shares the data assets of GameData.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Kit
{
    static readonly List<GameObject> roots = new List<GameObject>();
    static Transform prefabs;

    // Registers a scene's builder for its name: data and persistent managers first, then what the
    // scene holds; the roots wake together.
    public static void Scene(string name, Action build)
    {
        EngineHost.RegisterScene(name, () =>
        {
            roots.Clear();
            prefabs = Root("Prefabs").transform;
            GameData.Ensure();
            Persistent.builtInThisScene = null;
            if (SaveManager.instance == null) Persistent.Build();
            build();
            roots.Where(r => r.transform != prefabs).ToList().ForEach(r => r.SetActive(true));
        });
    }

    public static GameObject Root(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false); // woken once filled, as a loaded scene is
        roots.Add(go);
        return go;
    }

    public static GameObject Prefab(string name) => Child(name, prefabs).gameObject;

    public static Transform Child(string name, Transform parent, Vector3 localPos = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        return go.transform;
    }

    public static GameObject Hidden(string name, Transform parent)
    {
        var go = Child(name, parent).gameObject;
        go.SetActive(false);
        return go;
    }

    public static LineRenderer Line(string name, Transform parent) => Child(name, parent).gameObject.AddComponent<LineRenderer>();

    public static TextMeshProUGUI Text(string name, Transform parent) => Child(name, parent).gameObject.AddComponent<TextMeshProUGUI>();

    // A button wired, as the scene wires it, to its handler.
    public static T Button<T>(string name, Transform parent, UnityAction onClick = null) where T : Button
    {
        var b = Child(name, parent).gameObject.AddComponent<T>();
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    public static Button Button(string name, Transform parent, UnityAction onClick = null) => Button<Button>(name, parent, onClick);

    public static T Asset<T>() where T : ScriptableObject => ScriptableObject.CreateInstance<T>();

    // A prefab kept with the data assets, across scenes: under an inactive root that no scene owns.
    public static GameObject AssetPrefab(string name) => Child(name, GameData.assetsRoot).gameObject;
}
