// Stand-in for the Unity engine (UnityEngine.WaitForSeconds): resumes a coroutine after scaled time (Time.time).
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
