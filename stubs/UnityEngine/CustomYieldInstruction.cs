// Stand-in for the Unity engine (UnityEngine.CustomYieldInstruction): a coroutine waits while keepWaiting is
// true, checked once a frame after Update (it is run as a nested enumerator yielding null).
using System.Collections;

namespace UnityEngine
{
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }
}
