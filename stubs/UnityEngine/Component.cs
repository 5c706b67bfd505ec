// Stand-in for the Unity engine (UnityEngine.Component): headless; belongs to one GameObject and forwards
// lookups to it. Engine parts written on top override the internal lifecycle hooks below.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectValue;

        /// <summary>
        /// Unity throws MissingReferenceException when gameObject or transform is read on a
        /// destroyed component. Here DestroyNow never clears gameObjectValue, so both go on
        /// returning the former owner after destruction.
        /// </summary>
        public GameObject gameObject
        {
            get { return gameObjectValue; }
        }

        public Transform transform
        {
            get { return gameObjectValue.transform; }
        }

        public string tag
        {
            get { return gameObjectValue.tag; }
            set { gameObjectValue.tag = value; }
        }

        internal override string GetName()
        {
            return gameObjectValue != null ? gameObjectValue.name : base.GetName();
        }

        internal override void SetName(string value)
        {
            if (gameObjectValue != null)
            {
                gameObjectValue.name = value;
            }
            else
            {
                base.SetName(value);
            }
        }

        public bool CompareTag(string tag)
        {
            return gameObjectValue.CompareTag(tag);
        }

        #region Lifecycle hooks

        /// <summary>The GameObject became live (active in the scene hierarchy).</summary>
        internal virtual void EngineActivate()
        {
        }

        /// <summary>The GameObject stopped being live (deactivated, or destroyed).</summary>
        internal virtual void EngineDeactivate()
        {
        }

        internal override void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }
            if (this is Transform && !gameObjectValue.destroyed)
            {
                Debug.LogError("Can't destroy Transform component of '" + gameObjectValue.name + "'.");
                return;
            }
            EngineDestroy();
            gameObjectValue.components.Remove(this);
            destroyed = true;
        }

        /// <summary>The component is being destroyed (its deactivation messages are sent here).</summary>
        internal virtual void EngineDestroy()
        {
        }

        #endregion

        #region Component lookup

        public T GetComponent<T>()
        {
            return gameObjectValue.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return gameObjectValue.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return gameObjectValue.GetComponents<T>();
        }

        public void GetComponents<T>(List<T> results)
        {
            gameObjectValue.GetComponents(results);
        }

        public Component[] GetComponents(Type type)
        {
            return gameObjectValue.GetComponents(type);
        }

        public T GetComponentInChildren<T>()
        {
            return gameObjectValue.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return gameObjectValue.GetComponentInChildren<T>(includeInactive);
        }

        public Component GetComponentInChildren(Type type)
        {
            return gameObjectValue.GetComponentInChildren(type);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObjectValue.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObjectValue.GetComponentsInChildren<T>(includeInactive);
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            gameObjectValue.GetComponentsInChildren(results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            gameObjectValue.GetComponentsInChildren(includeInactive, results);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return gameObjectValue.GetComponentsInChildren(type, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObjectValue.GetComponentInParent<T>();
        }

        public Component GetComponentInParent(Type type)
        {
            return gameObjectValue.GetComponentInParent(type);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return gameObjectValue.GetComponentsInParent<T>(includeInactive);
        }

        #endregion
    }
}
