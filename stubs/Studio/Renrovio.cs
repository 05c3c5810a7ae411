// Stand-in for the studio's root Renrovio namespace (library not in the repo): its extensions, [NotNull], and the
// namespaces src only imports (each holds one placeholder type so the `using` compiles); CoolTween's looping tween
// components, a working replacement.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Renrovio
{
    [AttributeUsage(AttributeTargets.All)]
    public class NotNullAttribute : Attribute { }

    public static class RenrovioExtensions
    {
        public static bool ReversedIf(this bool b, bool condition) => condition ? !b : b;
        public static K GetHighest<T, K>(this List<T> s, Func<T, K> key) => s.Select(key).Max();
        public static float Top(this RectTransform rt) => rt.TransformPoint(new Vector3(0f, rt.rect.yMax, 0f)).y;
        public static float Bottom(this RectTransform rt) => rt.TransformPoint(new Vector3(0f, rt.rect.yMin, 0f)).y;
        // Near: within 2% of the screen size from an edge.
        public static bool NearScreenEdge(this Vector2 p)
        {
            float mx = Screen.width * 0.02f, my = Screen.height * 0.02f;
            return p.x <= mx || p.y <= my || p.x >= Screen.width - mx || p.y >= Screen.height - my;
        }
        public static void ScrollBy(this ScrollRect s, float delta) => s.verticalNormalizedPosition = Mathf.Clamp01(s.verticalNormalizedPosition + delta);
        // A share of the viewport's height, as a change of verticalNormalizedPosition.
        public static float ViewportPercentToScroll(this ScrollRect s, float percent)
        {
            float hidden = s.content.rect.height - s.viewport.rect.height;
            return hidden <= 0f ? 0f : percent * s.viewport.rect.height / hidden;
        }
        // One step of a tenth of the viewport in the direction's sign.
        public static void DiscreteScroll(this ScrollRect s, float direction) => s.ScrollBy(Math.Sign(direction) * s.ViewportPercentToScroll(0.1f));
    }
}

namespace Renrovio.SmartEvents { internal static class Placeholder { } }
namespace Renrovio.CoolInspector { internal static class Placeholder { } }
namespace Renrovio.CoolUtils.Grid { internal static class Placeholder { } }
namespace Renrovio.CoolerTween.Helper { internal static class Placeholder { } }

namespace Renrovio.CoolTween
{
    // A looping tween component: while enabled it plays one cycle per duration, over and over.
    public class Tween<T> : MonoBehaviour
    {
        public float duration = 1f;
        public bool incremental; // each cycle goes on from where the last ended, else it goes back and forth
        protected float cycles;

        public void Update() => cycles += Time.deltaTime / Mathf.Max(duration, 0.0001f);
    }

    // Moves the local position's y by `by` in each cycle.
    public class TweenPositionYBy : Tween<Vector3>
    {
        public float by = 10f;
        float moved;

        public void LateUpdate()
        {
            float back = cycles % 2f;
            float target = by * (incremental ? cycles : back > 1f ? 2f - back : back);
            transform.localPosition += new Vector3(0f, target - moved, 0f);
            moved = target;
        }
    }
}

namespace WelriNia.InputControl
{
    public static class NavigationUtils
    {
        public static void SetNavigation(this Selectable s, Navigation.Mode mode) { var n = s.navigation; n.mode = mode; s.navigation = n; }
    }
}
