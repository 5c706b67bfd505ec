// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): kept in PlayerPrefs.json under Application.persistentDataPath,
// read on first use, written on every change and on Save.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Keeps ints and strings in one dictionary that is read once from the JSON file. Unlike Unity,
    /// which writes prefs to disk on Save or on quit, this stub rewrites the whole file on every
    /// SetInt, on every SetString and on each DeleteKey that removes a key. Unity's GetFloat and
    /// SetFloat are absent.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private static Dictionary<string, object> values;

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    string path = Path.Combine(Application.persistentDataPath, FileName);
                    if (File.Exists(path))
                    {
                        foreach (KeyValuePair<string, JsonElement> entry in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
                        {
                            values[entry.Key] = entry.Value.ValueKind == JsonValueKind.Number ? entry.Value.GetInt32() : (object)entry.Value.GetString();
                        }
                    }
                }
                return values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            Save();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object value;
            return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key))
            {
                Save();
            }
        }

        public static void Save()
        {
            File.WriteAllText(Path.Combine(Application.persistentDataPath, FileName), JsonSerializer.Serialize(Values));
        }

        // Forget what was read, so the next use reads the file under the current persistentDataPath.
        internal static void Unload()
        {
            values = null;
        }
    }
}
