// Stand-in for UnityEngine.Random (Unity): seeded pseudo-random numbers, reseeded on Engine.Reset.
using System;

namespace UnityEngine
{
    public static class Random
    {
        const int DefaultSeed = 12345;
        static System.Random rng = new System.Random(DefaultSeed);
        static Random() { Engine.onReset += () => InitState(DefaultSeed); }
        public static void InitState(int seed) => rng = new System.Random(seed);
        public static float value => rng.Next(0, (1 << 24) + 1) / (float)(1 << 24);
        public static int Range(int min, int max) => max <= min ? min : rng.Next(min, max);
        public static float Range(float min, float max) => min + (max - min) * value;
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0, 2 * MathF.PI), r = MathF.Sqrt(1 - z * z);
                return new Vector3(r * MathF.Cos(a), r * MathF.Sin(a), z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * MathF.Cbrt(value);
    }
}
