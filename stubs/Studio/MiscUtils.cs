// Stand-in for the studio's Renrovio.CoolUtils helpers (library not in the repo): RandomUtils (draws from
// UnityEngine.Random), vector, transform, colour, string, UI and prefab helpers acting on the engine stand-in's objects.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Renrovio.CoolUtils
{
    public static class RandomUtils
    {
        public static bool PercentChance(int percent) => UnityEngine.Random.value * 100f < percent;
        public static bool PercentChance(this float percent) => UnityEngine.Random.value * 100f < percent;
        public static bool CoinFlip(object host) => UnityEngine.Random.value < 0.5f;
        // Ints: max excluded.
        public static int Random(object host, int min, int max) => UnityEngine.Random.Range(min, max);
        public static int Random(object host, params int[] choices) => choices[UnityEngine.Random.Range(0, choices.Length)];
        public static int Random(this MonoBehaviour host, int max) => UnityEngine.Random.Range(0, max);
        public static int Random(this MonoBehaviour host, int min, int max) => UnityEngine.Random.Range(min, max);
        public static float MoreOrLessPercent(float value, float percent) => value * (1f + UnityEngine.Random.Range(-percent, percent) / 100f);
        public static Vector3 RandomOnSphere(object host) => UnityEngine.Random.onUnitSphere;

        // An element drawn with probability proportional to its weight (default when all weights are 0).
        public static T WeightedRandom<T>(this IEnumerable<T> s, Func<T, float> weight)
        {
            var l = s.ToList(); float total = l.Sum(x => Math.Max(weight(x), 0f)), r = UnityEngine.Random.value * total;
            foreach (var x in l) { float w = Math.Max(weight(x), 0f); if (w > 0f && r < w) return x; r -= w; }
            return l.LastOrDefault(x => weight(x) > 0f);
        }

        public static R WeightedRandom<T, R>(this IEnumerable<T> s, Func<T, R> select, Func<T, float> weight) { var x = s.WeightedRandom(weight); return x == null ? default : select(x); }
    }

    public static class Vector3Utils
    {
        public static Vector3 AddY(this Vector3 v, float y) => new Vector3(v.x, v.y + y, v.z);
        public static Vector3 WithY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
        public static Vector3 WithMagnitude(this Vector3 v, float m) => v.normalized * m;
        public static Vector3 VectorTo(this Vector3 from, Vector3 to) => to - from;
        public static Vector3 VectorTo(this Component from, Vector3 to) => to - from.transform.position;
        public static float DistanceTo(this Vector3 from, Vector3 to) => (to - from).magnitude;
        public static float SqrDistanceTo(this Vector3 from, Vector3 to) => (to - from).sqrMagnitude;
        public static bool IsNan(Vector3 v) => float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
        public static Vector3 RandomInsideSphere(this Component host, float radius = 1f) => UnityEngine.Random.insideUnitSphere * radius;
        // Point at t (0..1) on an arc from `from` to `to` peaking `height` above the straight line.
        public static Vector3 ParabolaTo(Vector3 from, Vector3 to, float height, float t) => from + (to - from) * t + Vector3.up * (4f * height * t * (1f - t));
    }

    public static class QuaternionUtil
    {
        public static Quaternion LookAt(Vector3 from, Vector3 to) => to == from ? Quaternion.identity : Quaternion.LookRotation(to - from);
    }

    public static class T2Utils
    {
        public static Vector2 WithY(this Vector2 v, float y) => new Vector2(v.x, y);
        public static Vector2Int Round(this Vector2 v) => new Vector2Int(MathUtils.Round(v.x), MathUtils.Round(v.y));
        public static Vector2 RotateDegrees(this Vector2 v, float degrees)
        {
            float r = degrees * Mathf.Deg2Rad, c = Mathf.Cos(r), s = Mathf.Sin(r);
            return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
        }
    }

    public static class Vector2IntUtils
    {
        public static Vector2Int VectorTo(this Vector2Int from, Vector2Int to) => to - from;
        public static float DistanceTo(this Vector2Int from, Vector2Int to) => (to - from).magnitude;
        public static int DiagDistanceTo(this Vector2Int from, Vector2Int to) => Math.Max(Math.Abs(to.x - from.x), Math.Abs(to.y - from.y));
        public static int CardDistanceTo(this Vector2Int from, Vector2Int to) => Math.Abs(to.x - from.x) + Math.Abs(to.y - from.y);
        public static Vector2Int Sign(this Vector2Int v) => new Vector2Int(Math.Sign(v.x), Math.Sign(v.y));
        public static Vector2Int GetNormalizedIntVectorDirection(this Vector2Int v) => Sign(v);
        // Unsigned angle (degrees) at `center` between the directions to a and to b.
        public static float Angle(Vector2Int center, Vector2Int a, Vector2Int b) => Vector2.Angle(a - center, b - center);
    }

    public static class PositionUtils
    {
        public static float DistanceTo(this Component c, Vector3 p) => (p - c.transform.position).magnitude;
        public static float GetY(this Component c) => c.transform.position.y;
        public static void SetY(this Component c, float y) { var p = c.transform.position; p.y = y; c.transform.position = p; }
        public static void AddY(this Component c, float y) => SetY(c, c.GetY() + y);
        public static void SetX(this GameObject g, float x) { var p = g.transform.position; p.x = x; g.transform.position = p; }
        public static void SetZ(this GameObject g, float z) { var p = g.transform.position; p.z = z; g.transform.position = p; }
        public static float GetLocalZ(this Transform t) => t.localPosition.z;
        public static void SetLocalY(this Transform t, float y) { var p = t.localPosition; p.y = y; t.localPosition = p; }
        public static void SetLocalZ(this Transform t, float z) { var p = t.localPosition; p.z = z; t.localPosition = p; }
        public static void AddLocalY(this Transform t, float y) => SetLocalY(t, t.localPosition.y + y);
    }

    public static class RotationUtils
    {
        static void SetEuler(Transform t, int axis, float v) { var e = t.eulerAngles; t.eulerAngles = new Vector3(axis == 0 ? v : e.x, axis == 1 ? v : e.y, axis == 2 ? v : e.z); }
        public static void SetRotationX(this Transform t, float x) => SetEuler(t, 0, x);
        public static void SetRotationY(this Transform t, float y) => SetEuler(t, 1, y);
        public static void SetRotationY(this GameObject g, float y) => SetEuler(g.transform, 1, y);
        public static float GetRotationY(this Transform t) => t.eulerAngles.y;
        public static void AddRotationY(this Transform t, float y) => SetEuler(t, 1, t.eulerAngles.y + y);
    }

    public static class TransformUtils
    {
        public static List<Transform> Children(this Component c) { var t = c.transform; var l = new List<Transform>(); for (int i = 0; i < t.childCount; i++) l.Add(t.GetChild(i)); return l; }
        public static List<Transform> Children(this GameObject g) => Children(g.transform);
        public static Transform GetChild(this GameObject g, int i) => g.transform.GetChild(i);
        public static void SetActive(this Component c, bool active) => c.gameObject.SetActive(active);
        public static void ToggleActive(this GameObject g) => g.SetActive(!g.activeSelf);
        public static void SetScale(this Component c, float s) => c.transform.localScale = Vector3.one * s;
        public static void SetScale(this GameObject g, float s) => g.transform.localScale = Vector3.one * s;
        public static void DestroyChildren(this Component c) => c.Children().Destroy();
        public static List<Scene> GetLoadedScenes(this MonoBehaviour host) => Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt).Where(s => s.isLoaded).ToList();

        public static T Instantiate<T>(this T prefab, Transform parent) where T : Object => Object.Instantiate(prefab, parent);
        public static T Instantiate<T>(this T prefab, Component owner) where T : Object => Object.Instantiate(prefab, owner.transform);
        public static T Instantiate<T>(this T prefab, Transform parent, Vector3 position) where T : Object => Object.Instantiate(prefab, position, Quaternion.identity, parent);
        public static T Instantiate<T>(this T prefab, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Object.Instantiate(prefab, position, rotation, parent);
    }

    public static class PrefabUtils
    {
        public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent) => Object.Instantiate(prefab, position, rotation, parent);
    }

    public static class ColorUtils
    {
        public static void SetAlpha(this Graphic g, float a) { var c = g.color; c.a = a; g.color = c; }
        // "#RRGGBB" or "#RRGGBBAA", for rich text.
        public static string ToHex(this Color c, bool alpha = true)
        {
            string B(float f) => ((int)Math.Round(Mathf.Clamp01(f) * 255f)).ToString("X2");
            return "#" + B(c.r) + B(c.g) + B(c.b) + (alpha ? B(c.a) : "");
        }
    }

    public static class StringUtils
    {
        public static string Append(this string s, string suffix) => s + suffix;
        public static string Join<T>(this IEnumerable<T> items, string separator) => string.Join(separator, items);
        public static string Regex(this string s, string pattern, string replacement) => System.Text.RegularExpressions.Regex.Replace(s, pattern, replacement);
    }

    public static class MiscUtils
    {
        public static bool IsStrictlyEarlierThan(this DateTime a, DateTime b) => a < b;
        public static bool IsSelected(this Selectable s) => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == s.gameObject;
        public static void ScrollTo(this ScrollRect s, float normalized) => s.verticalNormalizedPosition = normalized;
        public static string GetValue(this TMP_Dropdown d) => d.options[d.value].text;
        public static void Set(this LineRenderer lr, List<Vector3> points) { lr.positionCount = points.Count; lr.SetPositions(points.ToArray()); }

        public static void AddOneTimeListener(this UnityEvent2 e, Action action)
        {
            Action once = null;
            once = () => { e.RemoveListener(once); action(); };
            e.AddListener(once);
        }

        public static void AddOneTimeListener(this UnityEvent2 e, UnityEvent other) => AddOneTimeListener(e, () => other.Invoke());

        public static void AddOneTimeListener(this UnityEvent e, UnityAction action)
        {
            UnityAction once = null;
            once = () => { e.RemoveListener(once); action(); };
            e.AddListener(once);
        }
    }
}
