// Stands in for UnityEngine.Random. Working replacement: a seedable pseudo-random source.
namespace UnityEngine
{
    /// <summary>Pseudo-random numbers shared by the whole program.</summary>
    public static class Random
    {
        private static System.Random _random = new System.Random();

        /// <summary>Seeds the generator so the following numbers repeat.</summary>
        public static void InitState(int seed)
        {
            _random = new System.Random(seed);
        }

        /// <summary>A float in [0, 1].</summary>
        public static float value => (float)(_random.Next(0x1000001) / (double)0x1000000);

        /// <summary>An int from min up to but not including max; min when max is not above min.</summary>
        public static int Range(int min, int max) => max > min ? _random.Next(min, max) : min;

        /// <summary>A float from min to max, both included.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;
    }
}
