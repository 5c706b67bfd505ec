// Stand-in for the Unity engine (UnityEngine.Screen): headless; size and dpi are set by the host (EngineHost.SetScreen),
// the rest is plain state. Default: a tablet in landscape.
namespace UnityEngine
{
    public static class Screen
    {
        static Screen()
        {
            ResetState();
        }

        public static int width { get; internal set; }

        public static int height { get; internal set; }

        public static float dpi { get; internal set; }

        public static ScreenOrientation orientation { get; set; }

        public static bool autorotateToLandscapeLeft { get; set; }

        public static bool autorotateToLandscapeRight { get; set; }

        public static bool autorotateToPortrait { get; set; }

        public static bool autorotateToPortraitUpsideDown { get; set; }

        public static int sleepTimeout { get; set; }

        internal static void ResetState()
        {
            width = 2048;
            height = 1536;
            dpi = 264f;
            orientation = ScreenOrientation.LandscapeLeft;
            autorotateToLandscapeLeft = true;
            autorotateToLandscapeRight = true;
            autorotateToPortrait = true;
            autorotateToPortraitUpsideDown = true;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }
}
