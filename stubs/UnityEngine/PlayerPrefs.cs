// Stand-in for the engine's PlayerPrefs (UnityEngine): key/value settings kept in a JSON file in the persistent folder
// (strings and integers apart, as the engine keeps each key's type).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, string> strings = new Dictionary<string, string>();
            public Dictionary<string, int> ints = new Dictionary<string, int>();
        }

        static Store store;

        static string FilePath => Path.Combine(EngineLoop.PersistentFolder, "PlayerPrefs.json");

        static Store Values
        {
            get
            {
                if (store == null)
                {
                    store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
                }
                return store;
            }
        }

        static void Save()
        {
            Directory.CreateDirectory(EngineLoop.PersistentFolder);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(store));
        }

        public static void SetString(string key, string value)
        {
            Values.strings[key] = value;
            Save();
        }

        public static string GetString(string key)
        {
            string value;
            return Values.strings.TryGetValue(key, out value) ? value : "";
        }

        public static void SetInt(string key, int value)
        {
            Values.ints[key] = value;
            Save();
        }

        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Values.ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>EngineLoop.Reset: forget the loaded values (the new persistent folder's file is read on next use).</summary>
        internal static void Clear() => store = null;
    }
}
