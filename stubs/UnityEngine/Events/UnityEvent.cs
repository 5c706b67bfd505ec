// Stand-in for the Unity engine (UnityEngine.Events.UnityEvent): an event without arguments.
using System;

namespace UnityEngine.Events
{
    /// <summary>
    /// RemoveListener drops only the last matching listener in this stub; Unity removes every
    /// match.
    /// </summary>
    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            Remove(call);
        }

        public void Invoke()
        {
            foreach (Delegate listener in Listeners())
            {
                ((UnityAction)listener)();
            }
        }
    }
}
