// Stand-in for UnityEngine.Application and PlayerPrefs. persistentDataPath is the folder named by the
// PERSISTENT_DATA_PATH environment variable, else a per-user folder named after the program; PlayerPrefs are
// kept there in PlayerPrefs.json, written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                        Assembly.GetEntryAssembly()?.GetName().Name ?? "Player");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        public static string version
        {
            // This is a fixed value in this stub. Unity's Application.version returns the version
            // set in the project's Player Settings.
            get { return "1.0"; }
        }

        public static void Quit()
        {
            // In this stub Quit only sets EngineHost.QuitRequested. Unity's Quit shuts the running
            // player down, and the call is ignored in the editor.
            EngineHost.QuitRequested = true;
        }
    }

    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Store s_Store;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Store Prefs
        {
            get
            {
                if (s_Store == null)
                    s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
                return s_Store;
            }
        }

        internal static void Unload()
        {
            s_Store = null;
        }

        public static bool HasKey(string key)
        {
            return Prefs.Ints.ContainsKey(key) || Prefs.Strings.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Prefs.Ints.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Prefs.Strings.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Prefs.Strings.Remove(key);
            Prefs.Ints[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            Prefs.Ints.Remove(key);
            Prefs.Strings[key] = value;
            Save();
        }

        public static void DeleteKey(string key)
        {
            Prefs.Ints.Remove(key);
            Prefs.Strings.Remove(key);
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
        }
    }
}
