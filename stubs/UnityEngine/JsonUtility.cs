// Stand-in for the Unity engine (UnityEngine.JsonUtility): Unity's serialization rules over System.Text.Json.
// Fields only (public, or non-public with [SerializeField]; not static, readonly or [NonSerialized]) of primitive, string,
// enum (as number), [Serializable] class/struct, List<T> and T[] types. ToJson writes null nested objects as default
// ones, null strings as "" and null lists as []. FromJson runs the parameterless constructor when there is one, keeps
// what the JSON does not name, ignores unknown keys, leaves no nested object or list null, and gives null for "" or null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

// [Serializable] and [NonSerialized] are read through the (obsolete-marked) reflection flags.
#pragma warning disable SYSLIB0050

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Unity's serializer stops nesting at this depth.
        private const int MaxDepth = 10;

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            JsonWriterOptions options = new JsonWriterOptions
            {
                Indented = prettyPrint,
                IndentSize = 4,
                NewLine = "\n",
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            MemoryStream stream = new MemoryStream();
            using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
            {
                WriteObject(writer, obj, obj.GetType(), 0);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            object result = FromJson(json, typeof(T));
            return result == null ? default(T) : (T)result;
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (document)
            {
                if (document.RootElement.ValueKind != JsonValueKind.Object)
                {
                    throw new ArgumentException("JSON must represent an object type.");
                }
                // This stub does not check the requested type, so a type derived from
                // UnityEngine.Object is created and filled like any plain class; Unity instead
                // throws an ArgumentException for such types and expects FromJsonOverwrite on an
                // existing instance.
                object result = Create(type);
                ReadFields(document.RootElement, result, 0);
                return result;
            }
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj, Type type, int depth)
        {
            writer.WriteStartObject();
            if (obj == null && depth <= MaxDepth)
            {
                obj = Create(type);
            }
            if (obj != null)
            {
                foreach (FieldInfo field in SerializedFields(type))
                {
                    writer.WritePropertyName(field.Name);
                    WriteValue(writer, field.GetValue(obj), field.FieldType, depth + 1);
                }
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            Type element = ElementType(type);
            if (element != null)
            {
                writer.WriteStartArray();
                if (value != null)
                {
                    foreach (object item in (IEnumerable)value)
                    {
                        WriteValue(writer, item, element, depth);
                    }
                }
                writer.WriteEndArray();
            }
            else if (type == typeof(string))
            {
                writer.WriteStringValue((string)value ?? "");
            }
            else if (type == typeof(bool))
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (type.IsEnum)
            {
                writer.WriteNumberValue(Convert.ToInt64(value));
            }
            else if (type == typeof(float) || type == typeof(double))
            {
                // Unity writes reals with a fraction: 1.0, not 1.
                string text = type == typeof(float) ? ((float)value).ToString("R", CultureInfo.InvariantCulture) : ((double)value).ToString("R", CultureInfo.InvariantCulture);
                writer.WriteRawValue(text.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? text + ".0" : text, true);
            }
            else if (type.IsPrimitive)
            {
                writer.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture), true);
            }
            else
            {
                WriteObject(writer, value, type, depth);
            }
        }

        private static void ReadFields(JsonElement json, object target, int depth)
        {
            foreach (FieldInfo field in SerializedFields(target.GetType()))
            {
                JsonElement value;
                if (json.ValueKind != JsonValueKind.Object || !json.TryGetProperty(field.Name, out value))
                {
                    value = default(JsonElement);
                }
                field.SetValue(target, ReadValue(value, field.FieldType, field.GetValue(target), depth + 1));
            }
        }

        // json is default (Undefined) when the key is absent: the current value stays, made non-null for objects and lists.
        private static object ReadValue(JsonElement json, Type type, object current, int depth)
        {
            Type element = ElementType(type);
            if (element != null)
            {
                if (json.ValueKind != JsonValueKind.Array && current != null)
                {
                    return current;
                }
                IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                if (json.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement item in json.EnumerateArray())
                    {
                        items.Add(ReadValue(item, element, null, depth));
                    }
                }
                if (!type.IsArray)
                {
                    return items;
                }
                Array array = Array.CreateInstance(element, items.Count);
                items.CopyTo(array, 0);
                return array;
            }
            if (IsNestedObject(type))
            {
                if (current == null)
                {
                    if (depth > MaxDepth)
                    {
                        return null;
                    }
                    current = Create(type);
                }
                ReadFields(json, current, depth);
                return current;
            }
            try
            {
                switch (json.ValueKind)
                {
                    case JsonValueKind.True:
                    case JsonValueKind.False:
                        return type == typeof(bool) ? json.GetBoolean() : current;
                    case JsonValueKind.String:
                        return type == typeof(string) ? json.GetString() : ParseNumber(json.GetString(), type, current);
                    case JsonValueKind.Number:
                        return type == typeof(string) ? json.GetRawText() : ParseNumber(json.GetRawText(), type, current);
                    default:
                        return current == null && type.IsValueType ? Activator.CreateInstance(type) : current;
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return current;
            }
        }

        private static object ParseNumber(string text, Type type, object current)
        {
            if (type == typeof(float) || type == typeof(double))
            {
                return Convert.ChangeType(double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture), type, CultureInfo.InvariantCulture);
            }
            if (!type.IsPrimitive && !type.IsEnum)
            {
                return current;
            }
            long whole;
            if (!long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
            {
                whole = (long)double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return type.IsEnum ? Enum.ToObject(type, whole) : Convert.ChangeType(whole, type, CultureInfo.InvariantCulture);
        }

        private static object Create(Type type)
        {
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        // Base class fields first, as Unity writes them.
        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            Stack<Type> chain = new Stack<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Push(t);
            }
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsInitOnly && !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField), false))
                        && IsSerializable(field.FieldType))
                    {
                        yield return field;
                    }
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                return true;
            }
            Type element = ElementType(type);
            return element != null ? ElementType(element) == null && IsSerializable(element) : IsNestedObject(type);
        }

        // A [Serializable] plain class or struct of the project or engine (not string, List<T>, Dictionary...); engine objects (UnityEngine.Object) are references, not written here.
        private static bool IsNestedObject(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type.IsArray || type.IsAbstract || type.IsInterface
                || (type.Attributes & TypeAttributes.Serializable) == 0 || type.Assembly == typeof(object).Assembly)
            {
                return false;
            }
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.FullName == "UnityEngine.Object")
                {
                    return false;
                }
            }
            return true;
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 ? type.GetElementType() : null;
            }
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
        }
    }
}
