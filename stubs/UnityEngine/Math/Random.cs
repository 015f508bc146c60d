// Stand-in for UnityEngine.Random (Unity): seeded pseudo-random numbers, reseeded on Engine.Reset.
using System;

namespace UnityEngine
{
    public static class Random
    {
        /// <summary>
        /// The starting seed is fixed, and Engine.onReset restores it. Unity's generator starts
        /// from a different seed each run.
        /// </summary>
        const int DefaultSeed = 12345;
        static System.Random rng = new System.Random(DefaultSeed);
        static Random() { Engine.onReset += () => InitState(DefaultSeed); }
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static float value => rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static float Range(float min, float max) => min + (max - min) * value;
    }
}
