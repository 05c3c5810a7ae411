// Stand-in for the studio's Renrovio.CoolUtils.ListUtils (library not in the repo): list and enumerable helpers;
// random picks draw from UnityEngine.Random, so a seed repeats a run.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Renrovio.CoolUtils
{
    public static class ListUtils
    {
        static bool UnityNull<T>(T x) => x == null || (x is Object o && o == null);

        public static bool IsEmpty<T>(this IEnumerable<T> s) => s == null || !s.Any();
        public static bool IsNotEmpty<T>(this IEnumerable<T> s) => !s.IsEmpty();
        public static bool None<T>(this IEnumerable<T> s, Func<T, bool> predicate = null) => s == null || (predicate == null ? !s.Any() : !s.Any(predicate));
        public static List<T> NotNull<T>(this IEnumerable<T> s) => s?.Where(x => x != null).ToList();
        public static List<T> NotUnityNull<T>(this IEnumerable<T> s) => s?.Where(x => !UnityNull(x)).ToList();
        public static void RemoveObjectNull<T>(this List<T> l) => l.RemoveAll(x => UnityNull(x));
        public static void Add<T>(this List<T> l, IEnumerable<T> items) => l.AddRange(items);
        public static void Remove<T>(this List<T> l, IEnumerable<T> items) { foreach (var x in items.ToList()) l.Remove(x); }
        public static void Remove<T>(this List<T> l, Func<T, bool> predicate) => l.RemoveAll(x => predicate(x));
        // Safe index: default when out of range.
        public static T Get<T>(this List<T> l, int i) => i >= 0 && i < l.Count ? l[i] : default;
        public static List<T> ToList<T>(IEnumerable<T> s) => new List<T>(s);
        public static List<T> Clone<T>(this IEnumerable<T> s) => s == null ? null : new List<T>(s);
        public static List<T> ToSingletonList<T>(this T item) => new List<T> { item };
        public static void AddUnique<T>(this List<T> l, T item) { if (!l.Contains(item)) l.Add(item); }
        public static void AddUnique<T>(this List<T> l, IEnumerable<T> items) { foreach (var x in items) l.AddUnique(x); }
        public static bool ContainsAny<T>(this IEnumerable<T> s, IEnumerable<T> others) => s != null && others != null && others.Any(s.Contains);
        public static bool RemoveFirst<T>(this List<T> l, Func<T, bool> predicate)
        {
            int i = l.FindIndex(x => predicate(x));
            if (i >= 0) l.RemoveAt(i);
            return i >= 0;
        }

        public static List<T> Except<T>(this IEnumerable<T> s, T item) => s.Where(x => !EqualityComparer<T>.Default.Equals(x, item)).ToList();
        public static List<T> Except<T>(this IEnumerable<T> s, Func<T, bool> predicate) => s.Where(x => !predicate(x)).ToList();
        public static List<T> Except<T>(this List<T> s, IEnumerable<T> others) { var o = others.ToList(); return s.Where(x => !o.Contains(x)).ToList(); }
        public static List<T> WhereImmediate<T>(this IEnumerable<T> s, Func<T, bool> predicate) => s.Where(predicate).ToList();
        public static List<R> SelectImmediate<T, R>(this List<T> s, Func<T, R> selector) => s.Select(selector).ToList();
        public static List<T> TakeWhilePlusOne<T>(this IEnumerable<T> s, Func<T, bool> predicate)
        {
            var r = new List<T>();
            foreach (var x in s) { r.Add(x); if (!predicate(x)) break; }
            return r;
        }

        public static T Random<T>(this IEnumerable<T> s)
        {
            var l = s as IList<T> ?? s?.ToList();
            return l == null || l.Count == 0 ? default : l[UnityEngine.Random.Range(0, l.Count)];
        }

        public static T RandomWhere<T>(this IEnumerable<T> s, Func<T, bool> predicate) => s.Where(predicate).Random();

        public static List<T> Shuffle<T>(this IEnumerable<T> s)
        {
            var l = new List<T>(s);
            for (int i = l.Count - 1; i > 0; i--) { int j = UnityEngine.Random.Range(0, i + 1); (l[i], l[j]) = (l[j], l[i]); }
            return l;
        }

        public static T WithLowest<T, K>(this IEnumerable<T> s, Func<T, K> key)
        {
            var c = Comparer<K>.Default; T best = default; K bestKey = default; bool any = false;
            foreach (var x in s) { var k = key(x); if (!any || c.Compare(k, bestKey) < 0) { best = x; bestKey = k; any = true; } }
            return best;
        }

        public static K GetLowest<T, K>(this List<T> s, Func<T, K> key) => s.Select(key).Min();
        public static T Before<T>(this List<T> l, T item) => l[(l.IndexOf(item) - 1 + l.Count) % l.Count];
        public static T After<T>(this List<T> l, T item) => l[(l.IndexOf(item) + 1) % l.Count];
        public static string Stringify<T>(this IEnumerable<T> s) => "[" + string.Join(", ", s) + "]";

        public static List<T> GenerateList<T>(int count, Func<T> make) => Enumerable.Range(0, Math.Max(count, 0)).Select(_ => make()).ToList();
        public static List<T> GenerateList<T>(this MonoBehaviour host, int count, Func<int, T> make) => Enumerable.Range(0, Math.Max(count, 0)).Select(make).ToList();
        public static List<int> Numbers(int count) => Enumerable.Range(0, Math.Max(count, 0)).ToList();
        public static List<int> Numbers(this MonoBehaviour host, int count) => Numbers(count);
        // from .. to, upper bound excluded.
        public static List<int> Numbers(this MonoBehaviour host, float from, float to) { int a = Mathf.RoundToInt(from); return Numbers(Mathf.RoundToInt(to) - a).Select(i => i + a).ToList(); }
        // center - range .. center + range.
        public static List<int> NumberRange(int center, int range) => Enumerable.Range(center - Math.Abs(range), 2 * Math.Abs(range) + 1).ToList();
        public static List<float> UnitFractions(object host, int count) => Numbers(count).Select(i => count > 1 ? i / (float)(count - 1) : 0f).ToList();

        public static void Destroy(this IEnumerable<Component> s) { foreach (var c in s.ToList()) if (c != null) Object.Destroy(c.gameObject); }
        public static void DestroyImmediate(this IEnumerable<Component> s) { foreach (var c in s.ToList()) if (c != null) Object.DestroyImmediate(c.gameObject); }

        public static int TryIncreaseBy<K>(this Dictionary<K, int> d, K key, int amount) { d.TryGetValue(key, out var v); return d[key] = v + amount; }
        public static int TryLogHighscore<K>(this Dictionary<K, int> d, K key, int value) { return d[key] = d.TryGetValue(key, out var v) ? Math.Max(v, value) : value; }
    }
}
