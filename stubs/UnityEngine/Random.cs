// Stand-in for the Unity engine: Random, seeded afresh by EngineLoop.Reset so that a run repeats.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_Random = new System.Random(0);

        internal static void Reset() { s_Random = new System.Random(0); }

        /// <summary>A number from 0 to 1, both included.</summary>
        public static float value { get { return s_Random.Next(0, (1 << 24) + 1) / (float)(1 << 24); } }

        /// <summary>A number from min to max, both included.</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>An integer from min, included, to max, excluded.</summary>
        public static int Range(int min, int max) { return max > min ? s_Random.Next(min, max) : min; }
    }
}
