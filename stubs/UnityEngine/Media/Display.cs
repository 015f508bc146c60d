// Stand-in for Cursor, Screen, Resolution and QualitySettings (Unity engine): display settings as static state, reset by Engine.Reset.
using System;

namespace UnityEngine
{
    public enum CursorLockMode { None, Locked, Confined }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum ShadowQuality { Disable, HardOnly, All }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
        static Cursor() { Engine.onReset += () => { lockState = CursorLockMode.None; visible = true; }; }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public Resolution(int width, int height, int refreshRate) { this.width = width; this.height = height; this.refreshRate = refreshRate; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        public static Resolution[] resolutions;
        public static Resolution currentResolution { get; private set; }
        public static int width { get; private set; }
        public static int height { get; private set; }
        public static FullScreenMode fullScreenMode;
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }

        static Screen() { Reset(); Engine.onReset += Reset; }

        static void Reset()
        {
            // A writable, fixed list of three 60 Hz modes; Unity's Screen.resolutions is read-only
            // and lists the modes the monitor supports.
            resolutions = new[] { new Resolution(1280, 720, 60), new Resolution(1920, 1080, 60), new Resolution(2560, 1440, 60) };
            fullScreenMode = FullScreenMode.FullScreenWindow;
            SetResolution(1920, 1080, fullScreenMode);
        }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        /// <summary>
        /// Width, height and mode change at once here, while Unity applies a resolution switch only
        /// when the current frame ends.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
            int hz = currentResolution.refreshRate > 0 ? currentResolution.refreshRate : 60;
            Resolution[] list = resolutions ?? new Resolution[0];
            int i = Array.FindIndex(list, r => r.width == width && r.height == height && r.refreshRate == hz);
            if (i < 0) i = Array.FindIndex(list, r => r.width == width && r.height == height);
            currentResolution = i >= 0 ? list[i] : new Resolution(width, height, hz);
        }
    }

    public static class QualitySettings
    {
        public static string[] names;
        // The vSyncCount each level brings when SetQualityLevel selects it.
        public static int[] levelVSyncCounts;
        public static int vSyncCount;
        public static ShadowQuality shadows;
        static int level;

        static QualitySettings() { Reset(); Engine.onReset += Reset; }

        static void Reset()
        {
            names = new[] { "Low", "Medium", "High", "Ultra" };
            levelVSyncCounts = new[] { 0, 1, 1, 1 };
            shadows = ShadowQuality.All;
            SetQualityLevel(2);
        }

        public static int GetQualityLevel() => level;

        /// <summary>
        /// applyExpensiveChanges is ignored, and vSyncCount is the only setting a level brings
        /// here; Unity applies every setting of the chosen level.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            level = Math.Clamp(index, 0, Math.Max(names.Length - 1, 0));
            if (level < levelVSyncCounts.Length) vSyncCount = levelVSyncCounts[level];
        }
    }
}
