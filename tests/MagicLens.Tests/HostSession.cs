using System;
using System.IO;
using MagicLens.Host;
using UnityEngine;

namespace MagicLens.Tests
{
    // The host as a user runs it: a copy of the shipped content (the test may change it first), the scene loaded,
    // the start-up run until the main menu, then typed lines and what the host replies.
    internal sealed class HostSession : IDisposable
    {
        /// <summary>
        /// A fresh folder per session, so repeated or parallel sessions never share content, data
        /// or cache. Dispose deletes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ml-host-" + Guid.NewGuid().ToString("N"));

        public HostSession(MagicLensScene.Options options = null, Action<string> prepareContent = null)
        {
            EngineHost.Reset();
            Content = Path.Combine(folder, "content");
            Data = Path.Combine(folder, "data");
            Copy(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"), Content);
            // Runs on the copy before the data paths are set and start-up reads the content. The
            // shipped StreamingAssets is never edited.
            prepareContent?.Invoke(Content);
            EngineHost.SetDataPaths(Content, Data, Path.Combine(folder, "cache"));
            // Landscape, 2048x1536. The orientation test expects this start.
            EngineHost.SetScreen(2048, 1536, 264f);
            MagicLensScene.Load(options ?? new MagicLensScene.Options());
            Program.RunStartUp();
        }

        /// <summary>The content folder (Application.streamingAssetsPath).</summary>
        public string Content { get; }

        /// <summary>The persistent data folder.</summary>
        public string Data { get; }

        /// <summary>Runs one typed line and gives what the host replied.</summary>
        public string Type(string line)
        {
            StringWriter reply = new StringWriter();
            // A new writer per line, so the reply holds only what this line printed.
            Program.output = reply;
            Program.Run(line);
            return reply.ToString();
        }

        public void Dispose()
        {
            EngineHost.Reset();
            // Deletes recursively. It throws if a file in the folder is still open.
            Directory.Delete(folder, true);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
            {
                // File.Copy without overwrite throws on an existing file. The target folder is
                // always new here.
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            }
            foreach (string directory in Directory.GetDirectories(from))
            {
                Copy(directory, Path.Combine(to, Path.GetFileName(directory)));
            }
        }
    }
}
