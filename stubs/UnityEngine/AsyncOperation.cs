// Stand-in for the Unity engine (UnityEngine.AsyncOperation): a coroutine yielding it resumes once isDone.
// Engine parts subclass it (web requests, asset bundles) and call Complete() or override isDone/progress.
namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private bool done;

        public virtual bool isDone
        {
            get { return done; }
        }

        public virtual float progress
        {
            get { return done ? 1f : 0f; }
        }

        internal void Complete()
        {
            done = true;
        }
    }
}
