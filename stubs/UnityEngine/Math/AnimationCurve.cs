// Stand-in for UnityEngine.AnimationCurve/Keyframe (Unity): keys evaluated linearly, clamped at the ends.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; Sort(); }
        void Sort() => Array.Sort(keys, (a, b) => a.time.CompareTo(b.time));

        /// <summary>
        /// Interpolation between neighbouring keys is linear. Unity instead follows the keys'
        /// tangents along a Hermite curve.
        /// </summary>
        public float Evaluate(float t)
        {
            if (keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return b.time > a.time ? a.value + (b.value - a.value) * (t - a.time) / (b.time - a.time) : b.value;
                }
            return keys[^1].value;
        }
    }
}
