// Stand-in for the Unity engine (UnityEngine.GL): headless; the immediate-mode matrices draw nothing, so pushing,
// loading and popping them keeps no state.
namespace UnityEngine
{
    public static class GL
    {
        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
        }
    }
}
