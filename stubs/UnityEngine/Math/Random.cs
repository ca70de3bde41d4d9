// Stand-in for the engine's Random (UnityEngine): one seedable pseudo-random stream on System.Random.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }

        // Integer range: min inclusive, max exclusive (max <= min gives min).
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);

        // Float range: both ends inclusive.
        public static float Range(float min, float max) => min + (max - min) * value;

        public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(value * 2f - 1f, value * 2f - 1f, value * 2f - 1f);
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }
    }
}
