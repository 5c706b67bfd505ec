// Stand-in for the Unity engine (UnityEngine.Object): headless base of all engine objects; destroyed objects
// compare equal to null, Destroy takes effect at the end of the frame, Instantiate deep-copies hierarchies.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceId;

        private int instanceId;
        private string objectName = "";

        internal bool destroyed;

        public Object()
        {
            // Here ids count up from 1 for every object made, runtime ones included. Unity gives
            // objects created at runtime negative instance ids, so only equality of ids carries
            // over.
            instanceId = Interlocked.Increment(ref lastInstanceId);
        }

        public string name
        {
            // After Destroy takes effect, this stub still returns the stored name. Unity throws
            // MissingReferenceException when the name of a destroyed object is read.
            get { return GetName(); }
            set { SetName(value); }
        }

        public HideFlags hideFlags { get; set; }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value;
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            Object otherObject = other as Object;
            if (otherObject == null && other != null && !(other is Object))
            {
                return false;
            }
            return this == otherObject;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object exists)
        {
            return (object)exists != null && !exists.destroyed;
        }

        #region Engine hooks

        /// <summary>Copy made by Instantiate for objects outside a GameObject hierarchy (materials, textures...):
        /// a field copy with a new instance id. Subclasses holding reference state override it.</summary>
        internal virtual Object CloneObject()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = Interlocked.Increment(ref lastInstanceId);
            return copy;
        }

        /// <summary>Destroys now; GameObject and Component override it with the lifecycle messages.</summary>
        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        #endregion

        #region Destroy

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj)
            {
                EngineHost.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                obj.DestroyNow();
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject gameObject = target is Component ? ((Component)target).gameObject : target as GameObject;
            if (gameObject != null)
            {
                // Here a child object, or a component on one, marks its root so the whole
                // hierarchy survives. Unity only logs a warning that DontDestroyOnLoad works just
                // for root GameObjects or components on them, and leaves the object to be
                // unloaded.
                gameObject.transform.root.gameObject.dontDestroyOnLoad = true;
            }
        }

        #endregion

        #region Instantiate

        public static Object Instantiate(Object original)
        {
            return Clone(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Clone(original, parent, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            return Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Clone(original, null, false, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            return Clone(original, parent, false, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, false, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, position, rotation);
        }

        private static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceObject = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (sourceObject == null)
            {
                Object copy = original.CloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = SerializedData.CopyHierarchy(sourceObject, map);
            root.name = sourceObject.name + "(Clone)";
            Transform source = sourceObject.transform;
            Transform target = root.transform;
            root.detached = false;
            target.Attach(parent);
            if (position.HasValue)
            {
                target.position = position.Value;
                target.rotation = rotation.Value;
            }
            else if (worldPositionStays)
            {
                target.position = source.position;
                target.rotation = source.rotation;
            }
            GameObject.RefreshActive(root);
            return (Object)map[original];
        }

        #endregion

        #region Find

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object found in EngineHost.FindLive(type))
            {
                return found;
            }
            return null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return new List<Object>(EngineHost.FindLive(type)).ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in EngineHost.FindLive(typeof(T)))
            {
                found.Add((T)o);
            }
            return found.ToArray();
        }

        #endregion
    }
}
