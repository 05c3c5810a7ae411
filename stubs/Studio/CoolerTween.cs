// Stand-in for the studio's Renrovio.CoolerTween (library not in the repo): Style easings and tween extensions built
// on the DOTween stand-in; each tween drives 0..1 through its Style, with the tweened object as DOTween target.
using System;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Renrovio.CoolerTween
{
    public enum Style
    {
        Linear, linear = Linear, EaseIn, easeIn = EaseIn, InQuad = EaseIn, EaseOut, EaseOutQuad = EaseOut, SquareOut = EaseOut,
        EaseInOut, QuadInOut = EaseInOut, Io = EaseInOut, EASE, InCubic, CubicIn = InCubic, OutCubic, ENTER, Dynamic, EaseInQuint, QuintOut,
        InExpo, OutExpo, EaseOutExpo3 = OutExpo, Exponential = OutExpo, EXPONENTIAL_IN_OUT, SineInOut, OutSine,
        InBack, BackIn = InBack, OutBack, BackOut = OutBack, EaseOutBack = OutBack, EaseBackOut = OutBack, SimpleSpring,
        Elastic, EaseOutElastic = Elastic, BounceOut, BounceOutIn, OneBounce, PingPong, PulseRepeat
    }

    public static class StyleUtils
    {
        static float Bounce(float t)
        {
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + .75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + .9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + .984375f;
        }

        static float P(float x, float p) => (float)Math.Pow(x, p);
        static float InOut(float t, Func<float, float> easeIn) => t < .5f ? easeIn(2 * t) / 2 : 1 - easeIn(2 - 2 * t) / 2;
        static float OutBack(float t, float s) { t -= 1; return t * t * ((s + 1) * t + s) + 1; }

        // Eased progress for t in 0..1. PingPong, OneBounce and PulseRepeat go to the end value and back.
        public static float Evaluate(this Style style, float t)
        {
            switch (style)
            {
                case Style.EaseIn: return t * t;
                case Style.EaseOut: return 1 - P(1 - t, 2);
                case Style.EaseInOut: case Style.EASE: return InOut(t, x => x * x);
                case Style.InCubic: return t * t * t;
                case Style.OutCubic: case Style.ENTER: return 1 - P(1 - t, 3);
                case Style.EaseInQuint: return P(t, 5);
                case Style.QuintOut: return 1 - P(1 - t, 5);
                case Style.InExpo: return t <= 0 ? 0 : P(2, 10 * t - 10);
                case Style.OutExpo: case Style.Dynamic: return t >= 1 ? 1 : 1 - P(2, -10 * t);
                case Style.EXPONENTIAL_IN_OUT: return t <= 0 ? 0 : t >= 1 ? 1 : InOut(t, x => P(2, 10 * x - 10));
                case Style.SineInOut: return -((float)Math.Cos(Math.PI * t) - 1) / 2;
                case Style.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Style.InBack: return 2.70158f * t * t * t - 1.70158f * t * t;
                case Style.OutBack: return OutBack(t, 1.70158f);
                case Style.SimpleSpring: return OutBack(t, 3f);
                case Style.Elastic: return t <= 0 ? 0 : t >= 1 ? 1 : P(2, -10 * t) * (float)Math.Sin((t * 10 - .75f) * 2 * Math.PI / 3) + 1;
                case Style.BounceOut: return Bounce(t);
                case Style.BounceOutIn: return t < .5f ? Bounce(2 * t) / 2 : .5f + (1 - Bounce(2 - 2 * t)) / 2;
                case Style.PingPong: return 1 - Math.Abs(2 * t - 1);
                case Style.OneBounce: case Style.PulseRepeat: return (float)Math.Sin(Math.PI * t);
                default: return t;
            }
        }
    }

    public static class TweenXtensions
    {
        static Transform Tr(object o) => o is GameObject g ? g.transform : ((Component)o).transform;

        // Reads the start value when the tween starts, then sets lerp(start, end(start), eased progress) each frame.
        static TweenerCore<float, float, FloatOptions> Run<T>(object target, Func<T> get, Action<T> set, Func<T, T> end, Func<T, T, float, T> lerp, float duration, Style style)
        {
            float p = 0f; bool started = false; T a = default, b = default;
            var t = DOTween.To(() => p, x =>
            {
                p = x;
                if (!started) { started = true; a = get(); b = end(a); }
                set(lerp(a, b, x));
            }, 1f, duration).SetEase((time, d, o, q) => style.Evaluate(d > 0f ? time / d : 1f)).SetTarget(target);
            return style == Style.PulseRepeat ? t.SetLoops(-1) : t;
        }

        static float LerpF(float a, float b, float t) => a + (b - a) * t;
        static Vector3 LerpV(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        static Tweener Pos(object o, Func<Vector3, Vector3> end, float d, Style s) { var t = Tr(o); return Run(t, () => t.position, v => t.position = v, end, LerpV, d, s); }
        static Tweener Local(object o, Func<Vector3, Vector3> end, float d, Style s) { var t = Tr(o); return Run(t, () => t.localPosition, v => t.localPosition = v, end, LerpV, d, s); }
        static Tweener Scale(object o, Func<Vector3, Vector3> end, float d, Style s) { var t = Tr(o); return Run(t, () => t.localScale, v => t.localScale = v, end, LerpV, d, s); }
        static Tweener LocalEuler(object o, Func<Vector3, Vector3> end, float d, Style s) { var t = Tr(o); return Run(t, () => t.localEulerAngles, v => t.localEulerAngles = v, end, LerpV, d, s); }
        static Vector3 With(Vector3 v, int axis, float x) => new Vector3(axis == 0 ? x : v.x, axis == 1 ? x : v.y, axis == 2 ? x : v.z);
        static Vector3 Plus(Vector3 v, int axis, float x) => With(v, axis, (axis == 0 ? v.x : axis == 1 ? v.y : v.z) + x);

        public static Tweener MoveTo(this Component c, Vector3 to, float duration, Style style = default) => Pos(c, _ => to, duration, style);
        public static Tweener MoveBy(this Component c, Vector3 by, float duration, Style style = default) => Pos(c, v => v + by, duration, style);
        public static Tweener MoveXBy(this Component c, float by, float duration, Style style = default) => Pos(c, v => Plus(v, 0, by), duration, style);
        public static Tweener MoveXBy(this GameObject g, float by, float duration, Style style = default) => Pos(g, v => Plus(v, 0, by), duration, style);
        public static Tweener MoveYBy(this Component c, float by, float duration, Style style = default) => Pos(c, v => Plus(v, 1, by), duration, style);
        public static Tweener MoveYBy(this GameObject g, float by, float duration, Style style = default) => Pos(g, v => Plus(v, 1, by), duration, style);
        public static Tweener MoveZBy(this GameObject g, float by, float duration, Style style = default) => Pos(g, v => Plus(v, 2, by), duration, style);
        public static Tweener MoveYTo(this Component c, float y, float duration, Style style = default) => Pos(c, v => With(v, 1, y), duration, style);
        public static Tweener MoveLocalTo(this Component c, Vector3 to, float duration, Style style = default) => Local(c, _ => to, duration, style);
        public static Tweener MoveLocalBy(this GameObject g, Vector3 by, float duration, Style style = default) => Local(g, v => v + by, duration, style);
        public static Tweener MoveLocalXTo(this Component c, float x, float duration, Style style = default) => Local(c, v => With(v, 0, x), duration, style);
        public static Tweener MoveLocalYTo(this Component c, float y, float duration, Style style = default) => Local(c, v => With(v, 1, y), duration, style);
        public static Tweener MoveLocalYTo(this GameObject g, float y, float duration, Style style = default) => Local(g, v => With(v, 1, y), duration, style);
        public static Tweener MoveLocalZTo(this Component c, float z, float duration, Style style = default) => Local(c, v => With(v, 2, z), duration, style);
        public static Tweener MoveLocalXBy(this Component c, float by, float duration, Style style = default) => Local(c, v => Plus(v, 0, by), duration, style);
        public static Tweener MoveLocalYBy(this Component c, float by, float duration, Style style = default) => Local(c, v => Plus(v, 1, by), duration, style);
        public static Tweener MoveLocalYBy(this GameObject g, float by, float duration, Style style = default) => Local(g, v => Plus(v, 1, by), duration, style);
        public static Tweener ScaleTo(this Component c, Vector3 to, float duration, Style style = default) => Scale(c, _ => to, duration, style);
        public static Tweener ScaleTo(this Component c, float to, float duration, Style style = default) => Scale(c, _ => Vector3.one * to, duration, style);
        public static Tweener ScaleTo(this GameObject g, Vector3 to, float duration, Style style = default) => Scale(g, _ => to, duration, style);
        public static Tweener ScaleTo(this GameObject g, float to = 1f, float duration = 0.3f, Style style = default) => Scale(g, _ => Vector3.one * to, duration, style);
        public static Tweener ScaleBy(this Component c, float by, float duration, Style style = default) => Scale(c, v => v + Vector3.one * by, duration, style);
        public static Tweener ScaleBy(this GameObject g, float by, float duration, Style style = default) => Scale(g, v => v + Vector3.one * by, duration, style);
        public static Tweener RotateTo(this Component c, Quaternion to, float duration, Style style = default)
        {
            var t = c.transform;
            return Run(t, () => t.rotation, q => t.rotation = q, _ => to, Quaternion.SlerpUnclamped, duration, style);
        }
        public static Tweener RotateLocalYBy(this Component c, float by, float duration, Style style = default) => LocalEuler(c, v => Plus(v, 1, by), duration, style);
        public static Tweener RotateLocalYBy(this GameObject g, float by, float duration, Style style = default) => LocalEuler(g, v => Plus(v, 1, by), duration, style);
        public static Tweener RotateLocalYTo(this Component c, float y, float duration, Style style = default) => LocalEuler(c, v => With(v, 1, y), duration, style);
        public static Tweener RotateLocalZBy(this Component c, float by, float duration, Style style = default) => LocalEuler(c, v => Plus(v, 2, by), duration, style);

        public static Tweener TweenAlphaTo(this CanvasGroup g, float alpha, float duration = 0.3f, Style style = default) => Run(g, () => g.alpha, a => g.alpha = a, _ => alpha, LerpF, duration, style);
        public static Tweener TweenAlphaTo(this Graphic g, float alpha, float duration, Style style = default)
        {
            return Run(g, () => g.color.a, a => { var c = g.color; c.a = a; g.color = c; }, _ => alpha, LerpF, duration, style);
        }
        // A GameObject's alpha is its CanvasGroup's, else its Graphic's.
        public static Tweener TweenAlphaTo(this GameObject go, float alpha, float duration, Style style = default)
        {
            var cg = go.GetComponent<CanvasGroup>();
            return cg != null ? cg.TweenAlphaTo(alpha, duration, style) : go.GetComponent<Graphic>().TweenAlphaTo(alpha, duration, style);
        }

        public static TweenerCore<float, float, FloatOptions> TweenMaterialParamTo(this Material m, string param, float value, float duration = 0f, Style style = default) =>
            Run(m, () => m.GetFloat(param), f => m.SetFloat(param, f), _ => value, LerpF, duration, style);
        public static TweenerCore<float, float, FloatOptions> TweenMaterialParamTo(this Renderer r, string param, float value, float duration = 0f, Style style = default) =>
            r.material.TweenMaterialParamTo(param, value, duration, style).SetTarget(r);
        public static TweenerCore<float, float, FloatOptions> TweenMaterialParamTo(this GameObject g, string param, float value, float duration = 0f, Style style = default) =>
            g.GetComponentInChildren<Renderer>().TweenMaterialParamTo(param, value, duration, style);
        public static TweenerCore<float, float, FloatOptions> TweenMaterialParamTo(this MonoBehaviour c, string param, float value, float duration = 0f, Style style = default) =>
            c.gameObject.TweenMaterialParamTo(param, value, duration, style);
        public static Tweener TweenColorTo(this Material m, string param, Color color, float duration, Style style = default) =>
            Run(m, () => m.GetColor(param), c => m.SetColor(param, c), _ => color, (a, b, t) => a + (b - a) * t, duration, style);

        public static Tweener TweenFloatTo(this MonoBehaviour host, Func<float> from, Action<float> setter, float to, float duration, Style style = default) =>
            Run(host, from, setter, _ => to, LerpF, duration, style);

        public static void KillTweens(this Component c, bool complete = false) { DOTween.Kill(c, complete); DOTween.Kill(c.transform, complete); DOTween.Kill(c.gameObject, complete); }

        public static T Then<T>(this T tween, Action action) where T : Tween => tween?.OnComplete(() => action());
        public static T ThenDisable<T>(this T tween, GameObject go) where T : Tween => tween.Then(() => { if (go != null) go.SetActive(false); });
        // Destroys the given object (a component's whole GameObject), or the tween's target when none is given.
        public static T ThenDestroy<T>(this T tween, Object o = null) where T : Tween => tween.Then(() =>
        {
            var x = o ?? tween.target as Object;
            if (x != null) Object.Destroy(x is Component c ? c.gameObject : x);
        });
        public static T ThenRestart<T>(this T tween, int loops = -1) where T : Tween => tween?.SetLoops(loops, LoopType.Restart);
    }
}

namespace Renrovio.CoolerTween.Utils
{
    public static class Utils
    {
        public static float EaseIn(float t) => Style.EaseIn.Evaluate(t);
        public static void Destroy(this GameObject g) => Object.Destroy(g);
    }
}
