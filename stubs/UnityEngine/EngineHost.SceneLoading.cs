// Stand-in for the Unity engine: scene loading for the host (no Unity counterpart). The host builds the scene's
// root objects inactive and sets the values that matter; the loader then gives every serialized field still
// null a blank object, as a Unity scene whose references point at blank placeholders would load, and activates.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>How deep blank placeholders get placeholders of their own.</summary>
        private const int MaxFillDepth = 4;

        private static readonly Dictionary<Type, Func<Object>> blankFactories = new Dictionary<Type, Func<Object>>();

        /// <summary>Registers how the scene loader makes a blank object of an engine type with no parameterless
        /// constructor (sprites, textures, materials...). Kept across Reset.</summary>
        public static void RegisterBlank(Type type, Func<Object> factory)
        {
            blankFactories[type] = factory;
        }

        /// <summary>Loads a scene made of these root objects (built inactive by the host): every component's
        /// serialized field that is still null gets a blank of its type (a component on a new child named after
        /// the field, a blank GameObject outside the scene, a blank engine object, a default [Serializable]
        /// instance; "" for strings, empty lists and arrays), then the roots are activated in order
        /// (Awake and OnEnable in hierarchy order).</summary>
        public static void LoadScene(params GameObject[] sceneRoots)
        {
            List<Component> components = new List<Component>();
            foreach (GameObject root in sceneRoots)
            {
                root.GetComponentsInChildren(true, components);
                FillComponents(components, 0);
            }
            foreach (GameObject root in sceneRoots)
            {
                if (root.activeSelf)
                {
                    GameObject.RefreshActive(root);
                }
                else
                {
                    root.SetActive(true);
                }
            }
        }

        private static void FillComponents(List<Component> components, int depth)
        {
            foreach (Component component in components.ToArray())
            {
                if (!(component is Transform))
                {
                    FillFields(component, component.gameObject, depth);
                }
            }
        }

        private static void FillFields(object holder, GameObject owner, int depth)
        {
            foreach (FieldInfo field in SerializedData.Fields(holder.GetType()))
            {
                if (field.DeclaringType.Assembly == typeof(Object).Assembly)
                {
                    continue; // the engine's own components keep their defaults (null sprite, no content...)
                }
                object value = field.GetValue(holder);
                if (value == null)
                {
                    value = Blank(field.FieldType, field.Name, owner, depth);
                    if (value != null)
                    {
                        field.SetValue(holder, value);
                    }
                }
                else if (depth < MaxFillDepth && SerializedData.IsSerializableClass(value.GetType()))
                {
                    FillFields(value, owner, depth + 1);
                }
            }
        }

        private static object Blank(Type type, string name, GameObject owner, int depth)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (SerializedData.IsList(type))
            {
                return Activator.CreateInstance(type);
            }
            if (depth >= MaxFillDepth)
            {
                return null;
            }
            bool underRect = owner.transform is RectTransform;
            if (type == typeof(GameObject))
            {
                GameObject asset = new GameObject(name, true);
                if (underRect)
                {
                    asset.AddComponent<RectTransform>();
                }
                return asset;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return BlankComponent(type, name, owner, underRect, depth);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return BlankObject(type, name);
            }
            if (SerializedData.IsSerializableClass(type))
            {
                object instance = SerializedData.NewInstance(type);
                FillFields(instance, owner, depth + 1);
                return instance;
            }
            return null;
        }

        private static Component BlankComponent(Type type, string name, GameObject owner, bool underRect, int depth)
        {
            if (type.IsAbstract || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
            {
                return null;
            }
            GameObject child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            if (underRect || type == typeof(RectTransform))
            {
                child.AddComponent<RectTransform>();
            }
            Component component = typeof(Transform).IsAssignableFrom(type) ? child.transform : child.AddComponent(type);
            List<Component> components = new List<Component>();
            child.GetComponents(components);
            FillComponents(components, depth + 1);
            return component;
        }

        private static Object BlankObject(Type type, string name)
        {
            Func<Object> factory;
            Object blank = null;
            if (blankFactories.TryGetValue(type, out factory))
            {
                blank = factory();
            }
            else if (!type.IsAbstract && type != typeof(Object)
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                blank = (Object)Activator.CreateInstance(type, true);
            }
            if (blank != null && string.IsNullOrEmpty(blank.name))
            {
                blank.name = name;
            }
            return blank;
        }
    }
}
