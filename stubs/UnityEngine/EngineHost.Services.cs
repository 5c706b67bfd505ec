// Stand-in for the Unity engine: the host-facing part of the application services (paths, platform, version, screen,
// keys, what OpenURL and Quit were asked), for the host program and tests.
namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>What Application.OpenURL was last asked to open, or null.</summary>
        public static string LastOpenedUrl
        {
            get { return Application.LastOpenedUrl; }
        }

        /// <summary>Whether Application.Quit was called.</summary>
        public static bool QuitRequested
        {
            get { return Application.QuitRequested; }
        }

        /// <summary>Sets the Application paths; a null argument keeps the current one. PlayerPrefs are read again from the new persistent data path.</summary>
        public static void SetDataPaths(string streamingAssetsPath, string persistentDataPath, string temporaryCachePath, string dataPath = null)
        {
            Application.streamingAssetsPath = streamingAssetsPath ?? Application.streamingAssetsPath;
            Application.persistentDataPath = persistentDataPath ?? Application.persistentDataPath;
            Application.temporaryCachePath = temporaryCachePath ?? Application.temporaryCachePath;
            Application.dataPath = dataPath ?? Application.dataPath;
            PlayerPrefs.Unload();
        }

        public static void SetPlatform(RuntimePlatform platform)
        {
            Application.platform = platform;
        }

        public static void SetVersion(string version)
        {
            Application.version = version;
        }

        public static void SetScreen(int width, int height, float dpi)
        {
            Screen.width = width;
            Screen.height = height;
            Screen.dpi = dpi;
        }

        /// <summary>The key is down (Input.GetKeyDown) during the next frame and up (Input.GetKeyUp) during the one after.</summary>
        public static void PressKey(KeyCode key)
        {
            Input.PressKey(key);
        }

        /// <summary>Called by the player loop at the start of every frame.</summary>
        internal static void BeginFrameInput()
        {
            Input.BeginFrameKeys();
        }

        /// <summary>Called by Reset: application, screen and input state back to their defaults, PlayerPrefs read again.</summary>
        internal static void ResetServices()
        {
            Application.ResetState();
            Screen.ResetState();
            Input.ResetKeys();
            PlayerPrefs.Unload();
        }
    }
}
