// Stand-in for the Unity engine (Resources, TextAsset, JsonUtility): Resources.Load reads the files that the build copies
// from src/Resources and gives a blank placeholder for art; JsonUtility maps public and [SerializeField] fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Resources.Load first returns an object registered under the path when it fits the requested
    /// type. Otherwise it looks in the Resources folder beside the program for the first file, by
    /// sorted name, whose name is the path's last part with any extension. JsonUtility walks a
    /// type's fields from the base class down, leaving out the engine's base classes, and reads or
    /// writes them recursively through nested classes, lists and one-dimensional arrays.
    /// </summary>
    public class TextAsset : Object
    {
        readonly string content;
        public TextAsset(string text) { content = text ?? ""; }
        public string text => content;
        public byte[] bytes => Encoding.UTF8.GetBytes(content);
        public override string ToString() => content;
    }

    public static class Resources
    {
        /// <summary>Objects that the host's scenes register under a Resources path (prefabs built in code).</summary>
        public static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Type[] art = { typeof(Sprite), typeof(Texture2D), typeof(Texture), typeof(AudioClip), typeof(Font), typeof(Material) };

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (Registered.TryGetValue(path, out var reg) && type.IsInstanceOfType(reg)) return reg;
            var file = FindFile(path);
            if (file != null)
            {
                // Asking for Object gives a TextAsset for any file here, unlike Unity, which gives
                // the asset with its own type.
                if (type == typeof(TextAsset) || type == typeof(Object)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    // A ScriptableObject is filled from the file's JSON by this stub's
                    // JsonUtility, where Unity loads the asset it imported.
                    var so = ScriptableObject.CreateInstance(type);
                    JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                    so.name = Path.GetFileName(path);
                    return so;
                }
            }
            if (art.Contains(type)) return Blank(type, Path.GetFileName(path));
            return null;
        }
        static string FindFile(string path)
        {
            if (!Directory.Exists(Root)) return null;
            var dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            return Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault();
        }
        static Object Blank(Type type, string name)
        {
            if (type == typeof(Sprite)) return Sprite.Blank(name);
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(100, 100) { name = name };
            if (type == typeof(AudioClip)) return AudioClip.Create(name, 44100, 1, 44100, false);
            if (type == typeof(Font)) return new Font(name);
            return new Material((Shader)null) { name = name };
        }
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            var reg = Registered.Where(kv => kv.Key.StartsWith(path.TrimEnd('/') + "/") && kv.Value is T).Select(kv => (T)kv.Value);
            if (!Directory.Exists(dir)) return reg.ToArray();
            var files = Directory.GetFiles(dir).Select(f => Path.Combine(path, Path.GetFileNameWithoutExtension(f))).Distinct().OrderBy(f => f);
            return reg.Concat(files.Select(f => Load<T>(f)).Where(o => o != null)).ToArray();
        }
        /// <summary>
        /// Gives a blank placeholder named by the path, unlike Unity, which gives its built-in
        /// asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)Blank(typeof(T), path);
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindObjectsOfType(type);
        /// <summary>
        /// The operation is already done when it is returned, unlike Unity, where the unload
        /// finishes over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Finish(); return op; }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                WriteObject(w, obj);
            return Encoding.UTF8.GetString(ms.ToArray());
        }
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object obj = typeof(Object).IsAssignableFrom(type) ? throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'")
                : New(type);
            FromJsonOverwrite(json, obj);
            return obj;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using var doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            Fill(doc.RootElement, objectToOverwrite);
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var x = t; x != null && x != typeof(object) && x != typeof(Object) && x != typeof(ScriptableObject) && x != typeof(MonoBehaviour); x = x.BaseType) chain.Insert(0, x);
            return chain.SelectMany(x => x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && Serializable(f.FieldType));
        }
        static bool Serializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Assembly == typeof(Object).Assembly && t.IsValueType
                || !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract;
        }

        /// <summary>A new object as Unity's serializer makes it: through the parameterless constructor, else without one.</summary>
        static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        static void Fill(JsonElement e, object obj)
        {
            foreach (var f in Fields(obj.GetType()))
                if (e.TryGetProperty(f.Name, out var v)) f.SetValue(obj, Read(v, f.FieldType, f.GetValue(obj)));
        }
        static object Read(JsonElement v, Type t, object existing)
        {
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? "" : v.GetRawText();
            if (t.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, v.GetInt64()) : existing;
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0;
            if (t.IsPrimitive)
            {
                if (v.ValueKind == JsonValueKind.Number) return t == typeof(float) || t == typeof(double) ? Convert.ChangeType(v.GetDouble(), t) : Convert.ChangeType(Math.Truncate(v.GetDecimal()), t);
                if (v.ValueKind == JsonValueKind.String && double.TryParse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) return Convert.ChangeType(d, t, CultureInfo.InvariantCulture);
                return existing ?? Activator.CreateInstance(t);
            }
            if (t.IsArray)
            {
                var et = t.GetElementType();
                if (v.ValueKind != JsonValueKind.Array) return Array.CreateInstance(et, 0);
                var items = v.EnumerateArray().Select(x => Read(x, et, null)).ToArray();
                var arr = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) arr.SetValue(items[i], i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                var et = t.GetGenericArguments()[0];
                if (v.ValueKind == JsonValueKind.Array) foreach (var x in v.EnumerateArray()) list.Add(Read(x, et, null));
                return list;
            }
            if (v.ValueKind != JsonValueKind.Object) return existing ?? (t.IsValueType ? Activator.CreateInstance(t) : New(t));
            var obj = existing ?? New(t);
            Fill(v, obj);
            return obj;
        }

        static void WriteObject(Utf8JsonWriter w, object obj)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType())) { w.WritePropertyName(f.Name); WriteValue(w, f.GetValue(obj), f.FieldType); }
            w.WriteEndObject();
        }
        static void WriteValue(Utf8JsonWriter w, object v, Type t)
        {
            switch (v)
            {
                case null when t == typeof(string): w.WriteStringValue(""); return;
                case null when t.IsArray || t.IsGenericType: w.WriteStartArray(); w.WriteEndArray(); return;
                case null: WriteObject(w, New(t)); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); return;
                case float f: w.WriteRawValue(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: w.WriteRawValue(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case IList list:
                    {
                        var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                        w.WriteStartArray(); foreach (var x in list) WriteValue(w, x, et); w.WriteEndArray(); return;
                    }
            }
            if (t.IsPrimitive) { w.WriteRawValue(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            WriteObject(w, v);
        }
    }
}
