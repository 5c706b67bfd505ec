using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Serialization;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.PageGallery;
using Lorsavo.MagicLens.Experience.Scene;
using Lorsavo.MagicLens.Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MagicLens.Tests
{
    // Scripts no host object carries, placed in the running app as a Unity scene would place them.
    public class PlacedScriptTests
    {
        private static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static GameObject Placed(string name, params Type[] components)
        {
            GameObject placed = new GameObject(name);
            placed.SetActive(false);
            foreach (Type component in components)
            {
                placed.AddComponent(component);
            }
            return placed;
        }

        [XmlRoot("Config")]
        public class GalleryConfig
        {
            public string Title;
        }

        [Fact]
        public void ARegisteredPageConfigGivesTheImagesTheirSpritesAndActivatesTheGalleryWithItsOwnConfig()
        {
            using (new HostSession())
            {
                ConfigProvider configs = IoCContainer.Instance.Resolve<ConfigProvider>();
                GameObject page = Placed("Page", typeof(ImageGalleryPage));
                GameObject gallery = Placed("Gallery", typeof(GalleryPageProvider));
                gallery.transform.SetParent(page.transform, false);
                SetField(page.GetComponent<ImageGalleryPage>(), "galleryPageController", gallery.GetComponent<GalleryPageProvider>());
                XmlSerializer serializer = new XmlSerializer(typeof(XmlElementLazyRef), new XmlRootAttribute("PageConfig"));
                configs.RegisterConfig(page, (XmlElementLazyRef)serializer.Deserialize(new StringReader(
                    "<PageConfig><TopLeftImage><ResourceId>images/logo.png</ResourceId></TopLeftImage>" +
                    "<BottomLeftImage><ResourceId>images/thumbs/factory.png</ResourceId></BottomLeftImage>" +
                    "<BottomRightImage><ResourceId>images/icons/play.png</ResourceId></BottomRightImage>" +
                    "<TopRightGallery><Config><Title>Machines</Title></Config></TopRightGallery></PageConfig>")));
                Assert.Null(configs.GetConfigAsync<GalleryConfig>(gallery));

                EngineHost.LoadScene(page);
                Image[] images = page.GetComponentsInChildren<Image>();
                Assert.True(EngineHost.RunUntil(() => Array.TrueForAll(images, image => image.sprite != null), 120));

                Assert.Equal(new[] { "topLeftImage", "bottomLeftImage", "bottomRightImage" }, Array.ConvertAll(images, image => image.name));
                Assert.Equal(new[] { "images/logo.png", "images/thumbs/factory.png", "images/icons/play.png" }, Array.ConvertAll(images, image => image.sprite.name));
                Assert.True(gallery.activeSelf);
                Assert.Equal("Machines", configs.GetConfigAsync<GalleryConfig>(gallery).Data.Title);
            }
        }

        [Fact]
        public void TheLoadLevelButtonTappedFadesAndLoadsTheNamedScene()
        {
            using (new HostSession())
            {
                List<string> loaded = new List<string>();
                Action<string> loader = loaded.Add;
                EngineHost.SceneLoadRequested += loader;
                try
                {
                    GameObject button = Placed("LoadLevel", typeof(TestLoadLevel));
                    SetField(button.GetComponent<TestLoadLevel>(), "levelName", "Showroom");
                    EngineHost.LoadScene(button);
                    GameObject fader = Placed("SceneFader", typeof(SceneFader));
                    EngineHost.LoadScene(fader);
                    CanvasGroup cover = fader.GetComponentInChildren<CanvasGroup>();
                    EngineHost.Step();

                    EngineHost.Tap(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
                    EngineHost.RunFrames(10);
                    Assert.Equal(0f, cover.alpha);
                    EngineHost.Tap(new Vector2(Screen.width * 0.1f, Screen.height * 0.05f));
                    EngineHost.RunFrames(10);
                    Assert.InRange(cover.alpha, 0.2f, 0.5f);
                    Assert.Empty(loaded);

                    Assert.True(EngineHost.RunUntil(() => loaded.Count > 0, 60));
                    Assert.Equal(new[] { "Showroom" }, loaded);
                }
                finally
                {
                    EngineHost.SceneLoadRequested -= loader;
                }
            }
        }

        [Fact]
        public void TheMatchMakerReportsModulesOfTheCheckedTypeKnownBeforeAndAfterTheChecker()
        {
            MatchMaker matchMaker = new MatchMaker();
            List<object> found = new List<object>();
            matchMaker.AddModule("before");
            matchMaker.AddModule(1);

            matchMaker.AddModuleChecker<string>((sender, e) => found.Add(e.Object));
            matchMaker.AddModule("after");
            matchMaker.AddModule(2);

            Assert.Equal(new object[] { "before", "after" }, found);
        }

        /// <summary>The render test draws its object on the fade layer and then gives each part its own layer back.</summary>
        [Fact]
        public void TheRenderTestGivesEachPartOfItsObjectItsOwnLayerBack()
        {
            using (new HostSession())
            {
                GameObject model = new GameObject("Model");
                model.layer = 8;
                GameObject part = new GameObject("Part");
                part.layer = 9;
                part.transform.SetParent(model.transform, false);
                GameObject eye = Placed("Eye", typeof(Camera), typeof(RenderTest));
                SetField(eye.GetComponent<RenderTest>(), "renderObject", model);
                eye.SetActive(true);
                EngineHost.Step();

                Assert.Equal(8, model.layer);
                Assert.Equal(9, part.layer);
            }
        }

        [Fact]
        public void CamerasSendTheRenderCallbacksInUnityOrder()
        {
            EngineHost.Reset();
            GameObject camera = new GameObject("Eye", typeof(Camera), typeof(CameraRenderTest));
            camera.GetComponent<Camera>().cullingMask = 1;
            new GameObject("Shown", typeof(MeshRenderer), typeof(RenderEventTest));
            new GameObject("Hidden", typeof(MeshRenderer), typeof(RenderEventTest)).layer = 5;
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                EngineHost.Step();
            }
            finally
            {
                Console.SetOut(console);
                EngineHost.Reset();
            }

            Assert.Equal(new[]
            {
                "[DEBUG] CameraRenderTest: OnPreCull: Eye at: Eye Frame: 1",
                "[DEBUG] RenderEventTest: OnWillRenderObject",
                "[DEBUG] CameraRenderTest: OnPreRender: Eye at: Eye Frame: 1",
                "[DEBUG] CameraRenderTest: OnRenderObject: Eye at: Eye Frame: 1",
                "[DEBUG] CameraRenderTest: OnPostRender: Eye at: Eye Frame: 1",
            }, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
