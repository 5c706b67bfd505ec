// Stand-in for the Unity engine (UnityEngine.Events.UnityEvent<T0>): an event with one argument.
using System;

namespace UnityEngine.Events
{
    /// <summary>
    /// RemoveListener drops only the last matching listener in this stub; Unity removes every
    /// match.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in Listeners())
            {
                ((UnityAction<T0>)listener)(arg0);
            }
        }
    }
}
