// Stand-in for the Unity engine (UnityEngine.AndroidJNI): headless, no Java VM; attaching and detaching a thread
// do nothing and report success (0), as on a player without one.
namespace UnityEngine
{
    public static class AndroidJNI
    {
        public static int AttachCurrentThread()
        {
            return 0;
        }

        public static int DetachCurrentThread()
        {
            return 0;
        }
    }
}
