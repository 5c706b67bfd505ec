// Stand-in for the Unity engine (UnityEngine.Events.UnityEventBase): runtime listeners only (no persistent ones);
// they are not copied by Instantiate, as in Unity. Invoke calls the listeners present when it starts.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> listeners = new List<Delegate>();

        internal void Add(Delegate listener)
        {
            listeners.Add(listener);
        }

        internal void Remove(Delegate listener)
        {
            int index = listeners.LastIndexOf(listener);
            if (index >= 0)
            {
                listeners.RemoveAt(index);
            }
        }

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        internal Delegate[] Listeners()
        {
            return listeners.ToArray();
        }
    }
}
