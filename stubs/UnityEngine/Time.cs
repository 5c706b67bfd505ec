// Stand-in for the Unity engine (UnityEngine.Time): the frame clock, advanced by the player loop
// (EngineHost.Step); realtimeSinceStartup is the unscaled frame clock, so runs are reproducible.
namespace UnityEngine
{
    public static class Time
    {
        private static float scale = 1f;

        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }
    }
}
