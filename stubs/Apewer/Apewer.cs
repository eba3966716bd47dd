// Stand-in for the Apewer library, which no registry here serves: only the members that RFIDForm calls.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Apewer
{
    /// <summary>
    /// Small helpers built on the base library and Newtonsoft.Json. Text and bytes convert as
    /// UTF-8, and Double yields 0 for unparsable text. TextSet is a plain dictionary whose
    /// constructor flag is ignored. Json wraps a JToken: a missing or null property reads as null,
    /// and parse errors in From give null, while Json.From from an object ignores its lower, depth
    /// and force arguments. ReadFile gives an empty array for a missing file and ignores share,
    /// WriteFile ignores replace, and Logger appends one timestamped line per call to a daily file
    /// beside the program.
    /// </summary>
    public static class Extensions
    {
        public static bool IsEmpty(this string text) => string.IsNullOrEmpty(text);

        public static bool NotEmpty(this string text) => !string.IsNullOrEmpty(text);

        public static bool IsEmpty(this byte[] bytes) => bytes == null || bytes.Length < 1;

        public static string EncodeUrl(this string text) => text == null ? null : Uri.EscapeDataString(text);

        public static string AssureEnds(this string text, string end) => text.EndsWith(end) ? text : text + end;

        public static string ToTrim(this string text) => text?.Trim();

        public static byte[] Bytes(this string text) => Encoding.UTF8.GetBytes(text ?? "");

        public static string Text(this byte[] bytes) => bytes == null ? "" : Encoding.UTF8.GetString(bytes);

        public static double Double(this string text)
        {
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value);
            return value;
        }

        public static byte[] Read(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }

    public class StringPairs : List<KeyValuePair<string, string>>
    {
        public void Add(string key, string value) => Add(new KeyValuePair<string, string>(key, value));
    }

    public class TextSet
    {
        private readonly Dictionary<string, string> _origin = new Dictionary<string, string>();

        public TextSet(bool always) { }

        public string this[string key]
        {
            get => _origin.TryGetValue(key, out var value) ? value : null;
            set => _origin[key] = value;
        }

        public Dictionary<string, string> Origin() => _origin;
    }

    public class Json
    {
        private readonly JToken _token;

        private Json(JToken token) { _token = token; }

        public static implicit operator bool(Json json) => !(json is null);

        public bool IsObject => _token is JObject;

        public static Json NewObject() => new Json(new JObject());

        public static Json From(string text)
        {
            if (text.IsEmpty()) return null;
            try { return new Json(JToken.Parse(text)); }
            catch (JsonReaderException) { return null; }
        }

        public static Json From(object entity, bool lower = false, int depth = -1, bool force = false)
        {
            return entity == null ? null : new Json(JToken.FromObject(entity));
        }

        public string this[string name]
        {
            get
            {
                var value = (_token as JObject)?[name];
                if (value == null || value.Type == JTokenType.Null) return null;
                return value is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : value.ToString(Formatting.None);
            }
        }

        public Json GetProperty(string name)
        {
            var value = (_token as JObject)?[name];
            return value == null || value.Type == JTokenType.Null ? null : new Json(value);
        }

        public void SetProperty(string name, object value)
        {
            ((JObject)_token)[name] = value is Json json ? json._token : value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        public T Object<T>() => _token.ToObject<T>();

        /// <summary>属性名转为小驼峰。</summary>
        public Json Camel() => new Json(Camel(_token));

        private static JToken Camel(JToken token)
        {
            var naming = new CamelCaseNamingStrategy();
            if (token is JObject o) return new JObject(o.Properties().Select(p => new JProperty(naming.GetPropertyName(p.Name, false), Camel(p.Value))));
            if (token is JArray a) return new JArray(a.Select(Camel));
            return token.DeepClone();
        }

        public override string ToString() => ToString(false);

        public string ToString(bool indented) => _token.ToString(indented ? Formatting.Indented : Formatting.None);
    }

    public static class TextUtility
    {
        public static string Key() => Guid.NewGuid().ToString("n");
    }

    public static class ClockUtility
    {
        public static DateTime? Parse(string text)
        {
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value)) return value;
            return null;
        }
    }

    public static class RuntimeUtility
    {
        public static string ApplicationPath => AppDomain.CurrentDomain.BaseDirectory;
    }

    public static class StorageUtility
    {
        public static string CombinePath(params string[] names) => Path.Combine(names);

        public static byte[] ReadFile(string path, bool share) => File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];

        public static void WriteFile(string path, bool replace, byte[] bytes) => File.WriteAllBytes(path, bytes);
    }

    public static class Logger
    {
        private static readonly object _lock = new object();

        public static void Write(params object[] content)
        {
            var line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + string.Join(" | ", content) + Environment.NewLine;
            var path = Path.Combine(RuntimeUtility.ApplicationPath, "apewer-" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            lock (_lock) File.AppendAllText(path, line);
        }
    }
}
