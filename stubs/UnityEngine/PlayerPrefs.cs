// Stand-in for UnityEngine.PlayerPrefs (Unity is not rebuilt): kept in playerprefs.json under
// Application.persistentDataPath, read when first needed (again when the path changes), written by Save.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static Store store;
        private static string loadedFrom;

        private static string FilePath(string folder)
        {
            return Path.Combine(folder, "playerprefs.json");
        }

        private static Store Data
        {
            get
            {
                string folder = Application.persistentDataPath;
                if (store == null || loadedFrom != folder)
                {
                    loadedFrom = folder;
                    try
                    {
                        store = File.Exists(FilePath(folder)) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath(folder))) : null;
                    }
                    catch (JsonException)
                    {
                        store = null;
                    }
                    store = store ?? new Store();
                }
                return store;
            }
        }

        internal static void Reload()
        {
            store = null;
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            Data.ints[key] = value;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            Data.strings[key] = value;
        }

        public static bool HasKey(string key)
        {
            return Data.ints.ContainsKey(key) || Data.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Data.ints.Remove(key);
            Data.strings.Remove(key);
        }

        /// <summary>
        /// Changes reach the file only through Save in this stub, unlike Unity, which also writes
        /// PlayerPrefs to disk when the application quits.
        /// </summary>
        public static void Save()
        {
            string json = JsonSerializer.Serialize(Data, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(FilePath(loadedFrom), json);
        }
    }
}
