// Stand-in for the Unity engine: the host-facing side of scenes, videos and the rendering types' blank
// placeholders (no Unity counterpart).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

#pragma warning disable CA2255 // a module initializer registers the blanks before any scene loads

namespace UnityEngine
{
    public static partial class EngineHost
    {
        private static readonly Dictionary<string, double> videoLengths = new Dictionary<string, double>();

        /// <summary>SceneManager.LoadScene was called: at the end of that frame the scene's objects (all but
        /// DontDestroyOnLoad ones) are destroyed, then this is raised with the scene name; the host loads that
        /// scene (LoadScene).</summary>
        public static event Action<string> SceneLoadRequested;

        internal static void RaiseSceneLoadRequested(string sceneName)
        {
            Action<string> handler = SceneLoadRequested;
            if (handler != null)
            {
                Call(() => handler(sceneName));
            }
        }

        /// <summary>Length in seconds of videos with no length set (video files are not decoded).</summary>
        public static double DefaultVideoLength { get; set; } = 10.0;

        /// <summary>Sets the length in seconds of the video at this url (as a VideoPlayer is given it).</summary>
        public static void SetVideoLength(string url, double seconds)
        {
            videoLengths[url] = seconds;
        }

        internal static double VideoLength(string url)
        {
            double seconds;
            return url != null && videoLengths.TryGetValue(url, out seconds) ? seconds : DefaultVideoLength;
        }

        [ModuleInitializer]
        internal static void RegisterRenderingBlanks()
        {
            RegisterBlank(typeof(Texture), () => new Texture2D(4, 4));
            RegisterBlank(typeof(Mesh), () => new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) });
        }
    }
}
