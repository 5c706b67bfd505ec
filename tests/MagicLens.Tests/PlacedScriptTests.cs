/*
 * Tests scripts that no host object carries by building each one on a new GameObject, setting its
 * private fields by reflection the way a Unity scene would serialize them, then running frames
 * through EngineHost. The Placed and SetField helpers come first in every arrangement: Placed
 * creates the object inactive, and SetField fills in the private fields while it is still
 * inactive. Only then do the tests load, activate or step the object. Some tests run inside a
 * HostSession and resolve services from IoCContainer. Others reset EngineHost themselves, before
 * they start and again before they assert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.Serialization;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.PageGallery;
using Lorsavo.MagicLens.Experience.Scene;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.Project;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MagicLens.Tests
{
    // Scripts no host object carries, placed in the running app as a Unity scene would place them.
    public class PlacedScriptTests
    {
        /// <summary>
        /// Writes a private instance field found on the runtime type of the target. A private field
        /// declared on a base class is not returned by GetField here, so SetValue would throw a
        /// NullReferenceException for it.
        /// </summary>
        private static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
        }

        /// <summary>
        /// Builds the GameObject inactive so the added scripts do not wake before SetField has
        /// given them their values; the caller decides when the object is loaded or activated.
        /// </summary>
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

        /// <summary>
        /// The XmlRoot name matches the &lt;Config&gt; element nested in TopRightGallery, which is
        /// how the gallery's part of the page config is deserialized into this type.
        /// </summary>
        [XmlRoot("Config")]
        public class GalleryConfig
        {
            public string Title;
        }

        /// <summary>
        /// Before loading, the gallery has no config of its own. After loading, it must get the
        /// TopRightGallery subtree as its own config, while each image gets the sprite named by its
        /// ResourceId.
        /// </summary>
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
                // The root override lets the whole <PageConfig> document be read as one
                // XmlElementLazyRef, which is then registered for the page object.
                XmlSerializer serializer = new XmlSerializer(typeof(XmlElementLazyRef), new XmlRootAttribute("PageConfig"));
                configs.RegisterConfig(page, (XmlElementLazyRef)serializer.Deserialize(new StringReader(
                    "<PageConfig><TopLeftImage><ResourceId>images/logo.png</ResourceId></TopLeftImage>" +
                    "<BottomLeftImage><ResourceId>images/thumbs/factory.png</ResourceId></BottomLeftImage>" +
                    "<BottomRightImage><ResourceId>images/icons/play.png</ResourceId></BottomRightImage>" +
                    "<TopRightGallery><Config><Title>Machines</Title></Config></TopRightGallery></PageConfig>")));
                // Checked before LoadScene, so the later "Machines" title can only come from the
                // page handing its sub-config to the gallery while it loads.
                Assert.Null(configs.GetConfigAsync<GalleryConfig>(gallery));

                EngineHost.LoadScene(page);
                Image[] images = page.GetComponentsInChildren<Image>();
                // Array.TrueForAll is true on an empty array, so this wait would pass at once if
                // no Image existed; the name check on the next line catches that case, because it
                // expects exactly three images.
                Assert.True(EngineHost.RunUntil(() => Array.TrueForAll(images, image => image.sprite != null), 120));

                // The images come back in hierarchy order (top left, bottom left, bottom right),
                // and the sprite names below are compared in that same order.
                Assert.Equal(new[] { "topLeftImage", "bottomLeftImage", "bottomRightImage" }, Array.ConvertAll(images, image => image.name));
                Assert.Equal(new[] { "images/logo.png", "images/thumbs/factory.png", "images/icons/play.png" }, Array.ConvertAll(images, image => image.sprite.name));
                Assert.True(gallery.activeSelf);
                Assert.Equal("Machines", configs.GetConfigAsync<GalleryConfig>(gallery).Data.Title);
            }
        }

        /// <summary>
        /// The load is expected to happen only after the fade has started. The scene-load event
        /// must not have fired while the cover is part-way faded.
        /// </summary>
        [Fact]
        public void TheLoadLevelButtonTappedFadesAndLoadsTheNamedScene()
        {
            using (new HostSession())
            {
                List<string> loaded = new List<string>();
                Action<string> loader = loaded.Add;
                // SceneLoadRequested is a static event, so it is removed in the finally block;
                // otherwise this list would keep receiving loads from later tests.
                EngineHost.SceneLoadRequested += loader;
                try
                {
                    GameObject button = Placed("LoadLevel", typeof(TestLoadLevel));
                    SetField(button.GetComponent<TestLoadLevel>(), "levelName", "Showroom");
                    EngineHost.LoadScene(button);
                    GameObject fader = Placed("SceneFader", typeof(SceneFader));
                    EngineHost.LoadScene(fader);
                    CanvasGroup cover = fader.GetComponentInChildren<CanvasGroup>();
                    // One step lets both loaded objects start before any input arrives.
                    EngineHost.Step();

                    // A tap at the screen centre must miss the button, so the cover stays fully
                    // transparent at alpha 0.
                    EngineHost.Tap(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
                    EngineHost.RunFrames(10);
                    Assert.Equal(0f, cover.alpha);
                    // Screen positions start at the bottom left, so this tap lands at 10% of the
                    // width and 5% of the height. It is expected to hit the button and begin the
                    // fade.
                    EngineHost.Tap(new Vector2(Screen.width * 0.1f, Screen.height * 0.05f));
                    EngineHost.RunFrames(10);
                    // After 10 frames the fade is part-way, with alpha between 0.2 and 0.5, and no
                    // scene has been requested yet.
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

        /// <summary>
        /// Modules added before the checker are reported as well as those added after it. Only
        /// modules of the checked type are reported, so the ints 1 and 2 never reach the callback.
        /// </summary>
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
                // The model and its part sit on different layers, 8 and 9, so restoring both to a
                // single shared layer would fail one of the two asserts.
                model.layer = 8;
                GameObject part = new GameObject("Part");
                part.layer = 9;
                part.transform.SetParent(model.transform, false);
                GameObject eye = Placed("Eye", typeof(Camera), typeof(RenderTest));
                SetField(eye.GetComponent<RenderTest>(), "renderObject", model);
                // The object is activated directly rather than through LoadScene; one Step then
                // runs the render pass that moves the object to the fade layer and back.
                eye.SetActive(true);
                EngineHost.Step();

                Assert.Equal(8, model.layer);
                Assert.Equal(9, part.layer);
            }
        }

        /// <summary>A scene's DisableCamerasOnLayer (the host's twin, DisableCamerasOnSlideshowLayer, taken off the layer
        /// stack) gives a camera under an inactive rig its own state back after a slideshow.</summary>
        [Fact]
        public void ACameraUnderAnInactiveRigIsActiveAgainAfterASlideshow()
        {
            using (HostSession host = new HostSession())
            {
                // The host's twin is unhooked from the layer stack first, so only the scene's own
                // DisableCamerasOnLayer reacts to the slideshow's fades.
                MLLayerStack stack = IoCContainer.Instance.Resolve<LayerStackManager>().LayerStack;
                DisableCamerasOnSlideshowLayer twin = UnityEngine.Object.FindObjectOfType<DisableCamerasOnSlideshowLayer>();
                foreach (string handler in new[] { "HandleLayerFadeInEndEvent", "HandleLayerFadeOutStartEvent", "HandleLayerFadeOutEndEvent" })
                {
                    // Each event name is the handler's name with "Handle" taken off; for example,
                    // HandleLayerFadeInEndEvent becomes LayerFadeInEndEvent.
                    EventInfo fade = typeof(MLLayerStack).GetEvent(handler.Replace("Handle", ""));
                    // CreateDelegate builds a delegate bound to the twin for the named method;
                    // delegates with the same target and method compare equal, so
                    // RemoveEventHandler removes the twin's subscription.
                    fade.RemoveEventHandler(stack, Delegate.CreateDelegate(fade.EventHandlerType, twin, handler));
                }
                EngineHost.LoadScene(Placed("Cameras", typeof(DisableCamerasOnLayer)));
                host.Type("tap MainMenuCanvas/Buttons/SceneButton(Clone)");
                host.Type("wait 2");
                Scene workshop = IoCContainer.Instance.Resolve<IMagicLensSetup>().MagicLensApp.Scenes["workshop"];
                GameObject camera = ((VRSceneLayer)workshop.Controller.Layer).VirtualObjectsCamera.gameObject;
                // The camera is moved under a new rig that is then deactivated, so during the
                // slideshow the camera is inactive in the hierarchy because of the rig, not its
                // own flag.
                GameObject rig = new GameObject("Rig");
                rig.transform.SetParent(camera.transform.parent, false);
                camera.transform.SetParent(rig.transform, false);
                rig.SetActive(false);
                host.Type("tap VRSceneLayer(Clone)/actionPointsContent/ap-slideshow");
                host.Type("wait 2");
                host.Type("key Escape");
                host.Type("wait 2");
                rig.SetActive(true);

                // Once the rig is active again, the camera is active in the hierarchy only if its
                // own activeSelf was restored after the slideshow.
                Assert.True(camera.activeInHierarchy);
            }
        }

        [Fact]
        public void AShownLineDiagrammHiddenLeavesNoLinesOrPointsBehind()
        {
            // EngineHost is reset at the start and again before the asserts, so a failing assert
            // does not leave the placed diagram behind.
            EngineHost.Reset();
            GameObject placed = Placed("Diagramm", typeof(LineDiagramm));
            LineDiagramm diagramm = placed.GetComponent<LineDiagramm>();
            SetField(diagramm, "linePrefab", new GameObject("Line", typeof(LineRenderer)));
            SetField(diagramm, "pointPrefab", new GameObject("Point"));
            EngineHost.LoadScene(placed);
            diagramm.SetValues(new Dictionary<float, float> { { 0f, 0f }, { 1f, 2f }, { 2f, 1f } });
            diagramm.Show();
            // Three values give 5 children here, which matches three points plus the two lines
            // joining them.
            int shown = placed.transform.childCount;
            diagramm.Hide();
            // Unity's Destroy takes effect at the end of the frame, so the step is needed before
            // the children are counted again.
            EngineHost.Step();
            int hidden = placed.transform.childCount;
            EngineHost.Reset();

            Assert.Equal(5, shown);
            Assert.Equal(0, hidden);
        }

        [Fact]
        public void CamerasSendTheRenderCallbacksInUnityOrder()
        {
            EngineHost.Reset();
            GameObject camera = new GameObject("Eye", typeof(Camera), typeof(CameraRenderTest));
            // A culling mask of 1 covers only layer 0. The "Hidden" object on layer 5 is culled,
            // so it logs no OnWillRenderObject and only one such line is expected.
            camera.GetComponent<Camera>().cullingMask = 1;
            new GameObject("Shown", typeof(MeshRenderer), typeof(RenderEventTest));
            new GameObject("Hidden", typeof(MeshRenderer), typeof(RenderEventTest)).layer = 5;
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // The debug lines go to Console, so its output is captured for one Step and restored
            // in the finally block even if the step throws.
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

            // Unity's per-camera order: pre-cull, then the visible objects' OnWillRenderObject,
            // then pre-render, render-object and post-render, all within frame 1.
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
