// Stand-in for the Unity engine: not the real engine. PlayerPrefs kept in a JSON file
// (PLAYERPREFS_FILE) and JsonUtility on System.Text.Json (public fields only, no properties).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string f && f != ""
            ? f : Path.Combine(Path.GetTempPath(), "unity-standin-playerprefs.json");

        // Read from the file on first use (again after EngineHost.Reset).
        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                try
                {
                    foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(FilePath)).RootElement.EnumerateObject())
                        values[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()
                            : p.Value.TryGetInt32(out int i) ? i : (object)p.Value.GetSingle();
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"PlayerPrefs: cannot read {FilePath}: {e.Message}");
                }
                return values;
            }
        }

        /// <summary>
        /// Dropping the cache loses every change not yet written by Save, whereas Unity also writes
        /// preferences to disk when the application quits.
        /// </summary>
        internal static void Unload() => values = null;

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(FilePath));
            Directory.CreateDirectory(dir);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }

    // Public fields by their exact names; missing fields keep their defaults; a number is accepted
    // for a string field and a string or null for a number or bool field, as the server's JSON needs.
    public static class JsonUtility
    {
        /// <summary>
        /// Only public fields are read and written, and nested types need no Serializable
        /// attribute, whereas Unity's JsonUtility also takes private fields marked SerializeField
        /// and skips nested class fields whose type lacks Serializable.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } },
            Converters = { new Loose<string>(), new Loose<int>(), new Loose<float>(), new Loose<bool>() },
        };

        public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);

        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
                if (info.Properties[i].AttributeProvider is PropertyInfo) info.Properties.RemoveAt(i);
        }

        sealed class Loose<T> : JsonConverter<T>
        {
            public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions o)
            {
                string s = reader.TokenType switch
                {
                    JsonTokenType.Null => null,
                    JsonTokenType.String => reader.GetString(),
                    JsonTokenType.True => "true",
                    JsonTokenType.False => "false",
                    JsonTokenType.Number => Encoding.UTF8.GetString(reader.ValueSpan),
                    _ => throw new JsonException($"JSON {reader.TokenType} where a {typeof(T).Name} was expected"),
                };
                if (s == null) return default;
                if (typeof(T) == typeof(string)) return (T)(object)s;
                CultureInfo inv = CultureInfo.InvariantCulture;
                if (typeof(T) == typeof(bool)) return (T)(object)(s == "true" || double.TryParse(s, NumberStyles.Float, inv, out double d) && d != 0);
                if (typeof(T) == typeof(int)) return (T)(object)(int)double.Parse(s, NumberStyles.Float, inv);
                return (T)(object)float.Parse(s, NumberStyles.Float, inv);
            }

            public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions o) => JsonSerializer.Serialize(writer, value);
        }
    }
}
