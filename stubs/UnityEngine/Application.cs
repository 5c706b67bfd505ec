// Stand-in for the Unity engine (UnityEngine.Application): headless; paths, platform and version are set by the host
// (EngineHost), OpenURL and Quit are kept and printed, every Debug.Log* call reaches logMessageReceived.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        private static string persistentPath;
        private static string cachePath;

        static Application()
        {
            ResetState();
        }

        public static string dataPath { get; internal set; }

        public static string streamingAssetsPath { get; internal set; }

        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(persistentPath); return persistentPath; }
            internal set { persistentPath = value; }
        }

        public static string temporaryCachePath
        {
            get { Directory.CreateDirectory(cachePath); return cachePath; }
            internal set { cachePath = value; }
        }

        public static RuntimePlatform platform { get; internal set; }

        /// <summary>
        /// Always false in this stub, unlike Unity, which gives true while running inside the
        /// editor.
        /// </summary>
        public static bool isEditor { get { return false; } }

        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the editor outside play
        /// mode.
        /// </summary>
        public static bool isPlaying { get { return true; } }

        public static string version { get; internal set; }

        public static int targetFrameRate { get; set; }

        internal static string LastOpenedUrl { get; private set; }

        internal static bool QuitRequested { get; private set; }

        /// <summary>
        /// Nothing is opened in this stub; the URL is only printed and kept, unlike Unity, which
        /// hands it to the system.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("[Application] OpenURL " + url);
            LastOpenedUrl = url;
        }

        public static void Quit()
        {
            Console.WriteLine("[Application] Quit");
            QuitRequested = true;
            EngineHost.Quit();
        }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }

        // Defaults: the build output as data folder (content in its StreamingAssets), persistent data and cache in a
        // per-process temp folder; a desktop player.
        internal static void ResetState()
        {
            dataPath = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            streamingAssetsPath = Path.Combine(dataPath, "StreamingAssets");
            string temp = Path.Combine(Path.GetTempPath(), "MagicLens-" + Environment.ProcessId);
            persistentPath = Path.Combine(temp, "persistent");
            cachePath = Path.Combine(temp, "cache");
            platform = RuntimePlatform.WindowsPlayer;
            version = "1.0.0";
            targetFrameRate = -1;
            LastOpenedUrl = null;
            QuitRequested = false;
            logMessageReceived = null;
        }
    }
}
