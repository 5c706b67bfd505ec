/*
 * Builds the app scene over a content folder the tests write themselves and checks what start-up
 * produces: localized main-menu buttons, fallback project settings when their file is missing, and
 * a tracker that is ready when the app-loaded event fires for a config with an AR scene. The
 * constructor writes project settings, a string table and a logo file, and each test writes the
 * config before calling MagicLensScene.Load. Each wait goes through EngineHost.RunUntil inside an
 * assert, so a start-up that stalls fails the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Tracker;
using Lorsavo.MagicLens.MLC;
using MagicLens.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MagicLens.Tests
{
    // The start-up chain on the scene as the host builds it, over a content folder written by the test.
    public class StartUpTests : IDisposable
    {
        /// <summary>
        /// A GUID-named temporary folder per test instance; content, data and cache live under it,
        /// and Dispose deletes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ml-start-" + Guid.NewGuid().ToString("N"));

        public StartUpTests()
        {
            EngineHost.Reset();
            EngineHost.SetDataPaths(Path.Combine(folder, "content"), Path.Combine(folder, "data"), Path.Combine(folder, "cache"));
            Write("project-settings.json", "{\"serviceLocation\":\"http://127.0.0.1:5080\",\"appVersion\":\"2.0.0\"}");
            // Tab-separated table with an id/en/de header and one row per scene name; with the
            // config's default language de, the buttons are expected to read Halle, Hof and Dach.
            Write("composer/text/mlc_strings_i18n.txt", "id\ten\tde\nscene_a\tHall\tHalle\nscene_b\tYard\tHof\nscene_c\tRoof\tDach\n");
            // Holds text rather than image data and is referenced by the config's logo element.
            Write("logo.png", "not an image");
        }

        public void Dispose()
        {
            EngineHost.Reset();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void MainMenuShowsOneLocalizedButtonPerScene()
        {
            WriteConfig(false);
            MagicLensScene.Load(new MagicLensScene.Options());
            LayerStackManager layers = UnityEngine.Object.FindObjectOfType<LayerStackManager>();

            // Waits until the main menu is on top of the layer stack and there are three scene
            // buttons, none with an empty label, so the labels are checked only after they are
            // filled.
            Assert.True(EngineHost.RunUntil(() => layers.LayerStack.Count > 0 && layers.LayerStack.Peek() is MainMenuLayer
                && SceneButtonLabels().Count == 3 && !SceneButtonLabels().Contains(""), 600));
            Assert.Equal(new[] { "Halle", "Hof", "Dach" }, SceneButtonLabels());
            // Expected to be three, matching the three scenes in the main menu.
            Assert.Equal(3, UnityEngine.Object.FindObjectOfType<GridLayoutGroup>().constraintCount);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioListener>());
            Assert.Equal("http://127.0.0.1:5080", Setup().ProjectSettings.ServiceLocation);
        }

        [Fact]
        public void MissingProjectSettingsGiveTheFallbackSettings()
        {
            // Without project-settings.json, the values asserted below are the fallback settings.
            File.Delete(Path.Combine(folder, "content", "project-settings.json"));
            WriteConfig(false);
            MagicLensScene.Load(new MagicLensScene.Options());

            Assert.True(EngineHost.RunUntil(() => Setup().IsInitialized, 120));
            ProjectSettings settings = Setup().ProjectSettings;
            Assert.Equal("http://127.0.0.1:3000", settings.ServiceLocation);
            Assert.Equal("0.0.0", settings.AppVersion);
            Assert.Equal("0", settings.ContentVersion);
            Assert.True(settings.EnableAppUpdate);
        }

        [Fact]
        public void AnArSceneGetsTheTrackerInitializedBeforeTheAppCountsAsLoaded()
        {
            WriteConfig(true);
            MagicLensScene.Load(new MagicLensScene.Options());
            bool? trackerReady = null;
            Assert.True(EngineHost.RunUntil(() => Setup().IsInitialized, 120));
            // Subscribed after initialization; the handler records whether the tracker resolved
            // from the container is initialized at the moment the event fires.
            Setup().MagicLensAppLoadedEvent += (sender, e) =>
                trackerReady = ((MetaTracker)IoCContainer.Instance.Resolve<ITracker>()).IsInitialized;

            // Stays null until the event fires, so a false result is told apart from no event at
            // all.
            Assert.True(EngineHost.RunUntil(() => trackerReady != null, 600));
            Assert.True(trackerReady);
        }

        private static List<string> SceneButtonLabels()
        {
            var labels = new List<string>();
            foreach (MainMenuSceneButton button in UnityEngine.Object.FindObjectsOfType<MainMenuSceneButton>())
            {
                labels.Add(button.GetComponentInChildren<Text>().text);
            }
            return labels;
        }

        private static MagicLensSetup Setup()
        {
            return UnityEngine.Object.FindObjectOfType<MagicLensSetup>();
        }

        private void WriteConfig(bool withArScene)
        {
            // With withArScene, scene c gets a target referring to its view vc; otherwise targets
            // is empty and no scene has one.
            string targets = withArScene ? "<targets><targetref id=\"t\"><viewref id=\"vc\"/></targetref></targets>" : "";
            Write("mlc_config.xml",
                "<mlc version=\"2\"><logo>logo.png</logo><trackingconfigid>tracking</trackingconfigid>" +
                "<languages default=\"de\"><language code=\"en\"/><language code=\"de\"/></languages>" +
                "<mainmenu><scenes><scene sceneref=\"a\"/><scene sceneref=\"b\"/><scene sceneref=\"c\"/></scenes></mainmenu><scenes>" +
                "<scene id=\"a\" name=\"scene_a\" thumb=\"a.png\"><views><view id=\"va\"/></views></scene>" +
                "<scene id=\"b\" name=\"scene_b\" thumb=\"b.png\"><views><view id=\"vb\"/></views></scene>" +
                "<scene id=\"c\" name=\"scene_c\" thumb=\"c.png\">" + targets + "<views><view id=\"vc\"/></views></scene>" +
                "</scenes></mlc>");
        }

        private void Write(string path, string text)
        {
            string file = Path.Combine(folder, "content", path);
            // Creates any missing folders, for example composer/text for the string table.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }
    }
}
