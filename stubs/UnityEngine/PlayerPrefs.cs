// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): keys kept in a JSON file at EngineLoop.PlayerPrefsPath, loaded lazily and written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }
        static Store s_Store;
        static string s_LoadedFrom;
        static readonly object s_Lock = new object();

        static Store Data
        {
            get
            {
                string path = EngineLoop.PlayerPrefsPath;
                if (s_Store != null && s_LoadedFrom == path) return s_Store;
                s_LoadedFrom = path;
                s_Store = new Store();
                try { if (File.Exists(path)) s_Store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store(); }
                catch (Exception ex) { Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + ex.Message); }
                return s_Store;
            }
        }

        static void Remove(Store s, string key) { s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); }

        /// <summary>
        /// Every Set or DeleteKey writes the file at once, whereas Unity writes PlayerPrefs to disk
        /// only on Save or when the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { lock (s_Lock) { var s = Data; Remove(s, key); s.ints[key] = value; Save(); } }
        public static void SetFloat(string key, float value) { lock (s_Lock) { var s = Data; Remove(s, key); s.floats[key] = value; Save(); } }
        public static void SetString(string key, string value) { lock (s_Lock) { var s = Data; Remove(s, key); s.strings[key] = value ?? ""; Save(); } }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) { lock (s_Lock) return Data.ints.TryGetValue(key, out var v) ? v : defaultValue; }
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) { lock (s_Lock) return Data.floats.TryGetValue(key, out var v) ? v : defaultValue; }
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) { lock (s_Lock) return Data.strings.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void DeleteKey(string key) { lock (s_Lock) { Remove(Data, key); Save(); } }
        public static void Save()
        {
            lock (s_Lock)
            {
                var s = Data;
                try
                {
                    var dir = Path.GetDirectoryName(Path.GetFullPath(s_LoadedFrom));
                    if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                    File.WriteAllText(s_LoadedFrom, JsonSerializer.Serialize(s, new JsonSerializerOptions { WriteIndented = true }));
                }
                catch (Exception ex) { Debug.LogWarning("PlayerPrefs: could not write " + s_LoadedFrom + ": " + ex.Message); }
            }
        }
    }
}
