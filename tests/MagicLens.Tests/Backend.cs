using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using MagicLens.Host;
using MagicLens.Server;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MagicLens.Tests
{
    // The backend replacement started in-process on a free loopback port over a copy of its example data, and the
    // host started as a user runs it, its content's serviceLocation pointed at it.
    internal sealed class Backend : IDisposable
    {
        /// <summary>
        /// Each backend gets its own temporary copy. Data the server changes then never reaches
        /// another test, and Dispose deletes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ml-backend-" + Guid.NewGuid().ToString("N"));
        private readonly StringWriter log = new StringWriter();

        public Backend()
        {
            Copy(Path.Combine(AppContext.BaseDirectory, "example-data"), folder);
            // Port 0 asks for a free port. The real address is read back through BaseUrl.
            Server = BackendServer.Start(folder, 0, log);
        }

        public BackendServer Server { get; }

        public string DataFolder
        {
            get { return folder; }
        }

        /// <summary>The requests answered so far, one "METHOD /path status" a line.</summary>
        public string Log
        {
            get { lock (log) { return log.ToString(); } }
        }

        /// <summary>The host with the login options, on content whose serviceLocation is this server; the
        /// project settings' text may be changed further.</summary>
        public HostSession Start(MagicLensScene.Options options, Func<string, string> settings = null)
        {
            options.UseLoginService = true;
            return new HostSession(options, content =>
            {
                string file = Path.Combine(content, "project-settings.json");
                // The example settings name a fixed local address, which is swapped for this
                // server's. The caller's change runs after the swap, so it sees the real address.
                string text = File.ReadAllText(file).Replace("http://127.0.0.1:5080", Server.BaseUrl);
                File.WriteAllText(file, settings == null ? text : settings(text));
            });
        }

        /// <summary>The options of a start that logs in automatically with these credentials.</summary>
        public static MagicLensScene.Options AutoLogin(string user, string password = "secret")
        {
            return new MagicLensScene.Options { AutoLogin = true, AutoLoginUser = user, AutoLoginPassword = password };
        }

        /// <summary>A token the server gives the user (password "secret"), as the Azure login page returns it.</summary>
        public string Token(string user)
        {
            // The server expects the SHA-512 of the password as lowercase hex, not the password
            // itself.
            string hash = Convert.ToHexString(SHA512.HashData(Encoding.UTF8.GetBytes("secret"))).ToLowerInvariant();
            using (HttpClient client = new HttpClient())
            {
                string body = "{\"userId\":\"" + user + "\",\"password\":\"" + hash + "\",\"deviceId\":\"web\"}";
                string reply = client.PostAsync(Server.BaseUrl + "/authentication/token", new StringContent(body)).Result.Content.ReadAsStringAsync().Result;
                return (string)JsonNode.Parse(reply)["token"];
            }
        }

        public void Dispose()
        {
            // The server stops first because it serves from the folder being deleted.
            Server.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>Lets the app run (its requests take real time) until the screen shows the text, at most 20 s;
        /// gives the last screen.</summary>
        public static string WaitFor(HostSession host, string text)
        {
            string screen = null;
            // The screen is kept inside the condition, so the last one is returned even on a
            // timeout. Callers must check it themselves.
            RunUntil(host, () => (screen = host.Type("screen")).Contains(text));
            return screen;
        }

        /// <summary>Runs frames until the condition holds (real time passes for the requests), at most 20 s.</summary>
        public static void RunUntil(HostSession host, Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // After 20 s this returns quietly. The caller's assertion is what fails.
            while (!condition() && watch.Elapsed.TotalSeconds < 20)
            {
                host.Type("wait 0.05");
                // "wait" only moves the frame clock forward. The sleep gives the request threads
                // real time.
                Thread.Sleep(10);
            }
        }

        /// <summary>Lets the app run until its main menu shows and has faded in.</summary>
        public static void WaitForMainMenu(HostSession host)
        {
            WaitFor(host, "MainMenuCanvas");
            WaitForInput(host);
        }

        /// <summary>Lets the app run until the shown layer has faded in: the layer stack takes no input while a layer
        /// fades (EventSystem.current is none then).</summary>
        public static void WaitForInput(HostSession host)
        {
            host.Type("wait 0.1");
            // At most 100 steps of 0.05, which is 5 s of frame time.
            for (int i = 0; i < 100 && EventSystem.current == null; i++)
            {
                host.Type("wait 0.05");
            }
        }

        /// <summary>Once the shown layer has faded in, opens the ML menu and taps its last item (switch user).</summary>
        public static void TapSwitchUser(HostSession host)
        {
            const string item = "HierarchicalMenu(Clone)/Panel/Scroll/Items/Mask/Content/Item(Clone)";
            WaitForInput(host);
            host.Type("tap UICanvas/Header/Buttons/MagicLensMenu");
            host.Type("wait 1");
            // Items count from 1, so the number of item lines on screen is the index of the last
            // item. With 5 items, #5 is tapped.
            int items = host.Type("screen").Split('\n').Count(line => line.Contains(item));
            host.Type("tap UICanvas/Header/Buttons/MagicLensMenu/" + item + "#" + items);
        }

        /// <summary>Starts the host again on the same content and data, as a user starts the app again.</summary>
        public static void Restart(HostSession host, MagicLensScene.Options options)
        {
            // A clean engine on the same content and data folders, with no cache folder and a
            // 2048×1536 screen at 264 dpi, as a fresh start sees it.
            EngineHost.Reset();
            EngineHost.SetDataPaths(host.Content, host.Data, null);
            EngineHost.SetScreen(2048, 1536, 264f);
            MagicLensScene.Load(options);
            Host.Program.RunStartUp();
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // The relative layout is kept. File.Copy throws on an existing file, which cannot
                // happen in a fresh folder.
                string target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }
    }
}
