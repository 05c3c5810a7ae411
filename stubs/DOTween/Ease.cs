// Stand-in for DOTween's DG.Tweening.Ease and its easing equations (the standard Penner formulas, on normalized time).
using System;

namespace DG.Tweening
{
    /// <summary>
    /// DOTween's own Ease enum also has Flash, InFlash, OutFlash, InOutFlash and internal members.
    /// This stub stops at InOutBounce, so those values can't be named.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    internal static class EaseManager
    {
        const float Pi = (float)Math.PI;

        static float Pow(float x, float p) => (float)Math.Pow(x, p);

        internal static float Evaluate(Ease ease, float t, float s, float period)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Pi / 2f);
                case Ease.OutSine: return (float)Math.Sin(t * Pi / 2f);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Pi * t) - 1f);
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - Pow(-2f * t + 2f, 2f) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Pow(1f - t, 3f);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Pow(-2f * t + 2f, 3f) / 2f;
                case Ease.InQuart: return Pow(t, 4f);
                case Ease.OutQuart: return 1f - Pow(1f - t, 4f);
                case Ease.InOutQuart: return t < 0.5f ? 8f * Pow(t, 4f) : 1f - Pow(-2f * t + 2f, 4f) / 2f;
                case Ease.InQuint: return Pow(t, 5f);
                case Ease.OutQuint: return 1f - Pow(1f - t, 5f);
                case Ease.InOutQuint: return t < 0.5f ? 16f * Pow(t, 5f) : 1f - Pow(-2f * t + 2f, 5f) / 2f;
                case Ease.InExpo: return Pow(2f, 10f * (t - 1f));
                case Ease.OutExpo: return 1f - Pow(2f, -10f * t);
                case Ease.InOutExpo: return t < 0.5f ? Pow(2f, 20f * t - 10f) / 2f : (2f - Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1f - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc: return t < 0.5f ? (1f - (float)Math.Sqrt(1f - 4f * t * t)) / 2f : ((float)Math.Sqrt(1f - Pow(-2f * t + 2f, 2f)) + 1f) / 2f;
                case Ease.InElastic: return -Elastic(t - 1f, 10f, s, period == 0f ? 0.3f : period);
                case Ease.OutElastic: return Elastic(t, -10f, s, period == 0f ? 0.3f : period) + 1f;
                case Ease.InOutElastic:
                    float p = period == 0f ? 0.45f : period;
                    return t < 0.5f ? -0.5f * Elastic(2f * t - 1f, 10f, s, p) : 0.5f * Elastic(2f * t - 1f, -10f, s, p) + 1f;
                case Ease.InBack: return t * t * ((s + 1f) * t - s);
                case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
                case Ease.InOutBack:
                    float s2 = s * 1.525f;
                    return t < 0.5f ? 2f * t * t * ((s2 + 1f) * 2f * t - s2) : 0.5f * ((2f * t - 2f) * (2f * t - 2f) * ((s2 + 1f) * (2f * t - 2f) + s2) + 2f);
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default: return 1f - (1f - t) * (1f - t);
            }
        }

        // a * 2^(k u) * sin((u - shift) * 2pi / p)
        static float Elastic(float u, float k, float a, float p)
        {
            float shift;
            if (a < 1f) { a = 1f; shift = p / 4f; }
            else shift = p / (2f * Pi) * (float)Math.Asin(1f / a);
            return a * Pow(2f, k * u) * (float)Math.Sin((u - shift) * 2f * Pi / p);
        }

        static float OutBounce(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
}
