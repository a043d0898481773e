// Stand-in for UnityEngine.Application, Resources/TextAsset, PlayerPrefs and JsonUtility: real files beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        private static string persistentPath = Path.Combine(Path.GetTempPath(), "game-persistent-data");

        public static event LogCallback logMessageReceived;

        public static event Action quitting;

        static Application() => EngineLoop.Resetting += () => isPlaying = true;

        // Play mode unless the host sets edit mode (false); play mode again on reset.
        public static bool isPlaying { get; set; } = true;

        /// <summary>
        /// Always false in this stub, whereas Unity gives true while running inside the Editor.
        /// </summary>
        public static bool isEditor => false;

        /// <summary>
        /// This is always the Assets folder beside the program in this stub, whereas in a Unity
        /// player build dataPath points at the game's data folder instead.
        /// </summary>
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets").Replace('\\', '/');

        // Settable by the host, e.g. to a temporary folder in tests.
        public static string persistentDataPath
        {
            get => persistentPath;
            set
            {
                // Unity's persistentDataPath has no setter; here setting it also drops the cached
                // PlayerPrefs, so they are read again from the new folder.
                persistentPath = value;
                PlayerPrefs.Reload();
            }
        }

        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

        /// <summary>
        /// Only logs the address in this stub; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        /// <summary>
        /// The process keeps running in this stub; it only sends OnApplicationQuit to live
        /// behaviours, raises quitting and logs, whereas Unity ends the player.
        /// </summary>
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in EngineLoop.Live<MonoBehaviour>())
            {
                EngineLoop.Message(behaviour, "OnApplicationQuit", null);
            }

            quitting?.Invoke();
            Debug.Log("Application.Quit");
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; }

        public string text => Encoding.UTF8.GetString(bytes);
    }

    public static class Resources
    {
        // Reads Resources/<path>.<any extension> beside the program as a TextAsset.
        public static Object Load(string path)
        {
            // Unity loads any asset type from the project's Resources folders, while this stub
            // returns only a TextAsset read from the Resources folder beside the program, matched
            // by file name without extension.
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(folder)
                ? Directory.GetFiles(folder).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path))
                : null;
            return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
        }

        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
                }

                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0) =>
            Values.TryGetValue(key, out string v) && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out string v) ? v : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value.ToString());

        public static void SetFloat(string key, float value) => Set(key, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public static void SetString(string key, string value) => Set(key, value);

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }

        /// <summary>
        /// Every change is written to disk at once in this stub, whereas Unity keeps changes in
        /// memory until Save is called or the application quits.
        /// </summary>
        private static void Set(string key, string value)
        {
            Values[key] = value;
            Save();
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }

        // Forgets what was read, so the next call reads the file again (the folder may have changed).
        internal static void Reload() => values = null;
    }

    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        /// <summary>
        /// Serialization goes through Newtonsoft.Json with field-only contracts, so types Unity's
        /// JsonUtility skips, such as dictionaries, are still written here.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, Settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

        // Unity's rules: public fields and [SerializeField] fields, no properties.
        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType) =>
                objectType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized)
                    .Cast<MemberInfo>()
                    .ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }
}
