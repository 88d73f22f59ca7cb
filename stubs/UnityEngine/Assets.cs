// Stand-in for Unity's data and asset services: PlayerPrefs (a JSON file a setting names),
// JsonUtility (public and [SerializeField] fields), Resources (files in Resources/ beside the
// build), TextAsset, Texture, Texture2D (PNG size read, bytes kept) and Sprite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string s_path;
        static Dictionary<string, object> s_values;

        /// <summary>The file from the setting PLAYERPREFS_FILE, else player.prefs.json in the working folder.</summary>
        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null)
                {
                    UseFile(Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "player.prefs.json");
                }
                return s_values;
            }
        }

        /// <summary>Reads the prefs from this file from now on (what a restart of the app reads).</summary>
        public static void UseFile(string path)
        {
            s_path = path;
            s_values = File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path))
                : new Dictionary<string, object>();
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) ? Convert.ToInt32(v) : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) ? Convert.ToString(v) : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value);

        public static void DeleteKey(string key)
        {
            if (key != null && Values.Remove(key))
            {
                Save();
            }
        }

        /// <summary>A null key is stored under the empty key, as the engine's native store takes it.</summary>
        static void Set(string key, object value)
        {
            Values[key ?? ""] = value;
            Save();
        }

        public static void Save()
        {
            File.WriteAllText(s_path, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings { ContractResolver = new FieldResolver() };

        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj, s_settings);

        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, s_settings);

        /// <summary>What Unity serializes: public or [SerializeField] instance fields, not [NonSerialized] ones.</summary>
        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    members.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)));
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

        /// <summary>Loads Resources/path.* beside the build: text for TextAsset, a PNG for textures and sprites; null when missing.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string key = typeof(T).Name + ":" + path;
            if (s_cache.TryGetValue(key, out Object cached))
            {
                return cached as T;
            }
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            string file = Directory.Exists(folder)
                ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            Object result = null;
            if (file != null)
            {
                byte[] bytes = File.ReadAllBytes(file);
                if (typeof(T) == typeof(TextAsset))
                {
                    result = new TextAsset(bytes);
                }
                else
                {
                    var texture = new Texture2D(1, 1);
                    texture.LoadImage(bytes);
                    result = typeof(T) == typeof(Sprite) ? (Object)Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero) : texture;
                }
                result.name = Path.GetFileName(path);
            }
            s_cache[key] = result;
            return result as T;
        }

        internal static void Clear() => s_cache.Clear();
    }

    public sealed class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset(byte[] bytes)
        {
            m_bytes = bytes;
        }

        public string text => System.Text.Encoding.UTF8.GetString(m_bytes);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        byte[] m_png;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes a PNG: its size comes from the IHDR header; the bytes are kept for EncodeToPNG.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
            {
                return false;
            }
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            m_png = data;
            return true;
        }

        public byte[] EncodeToPNG() => m_png ?? new byte[0];

        /// <summary>Nothing is rendered here, so a screenshot stays a blank picture.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
}
