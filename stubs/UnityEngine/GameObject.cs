// Stand-in for the Unity engine (UnityEngine.GameObject): headless; components, hierarchy activation cascade
// (Awake/OnEnable/OnDisable as objects become live in the scene), component lookup and Find.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private Transform transformComponent;
        private bool active = true;
        private bool live;

        /// <summary>True for objects outside the scene (blank assets the scene loader makes, copies being built);
        /// only read on root objects.</summary>
        internal bool detached;
        internal bool dontDestroyOnLoad;
        private bool destroying;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool detached)
        {
            this.name = name;
            this.detached = detached;
            transformComponent = new Transform();
            transformComponent.gameObjectValue = this;
            components.Add(transformComponent);
            if (!detached)
            {
                EngineHost.roots.Add(this);
                live = true;
            }
        }

        public Transform transform
        {
            get { return transformComponent; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        /// <summary>
        /// Any int is accepted here, unlike Unity, which rejects a layer outside the range 0 to 31
        /// with an error and leaves the object's layer unchanged.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string can be set in this stub, unlike Unity, which throws when the assigned tag is
        /// not one defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        #region Activation

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transformComponent.parentTransform == null || transformComponent.parentTransform.gameObject.activeInHierarchy); }
        }

        /// <summary>Active in the hierarchy and part of the scene: its behaviours receive messages.</summary>
        internal bool IsLive
        {
            get
            {
                Transform t = transformComponent;
                for (; t.parentTransform != null; t = t.parentTransform)
                {
                    if (!t.gameObject.active || t.gameObject.destroying)
                    {
                        return false;
                    }
                }
                return t.gameObject.active && !t.gameObject.destroying && !t.gameObject.detached;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            active = value;
            RefreshActive(this);
        }

        /// <summary>Sends the activation or deactivation messages down a hierarchy whose live state may have changed.</summary>
        internal static void RefreshActive(GameObject gameObject)
        {
            bool nowLive = gameObject.IsLive;
            if (nowLive == gameObject.live)
            {
                return;
            }
            gameObject.live = nowLive;
            foreach (Component component in gameObject.components.ToArray())
            {
                if (nowLive)
                {
                    component.EngineActivate();
                }
                else
                {
                    component.EngineDeactivate();
                }
            }
            foreach (Transform child in gameObject.transformComponent.children.ToArray())
            {
                RefreshActive(child.gameObject);
            }
        }

        /// <summary>Copies the object's own state for Instantiate (no messages).</summary>
        internal void CopyStateFrom(GameObject source)
        {
            active = source.active;
            layer = source.layer;
            tag = source.tag;
            hideFlags = source.hideFlags;
        }

        #endregion

        #region Components

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(RectTransform))
            {
                return transformComponent as RectTransform ?? ReplaceTransform(new RectTransform());
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                return transformComponent;
            }
            AddRequiredComponents(componentType);
            Component component = CreateComponent(componentType);
            if (IsLive)
            {
                component.EngineActivate();
            }
            return component;
        }

        /// <summary>Adds a component without messages or required components (copies, loader).</summary>
        internal Component CreateComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObjectValue = this;
            components.Add(component);
            if (component is Behaviour)
            {
                EngineHost.AddBehaviour((Behaviour)component);
            }
            return component;
        }

        private void AddRequiredComponents(Type componentType)
        {
            foreach (RequireComponent attribute in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { attribute.m_Type0, attribute.m_Type1, attribute.m_Type2 })
                {
                    if (required != null && GetComponent(required) == null)
                    {
                        AddComponent(required);
                    }
                }
            }
        }

        internal RectTransform ReplaceTransform(RectTransform replacement)
        {
            Transform old = transformComponent;
            replacement.gameObjectValue = this;
            replacement.parentTransform = old.parentTransform;
            if (old.parentTransform != null)
            {
                old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = replacement;
            }
            foreach (Transform child in old.children)
            {
                child.parentTransform = replacement;
                replacement.children.Add(child);
            }
            components[components.IndexOf(old)] = replacement;
            transformComponent = replacement;
            replacement.localPosition = old.localPosition;
            replacement.localRotation = old.localRotation;
            replacement.localScale = old.localScale;
            old.destroyed = true;
            return replacement;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component))
                {
                    return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> results = new List<T>();
            GetComponents(results);
            return results.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            Collect(results, false, true, false);
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> results = new List<Component>();
            CollectComponents(type, results, false, true, false);
            return results.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentInChildren(type, false);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            List<Component> results = new List<Component>();
            CollectComponents(type, results, true, includeInactive, false);
            return results.Count > 0 ? results[0] : null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> results = new List<T>();
            GetComponentsInChildren(includeInactive, results);
            return results.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(results, true, includeInactive, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> results = new List<Component>();
            CollectComponents(type, results, true, includeInactive, false);
            return results.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        public Component GetComponentInParent(Type type)
        {
            List<Component> results = new List<Component>();
            CollectComponents(type, results, false, false, true);
            return results.Count > 0 ? results[0] : null;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> results = new List<T>();
            Collect(results, false, includeInactive, true);
            return results.ToArray();
        }

        private void Collect<T>(List<T> results, bool children, bool includeInactive, bool parents)
        {
            List<Component> found = new List<Component>();
            CollectComponents(typeof(T), found, children, includeInactive, parents);
            foreach (Component component in found)
            {
                results.Add((T)(object)component);
            }
        }

        /// <summary>Components of a type on this object, then its children depth first or its parents upwards;
        /// objects inactive in the hierarchy are skipped unless includeInactive.</summary>
        private void CollectComponents(Type type, List<Component> results, bool children, bool includeInactive, bool parents)
        {
            if (includeInactive || activeInHierarchy)
            {
                foreach (Component component in components)
                {
                    if (type.IsInstanceOfType(component))
                    {
                        results.Add(component);
                    }
                }
            }
            if (children)
            {
                foreach (Transform child in transformComponent.children)
                {
                    child.gameObject.CollectComponents(type, results, true, includeInactive, false);
                }
            }
            if (parents && transformComponent.parentTransform != null)
            {
                transformComponent.parentTransform.gameObject.CollectComponents(type, results, false, includeInactive, true);
            }
        }

        #endregion

        #region Find

        /// <summary>An active object in the scene by name, or by path ("Parent/Child", "/Root/Child").</summary>
        public static GameObject Find(string name)
        {
            bool fromRoot = name.StartsWith("/");
            string[] path = name.TrimStart('/').Split('/');
            foreach (GameObject candidate in EngineHost.SceneObjects())
            {
                if (candidate.name != path[0] || !candidate.activeInHierarchy || (fromRoot && candidate.transform.parentTransform != null))
                {
                    continue;
                }
                Transform found = path.Length == 1 ? candidate.transform : candidate.transform.Find(name.TrimStart('/').Substring(path[0].Length + 1));
                if (found != null && found.gameObject.activeInHierarchy)
                {
                    return found.gameObject;
                }
            }
            return null;
        }

        #endregion

        #region Destroy

        internal override void DestroyNow()
        {
            if (destroyed || destroying)
            {
                return;
            }
            // The whole hierarchy gets OnDisable, then OnDestroy, then leaves its parent.
            destroying = true;
            RefreshActive(this);
            DestroyHierarchy();
            Transform parent = transformComponent.parentTransform;
            if (parent != null)
            {
                parent.children.Remove(transformComponent);
            }
            else
            {
                EngineHost.roots.Remove(this);
            }
        }

        private void DestroyHierarchy()
        {
            foreach (Component component in components.ToArray())
            {
                if (!(component is Transform))
                {
                    component.DestroyNow();
                }
            }
            foreach (Transform child in transformComponent.children.ToArray())
            {
                child.gameObject.DestroyHierarchy();
            }
            transformComponent.destroyed = true;
            destroyed = true;
        }

        #endregion
    }
}
