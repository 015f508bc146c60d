// Stand-in for Unity's runtime services (Unity engine): Debug, Application, PlayerPrefs (a file under persistentDataPath),
// Resources (prefabs registered by name) and SceneManager (scenes registered by index and name, built by code).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static readonly List<string> errors = new List<string>();
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { errors.Add(message?.ToString()); Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { LogError(exception.GetType().Name + ": " + exception.Message + "\n" + exception.StackTrace); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
    }

    /// <summary>
    /// These drawing calls do nothing in this stub; Unity draws gizmos and debug rays in the Scene
    /// view.
    /// </summary>
    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    public static class Application
    {
        public static bool quitRequested;
        /// <summary>
        /// This stub is always true, whereas Unity reports false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }
        public static string dataPath { get { return Folder("GAME_DATA_PATH", "Data"); } }
        public static string persistentDataPath { get { return Folder("GAME_PERSISTENT_DATA_PATH", "PersistentData"); } }
        static string Folder(string variable, string name)
        {
            string path = Environment.GetEnvironmentVariable(variable) ?? Path.Combine(AppContext.BaseDirectory, name);
            Directory.CreateDirectory(path);
            return path;
        }
        /// <summary>
        /// This stub only sets quitRequested and keeps running, whereas Unity ends the player.
        /// </summary>
        public static void Quit() { quitRequested = true; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return values;
            }
        }
        internal static void Clear() { values = null; }
        static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        /// <summary>
        /// A key stored with SetFloat is read here as its truncated number, whereas Unity returns
        /// the default when the stored type is not an int.
        /// </summary>
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? (int)v.GetDouble() : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? (float)v.GetDouble() : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        public static void Register(string path, Object asset) { assets[path] = asset; }
        public static T Load<T>(string path) where T : Object { return assets.TryGetValue(path, out Object o) ? o as T : null; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<(int index, string name, Action build)> scenes = new List<(int, string, Action)>();
        static (int index, string name, Action build)? pending;
        static Scene active = new Scene { buildIndex = -1 };

        public static void Register(int index, string name, Action build) { scenes.RemoveAll(s => s.index == index); scenes.Add((index, name, build)); }
        public static Scene GetActiveScene() { return active; }
        public static void LoadScene(int sceneBuildIndex) { Queue(scenes.FirstOrDefault(s => s.index == sceneBuildIndex), "index " + sceneBuildIndex); }
        public static void LoadScene(string sceneName) { Queue(scenes.FirstOrDefault(s => s.name == sceneName), sceneName); }
        static void Queue((int index, string name, Action build) scene, string what)
        {
            if (scene.build == null) Debug.LogError("Scene '" + what + "' couldn't be loaded because it has not been added to the build settings");
            else pending = scene;
        }

        internal static void Clear() { scenes.Clear(); pending = null; active = new Scene { buildIndex = -1 }; }

        internal static void ApplyPending()
        {
            if (pending == null) return;
            var scene = pending.Value;
            pending = null;
            foreach (GameObject g in Engine.Roots()) Object.DestroyImmediate(g);
            active = new Scene { buildIndex = scene.index, name = scene.name };
            scene.build();
        }
    }
}
