/*
 * Parses the command-line options, sets the engine host's data paths, platform and screen, then
 * loads the scene either directly or through a download splash, and runs frames until start-up
 * settles. After that, a loop steps frames at a fixed rate. Between frames it runs lines that a
 * background thread reads from standard input. Run sends each line to a gesture, a widget choice,
 * web view or tracker input, a wait or a screen dump; most commands run a few frames so the app
 * reacts before the reply. Replies go to the writer saved in `output`, while Console.Out is
 * redirected so the app's own output stays apart. Resolve and Pick turn paths into objects; paths
 * start at a scene root or a root canvas, the same form the screen dump prints.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Kender.uGUI;
using Lorsavo.MagicLens.Core.UI.WebView;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Tracker;
using Lorsavo.MagicLens.MLC;
using UnityEngine;
using UnityEngine.UI;

namespace MagicLens.Host
{
    /// <summary>
    /// The start: does Unity's part for the MagicLens scene. It sets the data paths and the screen, loads the scene,
    /// runs the player loop and turns typed lines into touches, keys and screen dumps. The app's own output (its log,
    /// what the engine stand-in prints) goes to stderr or a log file; the replies to typed lines go to stdout.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Number of frames over which drag and pinch spread their movement.
        /// </summary>
        private const int GestureFrames = 10;
        /// <summary>
        /// Upper limit for both the start-up run (converted to frames) and the splash wait
        /// (wall-clock time).
        /// </summary>
        private const float StartUpSeconds = 10f;

        /// <summary>
        /// Printed to stderr, followed by exit code 2, when an option is unknown, lacks its value
        /// or does not parse.
        /// </summary>
        private const string Usage =
@"usage: dotnet run --project host -- [options]
  --content <dir>       content folder (Application.streamingAssetsPath; default: the shipped StreamingAssets)
  --data <dir>          persistent data folder (Application.persistentDataPath; default: a temp folder)
  --config <id>         MLC config resource id (default mlc_config.xml)
  --login               use the login service (MagicLensSetup.useLoginService)
  --azure-login         with --login: log in through Azure (useAzureLogin)
  --auto-login <user> <password>   with --login: log in automatically with these credentials (autoLogin)
  --platform <name>     the player's platform (Application.platform, e.g. Android; default WindowsPlayer)
  --download-splash <url>  start with the content download splash (MagicLensDownload) on the content zip at url
  --screen <w>x<h>      screen size in pixels (default 2048x1536)
  --dpi <dpi>           screen dots per inch (default 264)
  --fps <n>             frames per second of the player loop; 0 runs frames as fast as possible (default 60)
  --log <file>          write the app's log to this file instead of stderr";

        /// <summary>
        /// Printed for any unknown command, including "help", because unmatched words fall out of
        /// the switch in Run.
        /// </summary>
        private const string Help =
@"commands:
  tap <path>              tap the object (path as 'screen' prints it, or from a scene root; name#2 = 2nd of that name)
  tap <path> <x> <y>      tap at a point of the object's rectangle (0 0 bottom left, 1 1 top right)
  doubletap <path>        two taps
  drag <path> <dx> <dy>   drag from the object by dx, dy pixels
  pinch <path> <factor>   pinch on the object (factor < 1 closes the fingers, > 1 opens them)
  type <path> <text>      type the text into the object's input field (the rest of the line; editing then ends)
  pick <path> <text>      choose the item with that text in the combo box or dropdown
  webmessage <message>    the open web view's page sends the message (uniwebview://<path>?<args>)
  webresult <text>        a script evaluated in the open web view's page returns the text
  webclose                the user closes the open web view
  resize <w>x<h>          change the screen size
  key <KeyCode>           press and release a key (e.g. Escape)
  target find <name> [x y z]   the AR tracker finds the target, the camera at x y z (default 0 0 -2) looking at it
  target lose <name>      the AR tracker loses the target
  wait <seconds>          run frames for that long
  resume                  the user comes back to the app (after the document viewer was in front of it)
  screen                  print what the screen shows (layer stack top first)
  quit                    end the host";

        /// <summary>
        /// The process's real stdout, kept apart from Console.Out, which Main redirects to the
        /// app's log; every reply and screen dump is written here.
        /// </summary>
        internal static TextWriter output;

        public static int Main(string[] args)
        {
            // Must be captured before Console.SetOut below; otherwise replies would end up in the
            // log.
            output = Console.Out;
            MagicLensScene.Options options = new MagicLensScene.Options();
            int fps = 60;
            int width = 2048, height = 1536;
            float dpi = 264f;
            string content = null, data = null, log = null, splash = null;
            try
            {
                // Each option that takes a value consumes it with ++i, so a missing value throws
                // IndexOutOfRangeException and reaches the usage handler below.
                for (int i = 0; i < args.Length; i++)
                {
                    switch (args[i])
                    {
                        case "--content": content = Path.GetFullPath(args[++i]); break;
                        case "--data": data = Path.GetFullPath(args[++i]); break;
                        case "--config": options.ConfigResourceId = args[++i]; break;
                        case "--login": options.UseLoginService = true; break;
                        case "--azure-login": options.UseAzureLogin = true; break;
                        case "--auto-login":
                            options.AutoLogin = true;
                            options.AutoLoginUser = args[++i];
                            options.AutoLoginPassword = args[++i];
                            break;
                        case "--screen":
                            // "--screen 1024x768" gives ["1024", "768"]; a value without 'x' makes
                            // size[1] throw, which also prints the usage.
                            string[] size = args[++i].Split('x');
                            width = int.Parse(size[0], CultureInfo.InvariantCulture);
                            height = int.Parse(size[1], CultureInfo.InvariantCulture);
                            break;
                        // The platform name is matched ignoring case ("android" works); an unknown
                        // name throws ArgumentException.
                        case "--platform": EngineHost.SetPlatform((RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[++i], true)); break;
                        case "--download-splash": splash = args[++i]; break;
                        case "--dpi": dpi = float.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        case "--fps": fps = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                        case "--log": log = args[++i]; break;
                        default: throw new ArgumentException(args[i]);
                    }
                }
            }
            catch (Exception e) when (e is ArgumentException || e is IndexOutOfRangeException || e is FormatException)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            // From here on, anything the app writes with Console goes to the log file (flushed on
            // each write) or to stderr, never to stdout.
            Console.SetOut(log != null ? new StreamWriter(log) { AutoFlush = true } : Console.Error);
            EngineHost.SetDataPaths(content, data, null);
            EngineHost.SetScreen(width, height, dpi);
            // Scene loads that the app requests later are served only for the scene's own name,
            // which reloads it with the same options; any other name gets just a reply.
            EngineHost.SceneLoadRequested += name =>
            {
                if (name == MagicLensScene.Name)
                {
                    MagicLensScene.Load(options);
                }
                else
                {
                    Reply("scene '" + name + "' is not part of this host");
                }
            };
            // With a splash, the splash itself loads the scene, so RunSplash waits for it before
            // running the start-up.
            if (splash == null)
            {
                MagicLensScene.Load(options);
                RunStartUp();
            }
            else
            {
                MagicLensScene.LoadDownloadSplash(splash);
                RunSplash();
            }
            Reply("ready (type 'help' for commands)");

            // ReadLine blocks, so it runs on its own thread and frames keep running while no input
            // comes. Because the thread is a background thread, it does not keep the process
            // alive, and CompleteAdding at end of input lets the loop see IsCompleted.
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            // At 60 fps each frame is about 16.7 ms; with 0 the frame time is zero, so the wait
            // below is never positive and frames run back to back.
            TimeSpan frameTime = TimeSpan.FromSeconds(fps > 0 ? 1.0 / fps : 0);
            DateTime next = DateTime.UtcNow;
            while (!EngineHost.QuitRequested)
            {
                string line;
                // Every line queued so far runs before the next frame; a quit command or a quit
                // the app requests during a command ends the host at once.
                while (lines.TryTake(out line))
                {
                    if (!Run(line.Trim()) || EngineHost.QuitRequested)
                    {
                        return 0;
                    }
                }
                // True only after end of input and once the queue is empty, so lines typed before
                // the end still run.
                if (lines.IsCompleted)
                {
                    // the end of input ends the app as the user would
                    EngineHost.Quit();
                    return 0;
                }
                EngineHost.Step();
                // The deadline advances by whole frame steps from the start time, so the frame
                // rate stays tied to the wall clock instead of drifting with each step's own
                // length.
                next += frameTime;
                TimeSpan wait = next - DateTime.UtcNow;
                if (wait > TimeSpan.Zero)
                {
                    // Sleeps for the rest of the frame but wakes as soon as a line arrives, so a
                    // command runs without waiting out the frame; a failed TryTake leaves line
                    // null.
                    lines.TryTake(out line, wait);
                    if (line != null && (!Run(line.Trim()) || EngineHost.QuitRequested))
                    {
                        return 0;
                    }
                }
                else
                {
                    // When a frame ran late, the deadline restarts from now, so the loop does not
                    // try to catch up with a burst of frames.
                    next = DateTime.UtcNow;
                }
            }
            // Reached only when the app itself asked to quit during a frame.
            Reply("the app quit");
            return 0;
        }

        /// <summary>Runs frames until the start-up has shown its first layer (the main menu) and its transition
        /// has ended, or until the start-up waits for something else (login, no content) for some seconds.</summary>
        internal static void RunStartUp()
        {
            // Set by the handler when any layer's fade-in ends; the lambda captures this local.
            bool shown = false;
            LayerStackManager manager = UnityEngine.Object.FindObjectOfType<LayerStackManager>();
            EventHandler<Lorsavo.MagicLens.Core.MLLayerStack.MLLayerStack.LayerStackArgs> handler = (sender, e) => shown = true;
            manager.LayerStack.LayerFadeInEndEvent += handler;
            // The frame limit is StartUpSeconds divided by the frame duration, rounded up; at 1/60
            // s per frame that is 600 frames.
            EngineHost.RunUntil(() => shown || EngineHost.QuitRequested, Mathf.CeilToInt(StartUpSeconds / EngineHost.FrameDuration));
            // Unsubscribed so later fades no longer write to this method's captured flag.
            manager.LayerStack.LayerFadeInEndEvent -= handler;
        }

        /// <summary>Runs frames until the splash has loaded the MagicLens scene (at most the start-up time, as the
        /// download takes real time), then the scene's start-up.</summary>
        internal static void RunSplash()
        {
            // The limit is wall-clock time because the download runs in real time, not in frames;
            // the 1 ms sleep lets it progress between steps.
            DateTime end = DateTime.UtcNow.AddSeconds(StartUpSeconds);
            while (UnityEngine.Object.FindObjectOfType<LayerStackManager>() == null && !EngineHost.QuitRequested && DateTime.UtcNow < end)
            {
                EngineHost.Step();
                Thread.Sleep(1);
            }
            // If the scene never appeared within the limit, start-up is skipped and the loop runs
            // with whatever the splash shows.
            if (UnityEngine.Object.FindObjectOfType<LayerStackManager>() != null)
            {
                RunStartUp();
            }
        }

        /// <summary>Runs one typed line; false ends the host.</summary>
        internal static bool Run(string line)
        {
            // A null separator splits on any whitespace; an empty or blank line returns true with
            // no reply.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return true;
            }
            try
            {
                switch (words[0])
                {
                    // Four words whose last two parse as numbers give a tap at that point ("tap
                    // Canvas/OK 0.5 0.5"); otherwise the whole rest of the line is the path, so
                    // "tap My Button" taps the object named "My Button".
                    case "tap":
                        float x, y;
                        return words.Length == 4 && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                            && float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                            ? Gesture(words, 4, target => EngineHost.Tap(target, new Vector2(x, y)))
                            : Gesture(new[] { words[0], Rest(line, 1) }, 2, target => EngineHost.Tap(target));
                    case "doubletap":
                        return Gesture(new[] { words[0], Rest(line, 1) }, 2, target => EngineHost.DoubleTap(target));
                    case "type":
                        // The path is a single word here; the text is everything after it with
                        // inner spacing kept, and a missing path throws IndexOutOfRangeException
                        // and becomes "bad arguments".
                        return Gesture(new[] { words[0], words[1] }, 2, target => EngineHost.EnterText(target, Rest(line, 2)));
                    case "pick":
                        // An unresolved path gives null, for which Choose replies that there is no
                        // combo box or dropdown.
                        Reply(Choose(Resolve(words[1]), Rest(line, 2)));
                        return true;
                    case "webmessage":
                        return WebInput(view => view.ReceiveMessage(Rest(line, 1)));
                    case "webresult":
                        return WebInput(view => view.ReceiveScriptResult(Rest(line, 1)));
                    case "webclose":
                        return WebInput(view => view.ReceiveClose());
                    case "resize":
                        // Only the size changes; the current dpi is kept, and two frames let the
                        // layout react before the reply.
                        string[] size = words[1].Split('x');
                        EngineHost.SetScreen(int.Parse(size[0], CultureInfo.InvariantCulture), int.Parse(size[1], CultureInfo.InvariantCulture), Screen.dpi);
                        EngineHost.RunFrames(2);
                        Reply("ok");
                        return true;
                    case "drag":
                        return Gesture(words, 4, target => EngineHost.Drag(target, new Vector2(Number(words[2]), Number(words[3])), GestureFrames));
                    case "pinch":
                        return Gesture(words, 3, target => EngineHost.Pinch(target, Number(words[2]), GestureFrames));
                    case "key":
                        // Key names are matched ignoring case, so "escape" is accepted.
                        EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                        EngineHost.RunFrames(2);
                        Reply("ok");
                        return true;
                    case "target":
                        return Target(words);
                    case "wait":
                        EngineHost.RunFor(Number(words[1]));
                        Reply("ok");
                        return true;
                    case "screen":
                        // The screen dump, the choice lines and the web view's URL are printed in
                        // that order, and a lone "." marks the end of the output.
                        output.Write(EngineHost.DumpScreen());
                        WriteChoices();
                        WebViewBehaviour webView = OpenWebView();
                        if (webView != null)
                        {
                            output.WriteLine("WebView " + webView.Url);
                        }
                        Reply(".");
                        return true;
                    case "resume":
                        EngineHost.Pause(false);
                        Reply("ok");
                        return true;
                    case "quit":
                        // Returning false makes Main return 0 right away.
                        EngineHost.Quit();
                        return false;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is ArgumentException)
            {
                Reply("bad arguments: " + line);
                return true;
            }
            Reply(Help);
            return true;
        }

        /// <summary>The line without its first words.</summary>
        private static string Rest(string line, int words)
        {
            // Each pass cuts the text up to the next space or tab and the blanks after it;
            // Rest("type Box  hi  there", 2) gives "hi  there", and with fewer words than asked it
            // gives "".
            string rest = line.Trim();
            for (int i = 0; i < words; i++)
            {
                int space = rest.IndexOfAny(new[] { ' ', '\t' });
                rest = space < 0 ? "" : rest.Substring(space).TrimStart();
            }
            return rest;
        }

        /// <summary>The items of the object's combo box or dropdown (null without one), and the chosen one's index.</summary>
        private static List<string> Items(GameObject target, out int chosen)
        {
            // When an object has both, the combo box wins; with neither, chosen is -1 and the list
            // is null.
            ComboBox comboBox = target == null ? null : target.GetComponent<ComboBox>();
            Dropdown dropdown = target == null ? null : target.GetComponent<Dropdown>();
            chosen = comboBox != null ? comboBox.SelectedIndex : dropdown != null ? dropdown.value : -1;
            return comboBox != null ? new List<ComboBoxItem>(comboBox.Items).ConvertAll(item => item.Caption)
                : dropdown != null ? dropdown.options.ConvertAll(option => option.text) : null;
        }

        /// <summary>Lists the combo boxes and dropdowns on the shown canvases (the display dump draws neither): path as
        /// 'screen' prints it, the chosen item and the items.</summary>
        private static void WriteChoices()
        {
            // Only enabled root canvases that the camera shows are listed, the same set Resolve
            // accepts as path starts.
            foreach (Canvas canvas in UnityEngine.Object.FindObjectsOfType<Canvas>())
            {
                if (!canvas.isRootCanvas || !canvas.enabled || !EngineHost.CameraShows(canvas))
                {
                    continue;
                }
                // GetComponentsInChildren includes only active objects, so hidden combo boxes are
                // not listed.
                foreach (Transform box in canvas.GetComponentsInChildren<Transform>())
                {
                    int chosen;
                    List<string> items = Items(box.gameObject, out chosen);
                    if (items != null)
                    {
                        string path = box.name;
                        // Builds the path by walking up to the canvas, giving "Canvas/Panel/Box",
                        // which Resolve accepts from that root canvas.
                        for (Transform parent = box.parent; parent != canvas.transform; parent = parent.parent)
                        {
                            path = parent.name + "/" + path;
                        }
                        // A chosen index outside the list, such as -1, prints as empty quotes.
                        output.WriteLine("Choice " + canvas.name + "/" + path + " \"" + (chosen >= 0 && chosen < items.Count ? items[chosen] : "")
                            + "\" (items: " + string.Join(", ", items) + ")");
                    }
                }
            }
        }

        /// <summary>Chooses the item with the text in the combo box or dropdown of the object.</summary>
        private static string Choose(GameObject target, string text)
        {
            int chosen;
            List<string> items = Items(target, out chosen);
            if (items == null)
            {
                return "no combo box or dropdown there";
            }
            // The match is exact and case-sensitive; with duplicate captions, the first one is
            // chosen.
            int index = items.IndexOf(text);
            if (index < 0)
            {
                return "no item '" + text + "' (items: " + string.Join(", ", items) + ")";
            }
            ComboBox comboBox = target.GetComponent<ComboBox>();
            if (comboBox != null)
            {
                comboBox.SelectedIndex = index;
            }
            else
            {
                target.GetComponent<Dropdown>().value = index;
            }
            // One frame lets the widget's change handlers run before the reply.
            EngineHost.RunFrames(1);
            return "ok";
        }

        /// <summary>The web view that shows or loads a page, or null.</summary>
        private static WebViewBehaviour OpenWebView()
        {
            // The first web view that has a URL, in the order FindObjectsOfType returns them.
            return Array.Find(UnityEngine.Object.FindObjectsOfType<WebViewBehaviour>(), view => view.Url != null);
        }

        /// <summary>What the open web view's page or user does; the app's handlers run as in a frame.</summary>
        private static bool WebInput(Action<WebViewBehaviour> input)
        {
            WebViewBehaviour view = OpenWebView();
            if (view == null)
            {
                Reply("no web view is open");
                return true;
            }
            // An exception from the app's handler is written to the app's log rather than ending
            // the host, and the reply is still "ok".
            try
            {
                input(view);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            EngineHost.RunFrames(2);
            Reply("ok");
            return true;
        }

        /// <summary>Tracker input: the stand-in tracking device finds (camera pose in target space) or loses a target.</summary>
        private static bool Target(string[] words)
        {
            // Accepts "target find Name", "target find Name x y z" or "target lose Name"; any
            // other form throws ArgumentException, which Run turns into "bad arguments".
            TrackingDevice device = ((MetaTracker)IoCContainer.Instance.Resolve<ITracker>()).Device;
            if (words[1] == "find" && (words.Length == 3 || words.Length == 6))
            {
                Vector3 position = words.Length == 6 ? new Vector3(Number(words[3]), Number(words[4]), Number(words[5])) : new Vector3(0f, 0f, -2f);
                // LookRotation(-position) points the camera at the target's origin; for the
                // default (0, 0, -2) the forward direction is (0, 0, 2), the identity rotation.
                device.FindTarget(words[2], position, Quaternion.LookRotation(-position));
            }
            else if (words[1] == "lose" && words.Length == 3)
            {
                device.LoseTarget(words[2]);
            }
            else
            {
                throw new ArgumentException();
            }
            EngineHost.RunFrames(2);
            Reply("ok");
            return true;
        }

        private static float Number(string text)
        {
            // Invariant culture makes "0.5" parse whatever the system locale; a bad number throws
            // FormatException, which Run reports.
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        /// <summary>A gesture on the object the path names; its path segments may pick the n-th of several
        /// siblings of the same name ("Button#2").</summary>
        private static bool Gesture(string[] words, int count, Func<GameObject, bool> gesture)
        {
            // A wrong word count throws, so Run replies "bad arguments"; the gesture's own bool
            // result is not used.
            if (words.Length != count)
            {
                throw new ArgumentException();
            }
            GameObject target = Resolve(words[1]);
            if (target == null)
            {
                Reply("no active object at " + words[1]);
                return true;
            }
            gesture(target);
            Reply("ok");
            return true;
        }

        /// <summary>The active object at a path from a scene root, or from a root canvas as 'screen' prints it (a canvas
        /// whose camera does not show it is not counted).</summary>
        private static GameObject Resolve(string path)
        {
            // Leading and trailing slashes are ignored. The first segment is matched among the
            // active scene roots and the shown root canvases nested under them; each later segment
            // is matched only among the children of the first match so far.
            string[] parts = path.Trim('/').Split('/');
            List<Transform> starts = new List<Transform>();
            foreach (GameObject root in EngineHost.RootObjects)
            {
                if (root.activeInHierarchy)
                {
                    starts.Add(root.transform);
                    foreach (Canvas canvas in root.GetComponentsInChildren<Canvas>())
                    {
                        if (canvas.isRootCanvas && canvas.gameObject != root && EngineHost.CameraShows(canvas))
                        {
                            starts.Add(canvas.transform);
                        }
                    }
                }
            }
            // Starts are listed root by root, each root followed by its nested canvases, so "#n"
            // on the first segment counts in that order.
            List<Transform> matches = Pick(starts, parts[0]);
            for (int i = 1; i < parts.Length && matches.Count > 0; i++)
            {
                List<Transform> children = new List<Transform>();
                foreach (Transform child in matches[0])
                {
                    children.Add(child);
                }
                matches = Pick(children, parts[i]);
            }
            // A path whose last object is inactive resolves to null, which the callers report as
            // no object.
            return matches.Count > 0 && matches[0].gameObject.activeInHierarchy ? matches[0].gameObject : null;
        }

        /// <summary>The active transforms named as the segment says ("name", or "name#n" for the n-th of them).</summary>
        private static List<Transform> Pick(List<Transform> candidates, string segment)
        {
            // "Button#2" means the second active object named "Button". A '#' at position 0, or a
            // non-numeric suffix such as "Button#x", keeps the whole segment as a literal name.
            int index = 1;
            int hash = segment.LastIndexOf('#');
            if (hash > 0 && int.TryParse(segment.Substring(hash + 1), out index))
            {
                segment = segment.Substring(0, hash);
            }
            else
            {
                // A failed TryParse sets index to 0, so it is reset to the default first match.
                index = 1;
            }
            List<Transform> named = candidates.FindAll(t => t.name == segment && t.gameObject.activeInHierarchy);
            // An index of 0 or one beyond the number of matches gives an empty list rather than
            // throwing.
            return index >= 1 && index <= named.Count ? named.GetRange(index - 1, 1) : new List<Transform>();
        }

        private static void Reply(string text)
        {
            // Flushing after each reply lets a process reading stdout see each reply at once.
            output.WriteLine(text);
            output.Flush();
        }
    }
}
