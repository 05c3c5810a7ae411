// Stand-in for Unity's UnityEngine.Random (engine not rebuilt): one seedable generator (System.Random underneath); InitState makes runs reproducible.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        /// <summary>
        /// A seed gives a different sequence here than in Unity, because System.Random is not
        /// Unity's generator.
        /// </summary>
        public static void InitState(int seed) => rng = new System.Random(seed);

        public static float value => (float)rng.NextDouble();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return rng.Next(minInclusive, maxExclusive);
            return minInclusive == maxExclusive ? minInclusive : maxExclusive + 1 + rng.Next(minInclusive - maxExclusive);
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = 2f * value - 1f, t = 2f * Mathf.PI * value, r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(t), r * Mathf.Sin(t), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)System.Math.Cbrt(value);
    }
}
