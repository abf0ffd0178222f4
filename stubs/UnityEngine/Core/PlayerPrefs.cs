// Stand-in for UnityEngine.PlayerPrefs (Unity engine core): keys kept in PlayerPrefs.json in the persistent data folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Values load lazily from the JSON file and stay in memory, reaching disk only through Save;
    /// Unload drops them so the next read reloads the file.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
                return _values;
            }
        }

        internal static void Unload() => _values = null;

        public static void SetInt(string key, int value) => Values[key] = (long)value;
        public static void SetFloat(string key, float value) => Values[key] = (double)value;
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && (v is long || v is double) ? System.Convert.ToInt32(v) : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && (v is long || v is double) ? System.Convert.ToSingle(v) : defaultValue;
        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
    }
}
