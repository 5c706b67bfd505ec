using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.UI.WebView;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.OnlineSync;
using Lorsavo.MagicLens.MLC.Settings;
using MagicLens.Host;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    // Session recording, meeting notes, the settings page with the session upload, online pose sync and the
    // live-stream toggle, as alice (who may record sessions) runs them against the backend replacement on the
    // shipped content.
    public class SessionTests
    {
        /// <summary>
        /// Positions in the ML menu, used as the "#n" suffix, when the content has the meeting data
        /// form.
        /// </summary>
        private const int SessionItem = 2, BrowserItem = 4, AnnotationItem = 5, NotesItem = 6, SettingsItem = 7;

        private static HostSession LoggedIn(Backend backend)
        {
            // Logs in as the user who may record sessions.
            HostSession host = backend.Start(Backend.AutoLogin("alice"));
            Backend.WaitFor(host, "Content update");
            // Postpones the content update, so the app reaches the main menu on the content it
            // has.
            host.Type("tap DeploymentService/UpdateScreen/Later");
            Backend.WaitForMainMenu(host);
            return host;
        }

        /// <summary>Opens the ML menu (unless its button shows it open) and taps the item; gives the screen then.</summary>
        private static string Item(HostSession host, int item)
        {
            // The inactive sprite means the menu is closed; tapping an open menu's button would
            // close it.
            if (host.Type("screen").Contains("MagicLensMenu [image: inactiveSprite]"))
            {
                host.Type("tap " + FileBrowserTests.Menu);
                host.Type("wait 1");
            }
            return FileBrowserTests.Then(host, "tap " + FileBrowserTests.MenuItem + "#" + item);
        }

        /// <summary>Saves the running session from the ML menu's save dialog; gives the saved package.</summary>
        private static string SaveSession(HostSession host)
        {
            Item(host, SessionItem);
            host.Type("tap UICanvas/SaveDialog/Save");
            host.Type("wait 1");
            // Single fails if the save wrote no package or more than one.
            return Directory.GetFiles(Path.Combine(host.Data, "browser", "sessions"), "*.mls").Single();
        }

        /// <summary>Opens the settings page and starts the upload of the local sessions, the server answering only after
        /// 3 s; gives the page.</summary>
        private static WebViewBehaviour StartSlowUpload(Backend backend, HostSession host)
        {
            WebViewBehaviour page = OpenSettings(host);
            // Set after the settings page opened, so only the upload is slowed; 3 s outlasts the
            // 0.5 s wait, so the upload is still running on return.
            backend.Server.Delay = 3000;
            host.Type("webmessage uniwebview://startUpload");
            host.Type("wait 0.5");
            return page;
        }

        /// <summary>Opens the settings page and lets it ask for its configuration and the local sessions.</summary>
        private static WebViewBehaviour OpenSettings(HostSession host)
        {
            string screen = Item(host, SettingsItem);
            Assert.Contains("WebView settings/index.html", screen);
            WebViewBehaviour page = UnityEngine.Object.FindObjectsOfType<WebViewBehaviour>().Single(view => view.Url == "settings/index.html");
            // angularready comes first: it yields unityIsReady() and the configuration, then
            // getSessions gives the session list.
            host.Type("webmessage uniwebview://angularready");
            host.Type("webmessage uniwebview://getSessions");
            return page;
        }

        /// <summary>The session items are in the ML menu with the meeting data form in the content, not without it.</summary>
        [Fact]
        public void SessionRecordingIsOfferedOnlyWithTheMeetingDataForm()
        {
            using (Backend backend = new Backend())
            using (HostSession host = LoggedIn(backend))
            {
                string menu = FileBrowserTests.Then(host, "tap " + FileBrowserTests.Menu);
                Assert.Contains("Icon [image: sessionActiveSprite]", menu);
                Assert.Contains("Icon [image: meetingsNotesSprite]", menu);

                // Without the form, the restart rebuilds the menu from the content.
                Directory.Delete(Path.Combine(host.Content, "meetingDataForm"), true);
                Backend.Restart(host, new MagicLensScene.Options { UseLoginService = true });
                Backend.WaitFor(host, "Content update");
                host.Type("tap DeploymentService/UpdateScreen/Later");
                Backend.WaitForMainMenu(host);
                menu = FileBrowserTests.Then(host, "tap " + FileBrowserTests.Menu);
                Assert.Contains("Icon [image: settingsSprite]", menu);
                // Lower case "session" matches the session sprites' names, so no session item is
                // left.
                Assert.DoesNotContain("session", menu);
                Assert.DoesNotContain("meetingsNotesSprite", menu);
            }
        }

        /// <summary>A session with a visited view, an annotation, a shared screenshot and meeting notes is saved from the
        /// save dialog into a package of its parts, and the file browser (no browser/files in the content) lists it.</summary>
        [Fact]
        public void ASavedSessionHoldsItsViewsAnnotationSharedScreenshotAndNotesAndTheBrowserListsIt()
        {
            using (Backend backend = new Backend())
            using (HostSession host = LoggedIn(backend))
            {
                FileBrowserTests.Then(host, "tap MainMenuCanvas/Buttons/SceneButton(Clone)");
                FileBrowserTests.Then(host, "tap VRSceneLayer(Clone)/actionPointsContent/ap-view");
                Item(host, AnnotationItem);
                // A drag draws a stroke, so there is an annotation to save.
                host.Type("drag AnnotationCanvas/DrawInput 300 200");
                FileBrowserTests.Then(host, "tap UICanvas/Header/Buttons/Back");
                // Share adds the shared screenshot to the session.
                FileBrowserTests.Then(host, "tap UICanvas/Header/Buttons/Share");

                Assert.Contains("WebView meetingDataForm/index.html", Item(host, NotesItem));
                host.Type("webmessage uniwebview://close");
                // The form answers percent-escaped; the web view must close on that answer.
                Assert.DoesNotContain("WebView", FileBrowserTests.Then(host, "webresult Next%20steps%3A%20order%20parts"));

                string dialog = Item(host, SessionItem);
                Assert.Contains("SaveDialog/Save [button]\n    Label \"Save session\"", dialog);
                Assert.Contains("SaveDialog/Cancel [button]\n    Label \"Cancel\"", dialog);
                host.Type("tap UICanvas/SaveDialog/Save");
                host.Type("wait 1");

                string package = Directory.GetFiles(Path.Combine(host.Data, "browser", "sessions"), "*.mls").Single();
                using (ZipArchive zip = ZipFile.OpenRead(package))
                {
                    // Ordinal order and '/' separators, so the list does not depend on platform or
                    // culture.
                    Assert.Equal(new[] { "annotation/0/.thumbs/annotated_screenshot.png", "annotation/0/annotated_screenshot.png", "annotation/0/annotation_data.json",
                        "annotation/0/screenshot.png", "session.json", "session_dialog.json", "session_entries.json", "sharedScreenshots/sharedScreenshot_0.png" },
                        zip.Entries.Select(entry => entry.FullName.Replace('\\', '/')).OrderBy(name => name, StringComparer.Ordinal));
                    Assert.Contains("\"notes\": \"Next steps: order parts\"", new StreamReader(zip.GetEntry("session.json").Open()).ReadToEnd());
                    string entries = new StreamReader(zip.GetEntry("session_entries.json").Open()).ReadToEnd();
                    // Line endings are normalized; the indentation shows the entries are
                    // pretty-printed.
                    Assert.Contains("\"entryType\": \"View\",\n            \"id\": \"engine\"", entries.Replace("\r\n", "\n"));
                }

                Assert.Contains("Label \"SESSIONS\"", Item(host, BrowserItem));
            }
        }

        /// <summary>The settings page slides in over the app with a header without menus, gets its configuration and
        /// the local sessions (name, date, path) from the app, and Escape closes it with the menus back.</summary>
        [Fact]
        public void TheSettingsPageGetsItsConfigurationAndTheLocalSessionsAndEscapeClosesIt()
        {
            using (Backend backend = new Backend())
            using (HostSession host = LoggedIn(backend))
            {
                string package = SaveSession(host);
                WebViewBehaviour page = OpenSettings(host);
                Assert.DoesNotContain("Header/Buttons/MagicLensMenu", host.Type("screen"));
                Assert.Equal("unityIsReady()", page.EvaluatedScripts[0]);
                Assert.Contains("\"enableSessionSyncing\": true", page.EvaluatedScripts[1]);
                SessionUpload session = new SessionUpload("browser/sessions/" + Path.GetFileName(package), package, 0);
                // The sessions arrive as a quoted JSON string, unlike the synced list below, which
                // is an object literal.
                Assert.Equal("setSessions('{\"Items\":[" + JsonUtility.ToJson(session) + "]}')", page.EvaluatedScripts[2]);

                string screen = FileBrowserTests.Then(host, "key Escape");
                Assert.DoesNotContain("WebView", screen);
                Assert.Contains("Header/Buttons/MagicLensMenu [image: inactiveSprite] [button]", screen);
            }
        }

        /// <summary>Cancel stops a running upload (its progress -1, the file stays); an upload sends each local
        /// session as the multipart field the replacement stores byte for byte (its progress up to 100), then moves
        /// it to synced/, which the page lists with the session's date; deleting the synced sessions empties that
        /// list; an upload goes on to 100 when the page is closed before it ends.</summary>
        [Fact]
        public void UploadSendsTheSessionsToTheServerAndMovesThemToSyncedCancelStopsIt()
        {
            using (Backend backend = new Backend())
            using (HostSession host = LoggedIn(backend))
            {
                string package = SaveSession(host);
                byte[] bytes = File.ReadAllBytes(package);
                WebViewBehaviour page = StartSlowUpload(backend, host);
                host.Type("webmessage uniwebview://cancelUpload");
                // The cancel is reported at once with progress -1, and the package stays.
                Assert.Contains("\"progress\":-1", page.EvaluatedScripts.Last());
                Assert.True(File.Exists(package));
                // Reset so the next upload answers without delay.
                backend.Server.Delay = 0;

                string synced = Path.Combine(Path.GetDirectoryName(package), "synced", Path.GetFileName(package));
                host.Type("webmessage uniwebview://startUpload");
                Backend.RunUntil(host, () => File.Exists(synced));
                string stored = Path.Combine(backend.DataFolder, "sessions", "alice", "1", Path.GetFileName(package));
                Assert.Equal(bytes, File.ReadAllBytes(stored));
                Assert.False(File.Exists(package));
                // Every progress sent to the page lies between -1 and 100.
                Assert.All(Regex.Matches(string.Join("\n", page.EvaluatedScripts), "\"progress\":(-?\\d+)"), match => Assert.InRange(int.Parse(match.Groups[1].Value), -1, 100));

                host.Type("webmessage uniwebview://getSyncedSessions");
                SessionUpload session = new SessionUpload("browser/sessions/synced/" + Path.GetFileName(package), synced, 0);
                Assert.Equal("setSyncedSessions({\"Items\":[" + JsonUtility.ToJson(session) + "]})", page.EvaluatedScripts.Last());
                host.Type("webmessage uniwebview://deleteSyncedSessions");
                Assert.False(File.Exists(synced));
                Assert.Equal("setSyncedSessions({\"Items\":[]})", page.EvaluatedScripts.Last());

                // Closes the page before the second round.
                FileBrowserTests.Then(host, "key Escape");
                package = SaveSession(host);
                synced = Path.Combine(Path.GetDirectoryName(package), "synced", Path.GetFileName(package));
                StartSlowUpload(backend, host);
                FileBrowserTests.Then(host, "webmessage uniwebview://close");
                // Read from the app, since the page is closed by then.
                Func<int> progress = () => IoCContainer.Instance.Resolve<IMagicLensSetup>().MagicLensApp.SettingsScreen.sessionUpload.Single().progress;
                // Both conditions are needed: the move and the final progress may come apart.
                Backend.RunUntil(host, () => File.Exists(synced) && progress() == 100);
                Assert.Equal(100, progress());
            }
        }

        /// <summary>The back key over the session's save dialog cancels the dialog; the scene under it stays.</summary>
        [Fact]
        public void EscapeOverTheSaveDialogClosesOnlyTheDialog()
        {
            using (Backend backend = new Backend())
            using (HostSession host = LoggedIn(backend))
            {
                FileBrowserTests.Then(host, "tap MainMenuCanvas/Buttons/SceneButton(Clone)");
                Assert.Contains("SaveDialog/Cancel", Item(host, SessionItem));
                string screen = FileBrowserTests.Then(host, "key Escape");

                Assert.DoesNotContain("SaveDialog", screen);
                Assert.Contains("VRSceneLayer(Clone)", screen);
            }
        }

        /// <summary>Quitting the app cancels a running upload at once.</summary>
        [Fact]
        public void QuittingDuringAnUploadCancelsIt()
        {
            using (Backend backend = new Backend())
            using (HostSession host = LoggedIn(backend))
            {
                string package = SaveSession(host);
                WebViewBehaviour page = StartSlowUpload(backend, host);
                // No wait: the cancel must be reported at once.
                host.Type("quit");

                Assert.Contains("\"progress\":-1", page.EvaluatedScripts.Last());
                Assert.True(File.Exists(package));
            }
        }

        /// <summary>A session's id gives its name and UTC start, shown in local time, whether the id is a local, a
        /// synced or a bare file name.</summary>
        [Fact]
        public void ASessionIdGivesItsNameAndStartWhereverItLies()
        {
            // The id holds a UTC time; the check converts it to local time, so it passes in any
            // time zone.
            DateTime start = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc).ToLocalTime();
            foreach (string id in new[] { "browser/sessions/session_2026-03-04_05-06-07.mls", "browser/sessions/synced/session_2026-03-04_05-06-07.mls", "session_2026-03-04_05-06-07.mls" })
            {
                SessionUpload session = new SessionUpload(id, "/data/" + id, 0);
                // The name is the same for a local, a synced or a bare id.
                Assert.Equal("SESSION", session.name);
                Assert.Equal(start.ToString("dd.MM.yyyy"), session.date);
                Assert.Equal(start.ToString("HH:mm"), session.time);
            }
        }

        /// <summary>A model's online pose: unchanged after its initial save, changed once moved; the update patches
        /// its transform in the experience's scene on the server and saves the pose again, also after an update
        /// that found the scene without views; destroyed models leave the list of online objects.</summary>
        [Fact]
        public void AMovedModelSendsItsPoseToTheExperienceScene()
        {
            using (Backend backend = new Backend())
            using (HostSession host = LoggedIn(backend))
            {
                FileBrowserTests.Then(host, "tap MainMenuCanvas/Buttons/SceneButton(Clone)");
                ObjectOnline engine = UnityEngine.Object.FindObjectsOfType<ObjectOnline>().Single(online => online.name.StartsWith("Engine"));
                // Sets the baseline the change check compares against.
                engine.initialSave();
                Assert.False(engine.hasChanges());
                engine.transform.position = new Vector3(1f, 2f, 3f);
                engine.transform.eulerAngles = new Vector3(0f, 90f, 0f);
                Assert.True(engine.hasChanges());

                string scenes = Path.Combine(backend.DataFolder, "scenes", "1.json");
                string stored = File.ReadAllText(scenes);
                // A scene without views: the update must finish without patching, shown by www
                // going back to null.
                File.WriteAllText(scenes, "[{\"id\": 1, \"sceneRef\": \"workshop\"}]");
                engine.doUpdate();
                Backend.RunUntil(host, () => engine.www == null);
                // Restores the views, so the second update can patch the transform.
                File.WriteAllText(scenes, stored);
                engine.doUpdate();
                Backend.RunUntil(host, () => !engine.hasChanges());
                JsonNode transform = JsonNode.Parse(File.ReadAllText(Path.Combine(backend.DataFolder, "scenes", "1.json")))[0]["views"][0]["modelInstances"][0]["transform"];
                // Position, Euler angles and x scale, rounded to 3 decimals against float noise.
                Assert.Equal(new[] { 1.0, 2.0, 3.0, 0.0, 90.0, 0.0, 1.0 }, new[] { "positionX", "positionY", "positionZ", "rotationX", "rotationY", "rotationZ", "scaleX" }
                    .Select(field => Math.Round((double)transform[field], 3)));
                Assert.Contains("GET /experience/scenesForExperience/1 200", backend.Log);
                Assert.Contains("POST /experience/scenes 200", backend.Log);

                // Reset destroys the models, so the engine must leave listAll.
                EngineHost.Reset();
                Assert.DoesNotContain(engine, ObjectOnline.listAll);
            }
        }

        /// <summary>A tap on the live-stream toggle requests the config's toggle video link.</summary>
        [Fact]
        public void TheLivestreamToggleRequestsTheConfiguredLink()
        {
            // Port 0 lets the system pick a free port; the listener stops so HttpListener can take
            // it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            using (HttpListener livestream = new HttpListener())
            {
                livestream.Prefixes.Add("http://127.0.0.1:" + port + "/");
                livestream.Start();
                // Asked for before the host starts, so the toggle's request cannot be missed.
                var request = livestream.GetContextAsync();
                using (HostSession host = new HostSession(prepareContent: content =>
                {
                    string config = Path.Combine(content, "mlc_config.xml");
                    // Points the configured live-stream address at the local listener.
                    File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:5081/", "http://127.0.0.1:" + port + "/"));
                }))
                {
                    host.Type("tap CustomUICanvas/ProjectUI(Clone)/Livestream");
                    // Waits up to 10 s for the request.
                    Assert.True(request.Wait(10000));
                    Assert.Equal("GET /togglevideo", request.Result.Request.HttpMethod + " " + request.Result.Request.Url.AbsolutePath);
                    // Closing the response lets the app's request finish.
                    request.Result.Response.Close();
                }
            }
        }
    }
}
