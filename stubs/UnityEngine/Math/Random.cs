// Stand-in for the Unity engine: Random (seeded; the same seed gives the same run).
namespace UnityEngine
{
    public static class Random
    {
        static System.Random s_rng = new System.Random(0);

        public static void InitState(int seed)
        {
            s_rng = new System.Random(seed);
        }

        // In [0, 1], both ends included.
        public static float value
        {
            get { return (float)(s_rng.Next(0, 16777217) / 16777216.0); }
        }

        // In [min, max], both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // In [min, max), max excluded; min when the range is empty.
        public static int Range(int min, int max)
        {
            if (max > min)
                return (long)max - min <= int.MaxValue ? min + s_rng.Next(max - min) : (int)(min + s_rng.NextInt64((long)max - min));
            if (max < min)
                return (long)min - max <= int.MaxValue ? min - s_rng.Next(min - max) : (int)(min - s_rng.NextInt64((long)min - max));
            return min;
        }
    }
}
