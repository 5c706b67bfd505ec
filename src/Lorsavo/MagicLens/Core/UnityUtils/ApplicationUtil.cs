// Stand-in for the OS document viewer behind ApplicationUtil.OpenDocument: opens nothing; keeps and prints the
// path of the document it was asked to show; as the viewer in front of the app, it pauses the app
// (OnApplicationPause(true)) until the user comes back (the host's 'resume').
using System;
using Lorsavo.MagicLens.Core.Repository;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    public static class ApplicationUtil
    {
        /// <summary>
        /// The path of the document last asked to be shown, or null.
        /// </summary>
        public static string LastOpenedDocument { get; private set; }

        /// <summary>
        /// Shows the document at the path in the device's document viewer; the viewer reports back to the game
        /// object of the given name.
        /// </summary>
        public static void OpenDocument(string path, IRepository repository, string callbackObjectName)
        {
            Console.WriteLine("[DocumentViewer] Open " + path);
            LastOpenedDocument = path;
            UnityEngine.EngineHost.Pause(true);
        }
    }
}
