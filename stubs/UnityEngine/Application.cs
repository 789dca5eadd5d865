// Stands in for the Unity engine: Application, Screen, SystemInfo, Debug, Random, Resources and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum NetworkReachability
    {
        /// <summary>
        /// Unity also defines ReachableViaCarrierDataNetwork (1), which this stub lacks, so
        /// mobile-data reachability cannot be set.
        /// </summary>
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public enum ScreenOrientation
    {
        /// <summary>
        /// Only Portrait is defined here; Unity's enum also has the landscape, upside-down and
        /// auto-rotation values.
        /// </summary>
        Portrait = 1
    }

    public class Application
    {
        private static NetworkReachability s_reachability = NetworkReachability.ReachableViaLocalAreaNetwork;

        // The folder named by UNITY_PERSISTENT_DATA_PATH (default ./persistent), created if missing.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    path = "persistent";
                }
                path = Path.GetFullPath(path);
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // Settable by the host and the tests (stand-in).
        public static NetworkReachability internetReachability
        {
            get { return s_reachability; }
            set { s_reachability = value; }
        }

        internal static void ResetState()
        {
            s_reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
    }

    public class Screen
    {
        private static ScreenOrientation s_orientation = ScreenOrientation.Portrait;
        private static bool s_autorotateToLandscapeLeft = true;
        private static bool s_autorotateToLandscapeRight = true;

        public static ScreenOrientation orientation
        {
            get { return s_orientation; }
            set { s_orientation = value; }
        }

        public static bool autorotateToLandscapeLeft
        {
            get { return s_autorotateToLandscapeLeft; }
            set { s_autorotateToLandscapeLeft = value; }
        }

        public static bool autorotateToLandscapeRight
        {
            get { return s_autorotateToLandscapeRight; }
            set { s_autorotateToLandscapeRight = value; }
        }

        internal static void ResetState()
        {
            s_orientation = ScreenOrientation.Portrait;
            s_autorotateToLandscapeLeft = true;
            s_autorotateToLandscapeRight = true;
        }
    }

    public class SystemInfo
    {
        private const int DEFAULT_MEMORY_MB = 4096;
        private static int s_systemMemorySize = DEFAULT_MEMORY_MB;

        // In MB; settable for tests (stand-in).
        public static int systemMemorySize
        {
            get { return s_systemMemorySize; }
            set { s_systemMemorySize = value; }
        }

        internal static void ResetState()
        {
            s_systemMemorySize = DEFAULT_MEMORY_MB;
        }
    }

    public class Debug
    {
        /// <summary>
        /// All levels go to standard output with a bracketed prefix rather than to Unity's log and
        /// console.
        /// </summary>
        public static void Log(object message)
        {
            Write("[Log] " + message);
        }

        public static void LogWarning(object message)
        {
            Write("[Warning] " + message);
        }

        public static void LogError(object message)
        {
            Write("[Error] " + message);
        }

        internal static void LogExceptionInternal(Exception e)
        {
            Write("[Exception] " + e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace);
        }

        private static void Write(string line)
        {
            Console.Out.WriteLine(line);
        }
    }

    public static class Random
    {
        /// <summary>
        /// A fixed seed makes every run, and every run after ResetState, draw the same sequence;
        /// Unity seeds its generator differently each launch.
        /// </summary>
        private const int SEED = 12345;
        private static System.Random s_random = new System.Random(SEED);

        // min inclusive, max exclusive (returns min when max <= min)
        public static int Range(int min, int max)
        {
            // Unity returns min only when max equals min and, for max below min, draws from (max,
            // min]; here Range(5, 2) gives 5 every time.
            if (max <= min)
            {
                return min;
            }
            return s_random.Next(min, max);
        }

        public static float value
        {
            // Unity documents value as inclusive of 1; here it comes from NextDouble, which is
            // below 1 before the float cast.
            get { return (float)s_random.NextDouble(); }
        }

        internal static void ResetState()
        {
            s_random = new System.Random(SEED);
        }
    }

    public static class Resources
    {
        private static Dictionary<string, Object> s_registry = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            Object found;
            if (path != null && s_registry.TryGetValue(path, out found) && !Object.IsDead(found))
            {
                return found;
            }
            return null;
        }

        // Stand-in: the host and the tests provide the prefabs. A GameObject registered here becomes an asset:
        // it leaves the scene (no messages, not found by FindObjectOfType) and counts as active for its clones.
        // Build it inactive (SetActive(false) before adding components) so that no message runs on it.
        public static void Register(string path, Object prefab)
        {
            GameObject go = prefab as GameObject;
            if (go != null)
            {
                go.m_isAsset = true;
                go.m_activeSelf = true;
            }
            s_registry[path] = prefab;
        }

        internal static void Clear()
        {
            s_registry.Clear();
        }
    }

    // Kept as JSON in playerprefs.json under Application.persistentDataPath; written on every change and read again
    // when that path changes or after Engine.Reset.
    public class PlayerPrefs
    {
        private const string FILE_NAME = "playerprefs.json";
        private static string s_loadedPath;
        private static Dictionary<string, int> s_ints = new Dictionary<string, int>();
        private static Dictionary<string, string> s_strings = new Dictionary<string, string>();

        private class Store
        {
            public Dictionary<string, int> ints { get; set; }
            public Dictionary<string, string> strings { get; set; }
        }

        public static int GetInt(string key, int defaultValue)
        {
            Load();
            int value;
            return s_ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Load();
            RemoveKey(key);
            s_ints[key] = value;
            Write();
        }

        public static string GetString(string key, string defaultValue)
        {
            Load();
            string value;
            return s_strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Load();
            RemoveKey(key);
            s_strings[key] = value;
            Write();
        }

        public static bool HasKey(string key)
        {
            Load();
            return s_ints.ContainsKey(key) || s_strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Load();
            RemoveKey(key);
            Write();
        }

        public static void Save()
        {
            Load();
            Write();
        }

        internal static void ResetCache()
        {
            s_loadedPath = null;
            s_ints.Clear();
            s_strings.Clear();
        }

        private static void RemoveKey(string key)
        {
            s_ints.Remove(key);
            s_strings.Remove(key);
        }

        private static string FilePath()
        {
            return Path.Combine(Application.persistentDataPath, FILE_NAME);
        }

        private static void Load()
        {
            string path = FilePath();
            if (path == s_loadedPath)
            {
                return;
            }
            ResetCache();
            s_loadedPath = path;
            if (!File.Exists(path))
            {
                return;
            }
            try
            {
                Store store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path));
                if (store != null)
                {
                    if (store.ints != null)
                    {
                        s_ints = store.ints;
                    }
                    if (store.strings != null)
                    {
                        s_strings = store.strings;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message);
            }
        }

        private static void Write()
        {
            Store store = new Store();
            store.ints = s_ints;
            store.strings = s_strings;
            File.WriteAllText(s_loadedPath, JsonSerializer.Serialize(store));
        }
    }
}
