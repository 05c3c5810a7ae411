// Stand-in for DOTween's DG.Tweening core (Tween, Tweener, TweenerCore, Sequence, DOTween.To/Kill): a working
// tween engine. Tweens run on UnityEngine.EngineHost.onUpdate (scaled or unscaled time), read their start
// value when they start (after the delay), ease towards the end, then fire OnComplete and OnKill.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
    public delegate float EaseFunction(float time, float duration, float overshootOrAmplitude, float period);

    public enum LoopType { Restart, Yoyo, Incremental }

    public abstract class Tween
    {
        public object id;
        public object target;
        public float timeScale = 1f;
        internal TweenCallback onComplete, onKill, onUpdate, onStart, onPlay, onStepComplete;
        internal float delay, duration, delayElapsed, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease easeType = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal EaseFunction easeFunction;
        internal float overshoot = 1.70158f, period;
        internal bool active = true, playing = true, autoKill = true, unscaled, startupDone, started, complete;
        internal virtual void Startup() { }
        internal abstract void Render(float loopPosition, int loopIndex);

        internal float Evaluate(float position)
        {
            if (duration <= 0f) return 1f;
            if (easeFunction != null) return easeFunction(position, duration, overshoot, period);
            if (easeCurve != null)
            {
                Keyframe[] keys = easeCurve.keys;
                float len = keys.Length == 0 ? 1f : keys[keys.Length - 1].time;
                return easeCurve.Evaluate(position / duration * len);
            }
            return EaseManager.Evaluate(easeType, position / duration, overshoot, period);
        }

        // Moves to `time` seconds after the delay; returns true when the last loop has ended.
        internal bool Goto(float time)
        {
            if (!startupDone)
            {
                startupDone = true;
                Startup();
                if (!active) return false;
            }
            if (!started)
            {
                started = true;
                DOTween.Fire(this, onStart);
                DOTween.Fire(this, onPlay);
            }
            int prevLoop = duration > 0f ? (int)(elapsed / duration) : 0;
            elapsed = time;
            bool ends = loops >= 0 && (duration <= 0f || time >= duration * loops);
            int loop;
            float pos;
            if (ends)
            {
                loop = Math.Max(loops, 1) - 1;
                pos = duration;
            }
            else
            {
                loop = duration > 0f ? (int)(time / duration) : 0;
                pos = time - loop * duration;
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) pos = duration - pos;
            Render(pos, loop);
            if (!active) return false;
            DOTween.Fire(this, onUpdate);
            for (int i = prevLoop; i < loop && active; i++) DOTween.Fire(this, onStepComplete);
            if (ends && !complete)
            {
                complete = true;
                playing = false;
                DOTween.Fire(this, onStepComplete);
                DOTween.Fire(this, onComplete);
                return true;
            }
            return false;
        }

        internal void Advance(float dt)
        {
            if (!active || !playing) return;
            if (target is UnityEngine.Object o && o == null)
            {
                DOTween.KillTween(this, false);
                return;
            }
            dt *= timeScale;
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
            }
            if (Goto(elapsed + dt) && autoKill && complete && active) DOTween.KillTween(this, false);
        }
    }

    public abstract class Tweener : Tween
    {
    }

    public sealed class Sequence : Tween
    {
        internal readonly List<(float at, Tween tween, TweenCallback callback)> items = new List<(float, Tween, TweenCallback)>();
        float rendered = -1f;
        int renderedLoop;

        internal override void Render(float loopPosition, int loopIndex)
        {
            if (loopIndex != renderedLoop)
            {
                if (loopType != LoopType.Yoyo) RenderRange(duration);
                renderedLoop = loopIndex;
                rendered = -1f;
            }
            RenderRange(loopPosition);
        }

        void RenderRange(float position)
        {
            float from = rendered;
            rendered = position;
            foreach (var (at, tween, callback) in items.ToArray())
            {
                if (!active) return;
                if (callback != null)
                {
                    if (at > from && at <= position) DOTween.Fire(this, callback);
                    continue;
                }
                if (position < at && !tween.startupDone) continue;
                float local = Math.Max(0f, position - at - tween.delay);
                if (local < tween.elapsed) tween.complete = false;
                if (!tween.complete) tween.Goto(local);
            }
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> active = new List<Tween>();
        static bool hooked;

        internal static T Register<T>(T t) where T : Tween
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.onUpdate += Update;
                // Tweens dropped by this reset get no OnKill and keep active set, so IsActive
                // still returns true for them.
                EngineHost.onReset += () => active.Clear();
            }
            active.Add(t);
            return t;
        }

        static void Update()
        {
            foreach (Tween t in active.ToArray())
                t.Advance(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime);
        }

        internal static void Fire(Tween t, TweenCallback callback)
        {
            if (callback == null) return;
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween: an error inside a tween callback was taken care of: " + e);
            }
        }

        internal static void KillTween(Tween t, bool complete)
        {
            if (!t.active) return;
            if (complete && !t.complete && t.loops >= 0) t.Goto(t.duration * t.loops);
            if (!t.active) return;
            t.active = false;
            t.playing = false;
            active.Remove(t);
            Fire(t, t.onKill);
            if (t is Sequence s) foreach (var item in s.items) if (item.tween != null) KillTween(item.tween, false);
        }

        static TweenerCore<T1, T2, TOptions> Make<T1, T2, TOptions>(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2, float, T1> lerp)
            where TOptions : struct
        {
            return Register(new TweenerCore<T1, T2, TOptions>(getter, setter, endValue, duration, lerp));
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Make<float, float, FloatOptions>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Make<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);

        // Punch: oscillates around the start value, `vibrato` times, decaying to it at the end.
        internal static Tweener Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 punch, float duration, int vibrato, float elasticity)
            => Make<Vector3, Vector3, VectorOptions>(getter, setter, punch, duration, (a, b, t) =>
            {
                // DOTween builds a punch from a list of computed keyframes. This stub instead
                // draws one sine of vibrato half-waves that fades linearly, with negative swings
                // scaled by elasticity clamped to 0..1. Here t is the eased progress: with vibrato
                // 10 and t 0.05, sin(0.5π) × 0.95 adds 0.95 of the punch to the start value.
                float s = Mathf.Sin(t * Mathf.PI * Math.Max(vibrato, 1)) * (1f - t);
                return a + b * (s < 0f ? s * Mathf.Clamp01(elasticity) : s);
            });

        static int Kill(Func<Tween, bool> match, bool complete)
        {
            int n = 0;
            foreach (Tween t in active.ToArray())
            {
                if (!t.active || !match(t)) continue;
                KillTween(t, complete);
                n++;
            }
            return n;
        }

        public static int Kill(object targetOrId, bool complete = false)
            => targetOrId == null ? 0 : Kill(t => Equals(t.id, targetOrId) || ReferenceEquals(t.target, targetOrId), complete);
    }
}

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public T1 startValue;
        public T2 endValue;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        readonly Func<T1, T2, float, T1> lerp;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration, Func<T1, T2, float, T1> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Math.Max(0f, duration);
            this.lerp = lerp;
        }

        internal override void Startup()
        {
            try
            {
                startValue = getter();
            }
            catch
            {
                DOTween.KillTween(this, false);
            }
        }

        internal override void Render(float loopPosition, int loopIndex)
        {
            try
            {
                float k = loopType == LoopType.Incremental ? loopIndex : 0f;
                setter(lerp(startValue, endValue, k + Evaluate(loopPosition)));
            }
            catch
            {
                DOTween.KillTween(this, false);
            }
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions { }
    public struct VectorOptions { }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    public struct ControlPoint { }
}
