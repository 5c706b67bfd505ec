// Stand-in for the Unity engine (UnityEngine.Time): the frame clock, advanced by the player loop.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }
}
