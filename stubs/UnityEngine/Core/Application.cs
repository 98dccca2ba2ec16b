// Stands in for UnityEngine.Time, Application, SystemLanguage and PlayerPrefs.
// Time: plain stand-in on the Engine's fixed frame step. PlayerPrefs: working replacement (a JSON file
// under persistentDataPath). Application: plain stand-in driven by settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>The frame clock: each frame moves on by Engine.FrameStep (scaled by timeScale for game time).</summary>
    public static class Time
    {
        public static float time => (float)Engine._time;

        public static float deltaTime => Engine._deltaTime;

        public static float realtimeSinceStartup => (float)Engine._realtime;

        public static float timeScale { get; set; } = 1f;
    }

    /// <summary>The language of the device.</summary>
    public enum SystemLanguage
    {
        English = 10,
        French = 14,
        German = 15,
        Portuguese = 28,
        Spanish = 34,
        Unknown = 42
    }

    /// <summary>The running application: data folder, language, links and quitting.</summary>
    public static class Application
    {
        private static string _persistentDataPath;

        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                {
                    SetPersistentDataPath(null);
                }
                return _persistentDataPath;
            }
        }

        /// <summary>From the SYSTEM_LANGUAGE setting (English by default).</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                string value = Engine.Setting("SYSTEM_LANGUAGE", "English");
                return Enum.TryParse(value, true, out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }

        public static string bundleIdentifier => Engine.Setting("BUNDLE_IDENTIFIER", "com.projectparadise.game");

        /// <summary>No browser here: the address is printed.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }

        /// <summary>Asks the loop to end (Engine.QuitRequested); OnApplicationQuit runs at the end of the frame.</summary>
        public static void Quit()
        {
            Engine.QuitRequested = true;
        }

        /// <summary>The given folder, else the PERSISTENT_DATA_PATH setting, else a folder under the temp dir.</summary>
        internal static void SetPersistentDataPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = Engine.Setting("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "ProjectParadise", "persistent"));
            }
            Directory.CreateDirectory(path);
            _persistentDataPath = path;
        }
    }

    /// <summary>A key-value store kept in PlayerPrefs.json under Application.persistentDataPath (written on each change).</summary>
    public static class PlayerPrefs
    {
        private class Entry
        {
            public string Type;
            public string Value;
        }

        private static Dictionary<string, Entry> _values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, Entry> Values
        {
            get
            {
                if (_values == null)
                {
                    Reload();
                }
                return _values;
            }
        }

        /// <summary>Reads the file again (Engine.Reset).</summary>
        internal static void Reload()
        {
            _values = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, Entry>()
                : new Dictionary<string, Entry>();
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }

        private static void Set(string key, string type, string value)
        {
            Values[key] = new Entry { Type = type, Value = value };
            Save();
        }

        private static string Get(string key, string type)
        {
            return Values.TryGetValue(key, out Entry e) && e.Type == type ? e.Value : null;
        }

        public static void SetString(string key, string value)
        {
            Set(key, "string", value);
        }

        public static void SetInt(string key, int value)
        {
            Set(key, "int", value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetFloat(string key, float value)
        {
            Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture));
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            return Get(key, "string") ?? defaultValue;
        }

        public static int GetInt(string key)
        {
            return GetInt(key, 0);
        }

        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, "int");
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }

        public static float GetFloat(string key)
        {
            return GetFloat(key, 0f);
        }

        public static float GetFloat(string key, float defaultValue)
        {
            string v = Get(key, "float");
            return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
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
    }
}
