// Stand-in for the Unity engine (UnityEngine.SceneManagement.SceneManager): headless; LoadScene replaces the scene
// at the end of the frame: every root object not marked DontDestroyOnLoad is destroyed, then the host is handed
// the scene name (EngineHost.SceneLoadRequested) and loads that scene.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        private static readonly List<string> requested = new List<string>();

        static SceneManager()
        {
            EngineHost.FrameEnded += LoadRequested;
            EngineHost.Resetting += requested.Clear;
        }

        public static void LoadScene(string sceneName)
        {
            requested.Add(sceneName);
        }

        private static void LoadRequested()
        {
            foreach (string sceneName in requested.ToArray())
            {
                requested.Remove(sceneName);
                foreach (GameObject root in EngineHost.RootObjects)
                {
                    if (!root.dontDestroyOnLoad)
                    {
                        Object.DestroyImmediate(root);
                    }
                }
                EngineHost.RaiseSceneLoadRequested(sceneName);
            }
        }
    }
}
