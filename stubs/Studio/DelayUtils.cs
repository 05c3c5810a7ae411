// Stand-in for the studio's Renrovio.CoolUtils.DelayUtils / Delay (library not in the repo): a scheduler run on
// UnityEngine.EngineHost.onUpdate with Time.time (scaled) and Time.frameCount; callbacks run in order, exceptions logged;
// a delay whose host has been destroyed stops, as the host's coroutine would.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Renrovio.CoolUtils
{
    public class Delay
    {
        internal MonoBehaviour host;
        internal Func<bool> step;
        internal bool over;
    }

    public static class DelayUtils
    {
        static readonly List<Delay> queue = new List<Delay>();
        static int generation;

        static DelayUtils()
        {
            EngineHost.onUpdate += Tick;
            EngineHost.onReset += () => { queue.Clear(); generation++; };
        }

        static void Tick()
        {
            int gen = generation;
            foreach (var d in queue.ToArray())
            {
                if (gen != generation) return;
                if (d.over) continue;
                if (d.host is object && d.host == null) { d.over = true; continue; } // a destroyed host's coroutines stop, as in Unity
                try { if (d.step()) d.over = true; }
                catch (Exception e) { d.over = true; Debug.LogException(e); }
            }
            queue.RemoveAll(d => d.over);
        }

        static Delay Add(MonoBehaviour host, Func<bool> step) { var d = new Delay { host = host, step = step }; queue.Add(d); return d; }
        static Delay Done() => new Delay { over = true };
        static void Run(Action a) { try { a?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }

        public static void Cancel(this Delay delay) { if (delay != null) delay.over = true; }

        // A wait lasts at least until the next frame, as a coroutine's WaitForSeconds does.
        public static Delay Wait(this MonoBehaviour host, float seconds, Action action)
        {
            float end = Time.time + seconds; int frame = Time.frameCount;
            return Add(host, () => { if (Time.frameCount <= frame || Time.time < end) return false; Run(action); return true; });
        }

        public static Delay Wait(this float seconds, MonoBehaviour host, Action action) => Wait(host, seconds, action);
        public static Delay WaitOneFrame(this MonoBehaviour host, Action action) => WaitForFrames(host, 1, action);

        public static Delay WaitForFrames(this MonoBehaviour host, int frames, Action action)
        {
            int target = Time.frameCount + Math.Max(frames, 1);
            return Add(host, () => { if (Time.frameCount < target) return false; Run(action); return true; });
        }

        // Checks at once, then every interval (0: every frame); gives up (action not run) after checkLimit checks (-1: never).
        public static Delay When(this MonoBehaviour host, Func<bool> condition, Action action, float interval = 0f, int checkLimit = -1)
        {
            if (condition()) { Run(action); return Done(); }
            int checks = 1; float next = Time.time + interval;
            return Add(host, () =>
            {
                if (Time.time < next) return false;
                next = Time.time + interval;
                if (condition()) { Run(action); return true; }
                if (checkLimit >= 0 && ++checks >= checkLimit) { Debug.LogWarning("DelayUtils.When: gave up after " + checks + " checks"); return true; }
                return false;
            });
        }

        // Runs body while condition holds, every interval (<= 0: all at once, now), then onEnd; at most checkLimit bodies (-1: no limit).
        public static Delay While(this MonoBehaviour host, Func<bool> condition, Action body, float interval = 0f, Action onEnd = null, int checkLimit = -1)
        {
            int count = 0;
            bool Limit() => checkLimit >= 0 && count >= checkLimit;
            if (interval <= 0f)
            {
                while (!Limit() && condition()) { count++; Run(body); }
                Run(onEnd);
                return Done();
            }
            if (!condition()) { Run(onEnd); return Done(); }
            count++; Run(body);
            float next = Time.time + interval;
            return Add(host, () =>
            {
                if (Time.time < next) return false;
                next = Time.time + interval;
                if (!Limit() && condition()) { count++; Run(body); return false; }
                Run(onEnd);
                return true;
            });
        }

        public static Delay For(this MonoBehaviour host, int count, Action body, float interval = 0f, Action onEnd = null) =>
            For(host, count, _ => body(), interval, onEnd);

        // Runs body(0..count-1): all now when interval <= 0, else the first now and one more every interval; then onEnd.
        public static Delay For(this MonoBehaviour host, int count, Action<int> body, float interval = 0f, Action onEnd = null)
        {
            if (interval <= 0f)
            {
                for (int i = 0; i < count; i++) Run(() => body(i));
                Run(onEnd);
                return Done();
            }
            if (count <= 0) { Run(onEnd); return Done(); }
            int n = 0;
            Run(() => body(n++));
            float next = Time.time + interval;
            return Add(host, () =>
            {
                if (n >= count) { Run(onEnd); return true; }
                if (Time.time < next) return false;
                next = Time.time + interval;
                Run(() => body(n++));
                if (n < count) return false;
                Run(onEnd);
                return true;
            });
        }

        // Calls action on a snapshot of the items (so the collection may change meanwhile): all now when interval <= 0,
        // else the first now and one more every interval; then onEnd.
        public static Delay ForEach<T>(this IEnumerable<T> items, Action<T> action, MonoBehaviour host = null, float interval = 0f, Action onEnd = null)
        {
            var list = items?.ToList() ?? new List<T>();
            return For(host, list.Count, i => action(list[i]), interval, onEnd);
        }
    }
}
