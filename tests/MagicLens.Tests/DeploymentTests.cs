/*
 * Drives the deployment flow end to end. Each test creates a HostSession from its own Backend,
 * types tap, pick and wait commands, and reads the screen text that Backend.WaitFor returns. A
 * test passes only when three things agree: the screen text, the request lines collected in
 * backend.Log, and the files written under host.Data or the backend's data folder. Nested using
 * blocks dispose the host and then the backend at the end of each test. Some tests also build
 * DeploymentFileManager or DownloadManager themselves from the IoC container once the scene is up.
 * They then step the host with Backend.RunUntil until the object's IsFinished flag is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.Authorization;
using MagicLens.Host;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    // The update check, app and content update, user files and the content download splash after a login, as a
    // user runs them from the host's start, against the backend replacement.
    public class DeploymentTests
    {
        /// <summary>
        /// Start options that log in as alice without a login screen. The tests that use them reach
        /// the content update screen without choosing a channel.
        /// </summary>
        private static readonly MagicLensScene.Options Alice = Backend.AutoLogin("alice");
        /// <summary>
        /// Root also logs in automatically. Every test that uses it first picks the Internal
        /// channel through ChooseInternalChannel, and only then does an update or main menu screen
        /// appear.
        /// </summary>
        private static readonly MagicLensScene.Options Root = Backend.AutoLogin("root");

        /// <summary>
        /// On the Internal channel, the active release is fetched successfully, yet the user goes
        /// straight to the main menu. No file under /deployment/files/ is ever requested.
        /// </summary>
        [Fact]
        public void ReleaseForALaterAppOffersNoContentUpdate()
        {
            using (Backend backend = new Backend())
            using (HostSession host = backend.Start(Root))
            {
                ChooseInternalChannel(host);

                string screen = Backend.WaitFor(host, "MainMenuCanvas");
                Assert.DoesNotContain("UpdateScreen", screen);
                // backend.Log is plain text, so the check matches the exact method, path and
                // status of the request.
                Assert.Contains("POST /deployment/getActiveInternalRelease 200", backend.Log);
                Assert.DoesNotContain("/deployment/files/", backend.Log);
            }
        }

        /// <summary>
        /// Turning on app updates in the settings makes the Internal channel offer an app update.
        /// Tapping Update must then open the package URL on the server and ask the engine to quit.
        /// </summary>
        [Fact]
        public void InstallOpensTheAppPackageAndQuits()
        {
            using (Backend backend = new Backend())
            using (HostSession host = backend.Start(Root, settings => settings.Replace("\"enableAppUpdate\": false", "\"enableAppUpdate\": true")))
            {
                ChooseInternalChannel(host);
                Assert.Contains("UpdateScreen/Header \"App update\"", Backend.WaitFor(host, "App update"));

                host.Type("tap DeploymentService/UpdateScreen/Update");

                // No wait follows the tap, so the opened URL and the quit request must already be
                // recorded in EngineHost when Type returns.
                Assert.Equal(backend.Server.BaseUrl + "/packages/MagicLens-2.0.0.apk", EngineHost.LastOpenedUrl);
                Assert.True(EngineHost.QuitRequested);
            }
        }

        /// <summary>
        /// Covers the whole content update: files installed, changelog shown in English and then in
        /// German, the hide flag stored, and the new menu order. A second part then deletes a file
        /// with DeploymentFileManager directly.
        /// </summary>
        [Fact]
        public void UpdateInstallsTheReleaseFilesThenShowsTheChangelogInEachLanguage()
        {
            using (Backend backend = new Backend())
            using (HostSession host = backend.Start(Alice))
            {
                Backend.WaitFor(host, "Content update");
                host.Type("tap DeploymentService/UpdateScreen/Update");
                Assert.Contains("Changelog \"Release 2: the factory comes first.\"", Backend.WaitFor(host, "ChangelogScreen"));
                // Waits for the main menu while the changelog is still open. The taps that follow
                // still reach ChangelogScreen.
                Backend.WaitForMainMenu(host);
                host.Type("tap DeploymentService/ChangelogScreen/Languages");
                // The dropdown entry is addressed by its generated object name, "Item 1: de".
                host.Type("tap DeploymentService/ChangelogScreen/Languages/Dropdown List/Item 1: de");
                Assert.Contains("Changelog \"Release 2: Die Fabrik kommt zuerst.\"", host.Type("screen"));
                // HideNextTime is tapped before Ok, and the choice shows up as hide_changelog = 1
                // in PlayerPrefs.
                host.Type("tap DeploymentService/ChangelogScreen/HideNextTime");
                host.Type("tap DeploymentService/ChangelogScreen/Ok");

                string screen = Backend.WaitFor(host, "Label \"Workshop\"");
                // In release 2, Factory is listed before Workshop and Showroom is gone, which
                // matches the changelog text.
                Assert.True(screen.IndexOf("Label \"Factory\"") < screen.IndexOf("Label \"Workshop\""));
                Assert.DoesNotContain("Showroom", screen);
                // The installed config must have the same text as the file the backend serves for
                // the Release channel.
                Assert.Equal(File.ReadAllText(Path.Combine(backend.DataFolder, "channels", "Release", "content", "mlc_config.xml")), File.ReadAllText(Path.Combine(host.Data, "mlc_config.xml")));
                Assert.True(File.Exists(Path.Combine(host.Data, "documents", "release-notes.txt")));
                // installed-content.json lists each installed file by its relative name.
                // project-settings.json carries the new contentVersion.
                Assert.Contains("\"name\":\"documents/release-notes.txt\"", File.ReadAllText(Path.Combine(host.Data, "installed-content.json")));
                Assert.Contains("\"contentVersion\":\"2\"", File.ReadAllText(Path.Combine(host.Data, "project-settings.json")));
                Assert.Equal(1, PlayerPrefs.GetInt("hide_changelog", 0));

                // Works on a scratch content folder holding .keep and old.txt, with a download
                // folder that does not exist.
                string folder = Path.Combine(host.Data, "content");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, ".keep"), "");
                File.WriteAllText(Path.Combine(folder, "old.txt"), "removed by the release");
                DeploymentFileManager files = new DeploymentFileManager(IoCContainer.Instance.Resolve<IUnityProvider>(), folder);
                // The first list names old.txt and the second is empty. Afterwards old.txt must be
                // gone, while .keep, named in neither list, must remain.
                files.Synchronize(Path.Combine(host.Data, "no-download"), new List<string> { "old.txt" }, new List<string>());
                // The files are only checked after RunUntil has stepped the host until IsFinished
                // is set.
                Backend.RunUntil(host, () => files.IsFinished);
                Assert.False(File.Exists(Path.Combine(folder, "old.txt")));
                Assert.True(File.Exists(Path.Combine(folder, ".keep")));
            }
        }

        /// <summary>
        /// Cancelling while files download leads to an error screen. From there the user returns to
        /// the old menu with no config installed.
        /// </summary>
        [Fact]
        public void CancelDuringTheDownloadReturnsToTheInstalledContent()
        {
            using (Backend backend = new Backend())
            using (HostSession host = backend.Start(Alice))
            {
                Backend.WaitFor(host, "Content update");
                // The server delay keeps the download running through the 0.1 wait and the Cancel
                // tap. It is cleared before waiting for the error screen so that step is not
                // slowed.
                backend.Server.Delay = 3000;
                host.Type("tap DeploymentService/UpdateScreen/Update");
                host.Type("wait 0.1");
                host.Type("tap DeploymentService/UpdateScreen/Cancel");
                backend.Server.Delay = 0;
                // The error screen reached by cancelling has its own Cancel button. Tapping it
                // brings back the installed content's Workshop menu.
                Backend.WaitFor(host, "ErrorScreen/Cancel");
                host.Type("tap DeploymentService/ErrorScreen/Cancel");

                Assert.Contains("Label \"Workshop\"", Backend.WaitFor(host, "Label \"Workshop\""));
                Assert.False(File.Exists(Path.Combine(host.Data, "mlc_config.xml")));
            }
        }

        /// <summary>
        /// Changing a served file after its listing makes every download of it fail. The update
        /// ends on an error screen, and a later check can still install the content.
        /// </summary>
        [Fact]
        public void AFileWhoseChecksumDiffersIsRetriedThenTheUpdateFails()
        {
            using (Backend backend = new Backend())
            using (HostSession host = backend.Start(Alice))
            {
                Backend.WaitFor(host, "Content update");
                // The append happens once the update screen is shown, so the file list the app
                // holds no longer matches the served file.
                File.AppendAllText(Path.Combine(backend.DataFolder, "channels", "Release", "content", "mlc_config.xml"), "<!-- changed after the file list -->");
                host.Type("tap DeploymentService/UpdateScreen/Update");

                string error = Backend.WaitFor(host, "ErrorScreen");
                Assert.Contains("ErrorScreen/Message \"The content could not be synchronized. Please try again later.\"", error);
                Assert.Contains("ErrorScreen/Cancel [button]", error);
                // Counts occurrences by splitting: n matches give n + 1 pieces. Four GETs, each
                // returning 200, mean the file was fetched four times before the update gave up.
                Assert.Equal(4, backend.Log.Split("GET /deployment/files/Release/mlc_config.xml 200").Length - 1);
                // The failed update leaves nothing installed in host.Data.
                Assert.False(File.Exists(Path.Combine(host.Data, "mlc_config.xml")));

                host.Type("tap DeploymentService/ErrorScreen/Cancel");
                Backend.WaitForMainMenu(host);
                ((MagicLensSetup)IoCContainer.Instance.Resolve<IMagicLensSetup>()).DeploymentServiceBehaviour.CheckForUpdate();
                Backend.WaitFor(host, "Content update");
                host.Type("tap DeploymentService/UpdateScreen/Update");
                // The served file still carries the appended text, yet this run must reach the
                // changelog with no error screen and install the config.
                Assert.DoesNotContain("ErrorScreen", Backend.WaitFor(host, "ChangelogScreen"));
                Assert.True(File.Exists(Path.Combine(host.Data, "mlc_config.xml")));
            }
        }

        /// <summary>
        /// A stored user's token is renewed when the host restarts. Stray folders and files in the
        /// user homes are removed, and the current files are kept.
        /// </summary>
        [Fact]
        public void StoredUserRenewsItsTokenAtStartAndKeepsOnlyItsCurrentFiles()
        {
            using (Backend backend = new Backend())
            using (HostSession host = backend.Start(Alice))
            {
                Backend.WaitFor(host, "Content update");
                // Later skips the content update, so both starts end on the installed content's
                // main menu.
                host.Type("tap DeploymentService/UpdateScreen/Later");
                Backend.WaitFor(host, "MainMenuCanvas");
                string home = Path.Combine(host.Data, "home");
                Assert.Equal("How to use the MagicLens demo.\n", File.ReadAllText(Path.Combine(home, "alice", "guide.txt")));
                Assert.True(File.Exists(Path.Combine(home, "alice", "Reports", "q1.csv")));
                // Seeds extra items the restart must remove: old.csv next to q1.csv, an Old folder
                // under alice, and a home for olduser.
                File.WriteAllText(Path.Combine(home, "alice", "Reports", "old.csv"), "gone");
                Directory.CreateDirectory(Path.Combine(home, "alice", "Old"));
                Directory.CreateDirectory(Path.Combine(home, "olduser"));

                // The restart options enable the login service but set no auto login, so the
                // second token request comes from the stored user.
                Backend.Restart(host, new MagicLensScene.Options { UseLoginService = true });
                Backend.WaitFor(host, "Content update");
                host.Type("tap DeploymentService/UpdateScreen/Later");
                Backend.WaitFor(host, "MainMenuCanvas");

                // One token request for the first start and one for the restart.
                Assert.Equal(2, backend.Log.Split("POST /authentication/token 200").Length - 1);
                Assert.NotEmpty(IoCContainer.Instance.Resolve<AuthenticationService>().Token);
                // After the restart, home holds only alice, and alice's home holds only Reports,
                // besides guide.txt.
                Assert.Equal(new[] { "alice" }, System.Array.ConvertAll(Directory.GetDirectories(home), Path.GetFileName));
                Assert.Equal(new[] { "Reports" }, System.Array.ConvertAll(Directory.GetDirectories(Path.Combine(home, "alice")), Path.GetFileName));
                Assert.False(File.Exists(Path.Combine(home, "alice", "Reports", "old.csv")));
                Assert.True(File.Exists(Path.Combine(home, "alice", "guide.txt")));

                // Three downloads run on one manager. A missing file ends with an error message. A
                // destination whose checksum already matches is finished at once. A new
                // destination is fetched and must equal the original.
                DownloadManager downloads = new DownloadManager(IoCContainer.Instance.Resolve<IUnityProvider>(), backend.Server.BaseUrl, 2);
                string copy = Path.Combine(host.Data, "copy");
                downloads.Download(new[] { new FileSrcDst(new Uri(backend.Server.BaseUrl + "/resource/static/alice/none.txt"), Path.Combine(copy, "none.txt")) });
                Backend.RunUntil(host, () => downloads.IsFinished);
                Assert.NotNull(downloads.ErrorMessage);
                FileSrcDst present = new FileSrcDst(new Uri(backend.Server.BaseUrl + "/resource/static/alice/guide.txt"), Path.Combine(home, "alice", "guide.txt"));
                // Convert.ToHexString gives uppercase hex of the MD5 of the file already at the
                // destination.
                present.setCheckDestMd5(Convert.ToHexString(MD5.HashData(File.ReadAllBytes(present.dst))));
                downloads.Download(new[] { present });
                // There is no RunUntil here: the manager must be finished, without error and at
                // progress 1f, as soon as Download returns.
                Assert.True(downloads.IsFinished);
                Assert.Null(downloads.ErrorMessage);
                Assert.Equal(1f, downloads.GetProgress());
                // Same source as before, but a new destination under copy, so the file is really
                // downloaded.
                downloads.Download(new[] { new FileSrcDst(present.src, Path.Combine(copy, "guide.txt")) });
                Backend.RunUntil(host, () => downloads.IsFinished);
                Assert.Null(downloads.ErrorMessage);
                Assert.Equal(File.ReadAllText(present.dst), File.ReadAllText(Path.Combine(copy, "guide.txt")));
            }
        }

        /// <summary>
        /// Runs without a HostSession. The test sets up EngineHost itself, runs the download splash
        /// on the public content zip, and expects the unpacked content's main menu.
        /// </summary>
        [Fact]
        public void DownloadSplashUnpacksTheContentZipThenShowsItsMainMenu()
        {
            using (Backend backend = new Backend())
            {
                string data = Path.Combine(backend.DataFolder, "app-data");
                // Reset clears earlier engine state before the data paths and the Android platform
                // are set.
                EngineHost.Reset();
                EngineHost.SetDataPaths(null, data, null);
                EngineHost.SetPlatform(RuntimePlatform.Android);
                // Every scene load the splash requests is answered by loading MagicLensScene with
                // default options, whatever scene name is passed.
                System.Action<string> load = name => MagicLensScene.Load(new MagicLensScene.Options());
                EngineHost.SceneLoadRequested += load;
                try
                {
                    MagicLensScene.LoadDownloadSplash(backend.Server.BaseUrl + "/public/content.zip");
                    // The screen is dumped only after RunSplash returns, so the unpack and the
                    // scene load must finish within it.
                    Program.RunSplash();

                    string screen = EngineHost.DumpScreen();
                    Assert.Contains("Label \"Factory\"", screen);
                    Assert.DoesNotContain("Showroom", screen);
                    Assert.True(File.Exists(Path.Combine(data, "documents", "release-notes.txt")));
                    // The splash records a finished download as download-complete = 1 in
                    // PlayerPrefs.
                    Assert.Equal(1, PlayerPrefs.GetInt("download-complete"));
                }
                finally
                {
                    // Removing the handler and resetting EngineHost keep later tests from
                    // inheriting the scene hook, the data paths or the platform.
                    EngineHost.SceneLoadRequested -= load;
                    EngineHost.Reset();
                }
            }
        }

        /// <summary>
        /// Waits for the channel screen, picks Internal in the channel list and confirms with
        /// Select.
        /// </summary>
        private static void ChooseInternalChannel(HostSession host)
        {
            Backend.WaitFor(host, "ChannelScreen/Select");
            host.Type("pick DeploymentService/ChannelScreen/Channels Internal");
            host.Type("tap DeploymentService/ChannelScreen/Select");
        }
    }
}
