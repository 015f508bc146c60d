// Stand-in for UnityEngine.Input (Unity engine): a device whose keys, buttons, axes and mouse are set by the example and tests.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4
    }

    public static class Input
    {
        static readonly HashSet<string> held = new HashSet<string>(), down = new HashSet<string>(), up = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition;

        static void Set(string id, bool pressed)
        {
            if (pressed && held.Add(id)) down.Add(id);
            if (!pressed && held.Remove(id)) up.Add(id);
        }
        public static void SetKey(KeyCode key, bool pressed) { Set(key.ToString(), pressed); }
        public static void SetButton(string buttonName, bool pressed) { Set("button:" + buttonName, pressed); }
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        internal static void EndFrame() { down.Clear(); up.Clear(); }
        internal static void Clear() { held.Clear(); EndFrame(); axes.Clear(); mousePosition = Vector3.zero; }

        public static bool GetKey(KeyCode key) { return held.Contains(key.ToString()); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key.ToString()); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key.ToString()); }
        public static bool GetButton(string buttonName) { return held.Contains("button:" + buttonName); }
        public static bool GetButtonDown(string buttonName) { return down.Contains("button:" + buttonName); }
        public static bool GetButtonUp(string buttonName) { return up.Contains("button:" + buttonName); }
        /// <summary>
        /// An axis that was never set gives 0 in this stub, whereas Unity throws an
        /// ArgumentException for an axis not defined in its input settings; values come back
        /// exactly as set, with no smoothing.
        /// </summary>
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
    }
}
