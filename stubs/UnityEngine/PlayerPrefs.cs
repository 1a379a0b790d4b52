// Stand-in for the Unity engine (not here): PlayerPrefs, kept in a JSON file under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFile;
        static readonly object gate = new object();

        static PlayerPrefs() { EngineLoop.OnReset += () => { lock (gate) values = null; }; }

        static string FilePath => Path.Combine(Application.persistentDataPath ?? "", "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFile != FilePath)
                {
                    loadedFile = FilePath;
                    values = File.Exists(loadedFile)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFile)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        static object Get(string key) { lock (gate) return Values.TryGetValue(key, out var v) ? v : null; }

        /// <summary>
        /// Every Set call rewrites the whole JSON file. Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        static void Set(string key, object value) { lock (gate) { Values[key] = value; Save(); } }

        public static int GetInt(string key, int defaultValue = 0) => Get(key) is long v ? (int)v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key) is double v ? (float)v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key) is string v ? v : defaultValue;

        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static void SetFloat(string key, float value) => Set(key, (double)value);
        public static void SetString(string key, string value) => Set(key, value);

        public static void DeleteAll() { lock (gate) { Values.Clear(); Save(); } }

        public static void Save()
        {
            lock (gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
            }
        }
    }
}
