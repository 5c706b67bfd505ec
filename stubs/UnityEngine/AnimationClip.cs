// Stand-in for the Unity engine (UnityEngine.AnimationClip): legacy clip of curves and events. A curve drives a
// value of the object at relativePath ("" = the animated object itself): a field or property of a component of
// the given type, reached by a dotted path ("localPosition.x", "m_LocalPosition.x", "floatValue",
// "colorValue.r"), or with type Renderer and "material.<property>[.r/.x...]" a property of the renderer's material.
// Its length is the time of the last key of its curves.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        private readonly List<Binding> curves = new List<Binding>();
        private readonly List<AnimationEvent> eventList = new List<AnimationEvent>();

        private struct Binding
        {
            public string path;
            public Type type;
            public string property;
            public AnimationCurve curve;
        }

        public bool legacy { get; set; }

        public float frameRate { get; set; } = 60f;

        public WrapMode wrapMode { get; set; }

        public float length
        {
            get
            {
                float end = 0f;
                foreach (Binding binding in curves)
                {
                    Keyframe[] keys = binding.curve.keys;
                    if (keys.Length > 0)
                    {
                        end = Math.Max(end, keys[keys.Length - 1].time);
                    }
                }
                return end;
            }
        }

        internal override Object CloneObject()
        {
            AnimationClip copy = new AnimationClip { legacy = legacy, frameRate = frameRate, wrapMode = wrapMode };
            copy.curves.AddRange(curves);
            copy.eventList.AddRange(eventList);
            return copy;
        }

        /// <summary>Sets (or with a null curve removes) the curve of one value.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.RemoveAll(b => b.path == relativePath && b.type == type && b.property == propertyName);
            if (curve != null)
            {
                curves.Add(new Binding { path = relativePath, type = type, property = propertyName, curve = curve });
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            eventList.Add(evt);
            eventList.Sort((a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>Applies every curve's value at the time to the object's hierarchy.</summary>
        public void SampleAnimation(GameObject go, float time)
        {
            foreach (Binding binding in curves)
            {
                Transform target = binding.path.Length == 0 ? go.transform : go.transform.Find(binding.path);
                Object owner = target == null ? null : binding.type == typeof(GameObject) ? (Object)target.gameObject : target.GetComponent(binding.type);
                if (owner != null)
                {
                    Apply(owner, binding.property, binding.curve.Evaluate(time));
                }
            }
        }

        #region Binding values

        private static void Apply(Object owner, string property, float value)
        {
            Renderer renderer = owner as Renderer;
            if (renderer != null && property.StartsWith("material."))
            {
                string[] parts = property.Substring("material.".Length).Split('.');
                Material material = renderer.material;
                if (material == null)
                {
                    return;
                }
                if (parts.Length == 1)
                {
                    material.SetFloat(parts[0], value);
                }
                else
                {
                    material.SetVector(parts[0], (Vector4)SetPath(material.GetVector(parts[0]), parts, 1, value));
                }
                return;
            }
            SetPath(owner, property.Split('.'), 0, value);
        }

        /// <summary>Sets the value at parts[index..] inside target and returns target (a changed copy for structs).</summary>
        private static object SetPath(object target, string[] parts, int index, float value)
        {
            if (index == parts.Length)
            {
                return target;
            }
            Type type = target.GetType();
            FieldInfo field = FindField(type, parts[index]);
            PropertyInfo property = field == null ? FindProperty(type, parts[index]) : null;
            Type memberType = field != null ? field.FieldType : property != null && property.CanWrite ? property.PropertyType : null;
            if (memberType == null)
            {
                return target;
            }
            object current = field != null ? field.GetValue(target) : property.GetValue(target);
            object next = index == parts.Length - 1 ? Convert(value, memberType) : SetPath(current, parts, index + 1, value);
            if (field != null)
            {
                field.SetValue(target, next);
            }
            else
            {
                property.SetValue(target, next);
            }
            return target;
        }

        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, Members | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>A property by name; Unity's serialized names ("m_LocalPosition") find "localPosition".</summary>
        private static PropertyInfo FindProperty(Type type, string name)
        {
            if (name.StartsWith("m_") && name.Length > 2)
            {
                name = char.ToLowerInvariant(name[2]) + name.Substring(3);
            }
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperty(name, Members | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                {
                    return property;
                }
            }
            return null;
        }

        private static object Convert(float value, Type type)
        {
            if (type == typeof(bool))
            {
                return value != 0f;
            }
            if (type.IsEnum)
            {
                return Enum.ToObject(type, (int)value);
            }
            return System.Convert.ChangeType(value, type);
        }

        #endregion

        #region Playing

        /// <summary>Fires the events passed when going from one time to the other (either way), in the order passed;
        /// an event at the start time only when includeFrom.</summary>
        internal void FireEvents(GameObject target, float from, float to, bool includeFrom)
        {
            List<AnimationEvent> passed = eventList.FindAll(evt => from <= to
                ? (evt.time > from || (includeFrom && evt.time == from)) && evt.time <= to
                : (evt.time < from || (includeFrom && evt.time == from)) && evt.time >= to);
            if (from > to)
            {
                passed.Reverse();
            }
            foreach (AnimationEvent evt in passed)
            {
                evt.Fire(target);
            }
        }

        #endregion
    }
}
