// Stand-in for the studio's Renrovio.CoolUtils.MathUtils / BoolUtils (library not in the repo): fluent number helpers.
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Renrovio.CoolUtils
{
    public static class MathUtils
    {
        const float Epsilon = 0.0001f;

        // Halves round away from zero.
        public static int Round(this float v) => (int)Math.Round(v, MidpointRounding.AwayFromZero);
        // To the nearest multiple of 10^digit.
        public static float Round(this float v, int digit) { float p = (float)Math.Pow(10, digit); return (float)Math.Round(v / p, MidpointRounding.AwayFromZero) * p; }
        public static int RoundDown(this float v) => (int)Math.Floor(v);
        public static int RoundUp(this float v) => (int)Math.Ceiling(v);
        // Rounds up with a probability equal to the fractional part.
        public static int CoinFlipRound(this float v) => RoundDown(v) + (Random.value < Frac(v) ? 1 : 0);
        public static float Frac(this float v) => v - (float)Math.Floor(v);
        public static int Abs(this int v) => Math.Abs(v);
        public static float Abs(this float v) => Math.Abs(v);
        public static int AtLeast(this int v, int min) => Math.Max(v, min);
        public static float AtLeast(this float v, float min) => Math.Max(v, min);
        public static int AtMost(this int v, int max) => Math.Min(v, max);
        public static float AtMost(this float v, float max) => Math.Min(v, max);
        public static int Clamp(this int v, int min, int max) => Math.Max(min, Math.Min(max, v));
        public static float Clamp(this float v, float min, float max) => Math.Max(min, Math.Min(max, v));
        public static float Clamp01(this float v) => Clamp(v, 0f, 1f);
        public static int Plus(this int v, int x) => v + x;
        public static float Plus(this float v, float x) => v + x;
        public static int Minus(this int v, int x) => v - x;
        public static float Minus(this float v, float x) => v - x;
        public static int Times(this int v, int x) => v * x;
        public static float Times(this float v, float x) => v * x;
        public static float DividedBy(this float v, float x) => v / x;
        public static float Pow(this float v, float p) => (float)Math.Pow(v, p);
        public static float AddPercent(this float v, float percent) => v * (1f + percent / 100f);
        public static float AddPercent(this int v, float percent) => AddPercent((float)v, percent);
        public static bool IsOdd(this int v) => v % 2 != 0;
        public static float Average(object host, float a, float b) => (a + b) / 2f;
        // Unclamped inverse lerp: where v stands from a (0) to b (1).
        public static float Prel(this float v, float a, float b) => (v - a) / (b - a);
        public static float Prel(this int v, float a, float b) => Prel((float)v, a, b);
        public static float Lerp(this float t, float a, float b) => LerpUnclamped(Clamp01(t), a, b);
        public static float LerpUnclamped(this float t, float a, float b) => a + (b - a) * t;
        public static float RemapUnclamped(float v, float inMin, float inMax, float outMin, float outMax) => LerpUnclamped(Prel(v, inMin, inMax), outMin, outMax);
        public static bool IsAbout(this float v, float x) => Math.Abs(v - x) <= Epsilon;
        public static bool IsAbout(this Vector3 v, Vector3 x) => IsAbout(v.x, x.x) && IsAbout(v.y, x.y) && IsAbout(v.z, x.z);
        public static bool IsClearlyNot(this float v, float x) => !IsAbout(v, x);
        public static bool IsClearlyHigherThan(this float v, float x) => v > x + Epsilon;
        public static bool IsClearlyLowerThan(this float v, float x) => v < x - Epsilon;
        public static bool IsAboutOrHigherThan(this float v, float x) => v >= x - Epsilon;
        public static bool IsAboutOrLowerThan(this float v, float x) => v <= x + Epsilon;
        // Exponential approach to the target that does not depend on the frame rate (factor = share per 1/60 s).
        public static float TimeIndependentLerpTo(this float v, float target, float factor) => LerpUnclamped(1f - (float)Math.Pow(1f - factor, Time.deltaTime * 60f), v, target);
        public static Vector3 TimeIndependentLerpTo(this Vector3 v, Vector3 target, float factor) => v + (target - v) * (1f - (float)Math.Pow(1f - factor, Time.deltaTime * 60f));
        // Whether duration seconds have passed since `since` (by Time.time, or by the given now).
        public static bool SecondsPassedSince(this float duration, float since) => Time.time - since >= duration;
        public static bool SecondsPassedSince(this float now, float duration, float since) => now - since >= duration;
        // Milliseconds as h:mm:ss.
        public static string AsTimer(this int milliseconds) { var t = TimeSpan.FromMilliseconds(milliseconds); return $"{(int)t.TotalHours}:{t.Minutes:00}:{t.Seconds:00}"; }
    }

    public static class BoolUtils
    {
        public static int ToInt(this bool b) => b ? 1 : 0;
        public static float NegativeIf(this float v, bool condition) => condition ? -v : v;
        public static int NegativeIf(this int v, bool condition) => condition ? -v : v;
    }
}
