// Stand-in for UnityEngine.Random (engine maths): one static System.Random, reseedable with InitState.
namespace UnityEngine
{
    public static class Random
    {
        internal static System.Random rng = new System.Random();

        /// <summary>
        /// Reseeding makes runs repeat here, but the numbers come from System.Random rather than
        /// Unity's own generator, so a given seed yields different values than it does in Unity.
        /// </summary>
        public static void InitState(int seed) => rng = new System.Random(seed);

        // Uniform in [0,1], both ends included.
        public static float value => rng.Next(0x1000001) / 16777216f;

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // Excludes the maximum; reversed bounds give (max, min].
        public static int Range(int minInclusive, int maxExclusive) => minInclusive == maxExclusive ? minInclusive
            : minInclusive < maxExclusive ? rng.Next(minInclusive, maxExclusive) : rng.Next(maxExclusive, minInclusive) + 1;

        public static Vector2 insideUnitCircle
        {
            get
            {
                double a = rng.NextDouble() * 2 * System.Math.PI, r = System.Math.Sqrt(rng.NextDouble());
                return new Vector2((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)));
            }
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 p;
                do p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                while (p.sqrMagnitude > 1f);
                return p;
            }
        }
    }
}
