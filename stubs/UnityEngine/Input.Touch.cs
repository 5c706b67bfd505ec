// Stand-in for the Unity engine (UnityEngine.Input, touches): the fingers of the current frame, set by the host's
// gestures (EngineHost.Tap, Drag, Pinch...) at the start of each frame.
namespace UnityEngine
{
    public static partial class Input
    {
        private static Touch[] frameTouches = new Touch[0];

        public static int touchCount
        {
            get { return frameTouches.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])frameTouches.Clone(); }
        }

        public static Touch GetTouch(int index)
        {
            return frameTouches[index];
        }

        internal static void SetTouches(Touch[] current)
        {
            frameTouches = current;
        }
    }
}
