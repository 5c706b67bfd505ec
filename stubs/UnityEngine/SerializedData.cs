// Stand-in for the Unity engine: Unity's serialization rules as the object copy (Instantiate) and the scene
// loader need them. Serialized fields are public or [SerializeField] instance fields (base classes included),
// not readonly or [NonSerialized], of a serializable type: primitives, enums, strings, structs, engine objects,
// [Serializable] plain classes, and one-dimensional arrays and List<T> of those.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Builds Instantiate's copy in two passes: every object first, then the serialized fields
    /// through the original-to-copy map. Unlike Unity's serializer, it follows each value's runtime
    /// type rather than the field's declared type, so a subclass instance stays a subclass.
    /// </summary>
    internal static class SerializedData
    {
        /// <summary>Nesting limit for plain serializable classes, as Unity's.</summary>
        private const int MaxDepth = 10;

        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static List<FieldInfo> Fields(Type type)
        {
            lock (fieldCache)
            {
                List<FieldInfo> fields;
                if (fieldCache.TryGetValue(type, out fields))
                {
                    return fields;
                }
                fields = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool marked = field.IsPublic || field.IsDefined(typeof(SerializeField), false);
                        bool notSerialized = field.IsDefined(typeof(NonSerializedAttribute), false);
                        if (marked && !notSerialized && !field.IsInitOnly && CanSerialize(field.FieldType))
                        {
                            fields.Add(field);
                        }
                    }
                }
                fieldCache[type] = fields;
                return fields;
            }
        }

        internal static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        internal static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && type.Assembly != typeof(object).Assembly && !(type.Namespace ?? "").StartsWith("System");
        }

        private static bool CanSerialize(Type type)
        {
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && IsElement(type.GetElementType());
            }
            return IsList(type) ? IsElement(type.GetGenericArguments()[0]) : IsElement(type);
        }

        private static bool IsElement(Type type)
        {
            // Any struct passes, whether or not it is marked [Serializable]. Unity serializes only
            // its own structs and custom ones marked [Serializable].
            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || IsSerializableClass(type);
        }

        internal static object NewInstance(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        #region Copy (Instantiate)

        /// <summary>Deep copy of a hierarchy, built outside the scene: every GameObject, transform and component,
        /// serialized fields copied; references to objects inside the hierarchy point at their copies
        /// (map: original to copy).</summary>
        internal static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map)
        {
            GameObject root = CopyObjects(source, null, map);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
                if (pair.Key is Behaviour)
                {
                    ((Behaviour)pair.Value).CopyEnabled((Behaviour)pair.Key);
                }
            }
            return root;
        }

        private static GameObject CopyObjects(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name, true);
            copy.CopyStateFrom(source);
            map[source] = copy;
            if (source.transform is RectTransform)
            {
                copy.ReplaceTransform(new RectTransform());
            }
            copy.transform.CopyLocalFrom(source.transform);
            map[source.transform] = copy.transform;
            if (parent != null)
            {
                copy.transform.Attach(parent);
            }
            foreach (Component component in source.components)
            {
                if (!(component is Transform))
                {
                    map[component] = copy.CreateComponent(component.GetType());
                }
            }
            foreach (Transform child in source.transform.children)
            {
                CopyObjects(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo field in Fields(source.GetType()))
            {
                field.SetValue(target, CopyValue(field.GetValue(source), map, depth));
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            // A null plain class stays null in the copy, where Unity fills the field with a new
            // instance. A struct is returned as the same boxed value, so lists and object
            // references inside it are not copied or remapped to the hierarchy's copies as Unity
            // does.
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            object mapped;
            if (value is Object)
            {
                return map.TryGetValue(value, out mapped) ? mapped : value;
            }
            Type type = value.GetType();
            if (type.IsArray)
            {
                Array source = (Array)value;
                Array array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    array.SetValue(CopyValue(source.GetValue(i), map, depth), i);
                }
                return array;
            }
            if (IsList(type))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, map, depth));
                }
                return list;
            }
            if (depth >= MaxDepth)
            {
                return null;
            }
            object copy = NewInstance(type);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        #endregion
    }
}
