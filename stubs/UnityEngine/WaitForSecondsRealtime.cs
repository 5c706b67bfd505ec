// Stand-in for the Unity engine (UnityEngine.WaitForSecondsRealtime): waits unscaled time
// (Time.realtimeSinceStartup of the frame clock).
namespace UnityEngine
{
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        /// <summary>
        /// Unity's Reset override also clears this deadline; this stub has no Reset.
        /// </summary>
        private float waitUntilTime = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (waitUntilTime < 0f)
                {
                    waitUntilTime = Time.realtimeSinceStartup + waitTime;
                }
                bool wait = Time.realtimeSinceStartup < waitUntilTime;
                if (!wait)
                {
                    waitUntilTime = -1f;
                }
                return wait;
            }
        }
    }
}
