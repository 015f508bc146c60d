// Stand-in for Easy Save 3 (ES3): a key/value store per file, written as JSON text under Application.persistentDataPath
// (Easy Save's default folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;

public static class ES3
{
    const string DefaultFile = "SaveFile.es3";
    static readonly JsonSerializerOptions Indented = new JsonSerializerOptions { WriteIndented = true };

    static string PathOf(string filePath)
    {
        return Path.IsPathRooted(filePath) ? filePath : Path.Combine(Application.persistentDataPath, filePath);
    }

    static JsonObject Read(string filePath)
    {
        string path = PathOf(filePath);
        if (!File.Exists(path)) return null;
        string text = File.ReadAllText(path);
        return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text).AsObject();
    }

    // Each entry is stored as { "__type": name, "value": json }.
    public static void Save<T>(string key, T value, string filePath = DefaultFile)
    {
        JsonObject file = Read(filePath) ?? new JsonObject();
        file[key] = new JsonObject { ["__type"] = typeof(T).Name, ["value"] = ToNode(value) };
        SaveRaw(file.ToJsonString(Indented), filePath);
    }

    public static T Load<T>(string key, string filePath = DefaultFile)
    {
        JsonObject file = Read(filePath);
        if (file == null) throw new FileNotFoundException("File \"" + PathOf(filePath) + "\" could not be found.");
        if (!file.TryGetPropertyValue(key, out JsonNode entry)) throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + filePath + "\".");
        return (T)FromNode(entry["value"], typeof(T));
    }

    public static T Load<T>(string key, string filePath, T defaultValue)
    {
        return KeyExists(key, filePath) ? Load<T>(key, filePath) : defaultValue;
    }

    // The file's text as it is stored.
    public static string LoadRawString(string filePath = DefaultFile)
    {
        return File.ReadAllText(PathOf(filePath));
    }

    public static void SaveRaw(string str, string filePath = DefaultFile)
    {
        string path = PathOf(filePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, str);
    }

    public static bool KeyExists(string key, string filePath = DefaultFile)
    {
        JsonObject file = Read(filePath);
        return file != null && file.ContainsKey(key);
    }

    public static bool FileExists(string filePath = DefaultFile) { return File.Exists(PathOf(filePath)); }

    public static void DeleteFile(string filePath = DefaultFile)
    {
        if (File.Exists(PathOf(filePath))) File.Delete(PathOf(filePath));
    }

    // A missing source copies nothing (SaveManager copies its "Destroy" file whether or not it was written).
    public static void CopyFile(string oldFilePath, string newFilePath)
    {
        if (File.Exists(PathOf(oldFilePath))) File.Copy(PathOf(oldFilePath), PathOf(newFilePath), true);
    }

    static JsonNode ToNode(object value)
    {
        switch (value)
        {
            case null: return null;
            case Vector3 v: return new JsonObject { ["x"] = v.x, ["y"] = v.y, ["z"] = v.z };
            case Quaternion q: return new JsonObject { ["x"] = q.x, ["y"] = q.y, ["z"] = q.z, ["w"] = q.w };
            // System.Text.Json with default options writes public properties but not fields, so a
            // class with only public fields saves here as an empty object, whereas Easy Save
            // stores public fields.
            default: return JsonSerializer.SerializeToNode(value, value.GetType());
        }
    }

    static object FromNode(JsonNode node, Type type)
    {
        if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
        float F(string name) { return node[name].GetValue<float>(); }
        if (type == typeof(Vector3)) return new Vector3(F("x"), F("y"), F("z"));
        if (type == typeof(Quaternion)) return new Quaternion(F("x"), F("y"), F("z"), F("w"));
        return node.Deserialize(type);
    }
}
