// Stand-in for the Unity engine: the host-facing part of the application services (paths, platform, version, screen,
// keys, what OpenURL and Quit were asked, quit and pause sent to the scripts), for the host program and tests.
namespace UnityEngine
{
    public static partial class EngineHost
    {
        private static bool quitSent;
        private static bool applicationPaused;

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

        /// <summary>The application quits (Application.Quit, or the user ends it): the scripts of active objects get
        /// OnApplicationQuit, once.</summary>
        public static void Quit()
        {
            if (!quitSent)
            {
                quitSent = true;
                SendToActiveScripts("OnApplicationQuit");
            }
        }

        /// <summary>The application goes to the background (another app, such as the document viewer, in front) or
        /// comes back: the scripts of active objects get OnApplicationPause(paused) when that changes.</summary>
        public static void Pause(bool paused)
        {
            if (paused != applicationPaused)
            {
                applicationPaused = paused;
                SendToActiveScripts("OnApplicationPause", paused);
            }
        }

        private static void SendToActiveScripts(string message, params object[] args)
        {
            foreach (Behaviour behaviour in behaviours.ToArray())
            {
                MonoBehaviour script = behaviour as MonoBehaviour;
                if (script != null && script.gameObject.activeInHierarchy)
                {
                    Call(() => script.SendEngineMessage(message, args));
                }
            }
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
            quitSent = false;
            applicationPaused = false;
            Application.ResetState();
            Screen.ResetState();
            Input.ResetKeys();
            PlayerPrefs.Unload();
        }
    }
}
