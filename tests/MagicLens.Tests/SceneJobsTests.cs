/*
 * Drives the app through a HostSession with typed commands ("tap", "wait", "drag", "pinch", "key",
 * "screen"), then checks the Unity objects it finds and the text dump that "screen" returns. Each
 * test opens its own session in a using block. Workshop opens one and enters the first scene, and
 * an optional prepareContent callback given to the HostSession constructor rewrites content files
 * through Replace and AddToConfig. The constructor sends Console output into a StringWriter so
 * assertions can search the log, and Dispose puts the earlier writer back. Scene, Layers and Turn
 * read state back from the running objects.
 */
using System;
using System.IO;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MagicLens.Tests
{
    // Scenes, action points, drags, view menu, playbook and history on the shipped content, through the host as a
    // user runs it; the app's log (the console) is kept for the errors it must not hold.
    public partial class SceneJobsTests : IDisposable
    {
        /// <summary>
        /// Path prefix of the action-point markers; a marker id appended to it makes a whole
        /// command, so Markers + "ap-url" taps the ap-url marker.
        /// </summary>
        private const string Markers = "tap VRSceneLayer(Clone)/actionPointsContent/";

        /// <summary>
        /// Field initializers run before the constructor body, so this holds the writer that was in
        /// place before the redirect, which lets Dispose restore it.
        /// </summary>
        private readonly TextWriter console = Console.Out;
        /// <summary>
        /// xUnit builds a new instance for each test, so each log holds only that test's console
        /// output.
        /// </summary>
        private readonly StringWriter log = new StringWriter();

        public SceneJobsTests()
        {
            // From here on every Console write lands in log, which the assertions search with
            // log.ToString().
            Console.SetOut(log);
        }

        public void Dispose()
        {
            // Restores the earlier writer so output after this test is not swallowed by a log
            // nobody reads.
            Console.SetOut(console);
        }

        [Fact]
        public void ASceneGrowsFromItsButtonToFullScreen()
        {
            // A plain session starts on the main menu, so the tap below starts the scene's opening
            // transition.
            using (HostSession host = new HostSession())
            {
                host.Type("tap MainMenuCanvas/Buttons/SceneButton(Clone)");
                // A short wait samples the camera while the transition is still running.
                host.Type("wait 0.1");
                VRScene workshop = Scene("workshop");
                Camera camera = ((VRSceneLayer)workshop.Controller.Layer).VirtualObjectsCamera;
                // m00 is the projection's horizontal scale. The test expects it mid-transition to
                // be below 0.9 of the controller's final value, and to match that value to 3
                // decimals after 2 more seconds.
                float during = camera.projectionMatrix.m00;
                host.Type("wait 2");

                // The controller's matrix is the target the layer's camera ends on.
                float full = workshop.Controller.CameraController.ProjectionMatrix.m00;
                Assert.True(during < 0.9f * full);
                Assert.Equal(full, camera.projectionMatrix.m00, 3);
            }
        }

        [Fact]
        public void MarkersShowTheirLabelAndIconInTheCurrentLanguageAndRunTheirAction()
        {
            using (HostSession host = Workshop())
            {
                // The dump indents children by two spaces, tags objects as [button] or [image:
                // ...] and quotes label text; the marker must carry both its icon and its label.
                Assert.Contains("  actionPointsContent/ap-slideshow [button]\n    Icon [image: images/icons/info.png]\n    Label/Text \"Introduction\"\n", host.Type("screen"));
                // Tapped while the language is still English; the action's result is read from the
                // log later as an "OpenURL" line.
                host.Type(Markers + "ap-url");
                host.Type("tap UICanvas/Header/Buttons/MagicLensMenu");
                host.Type("wait 1");
                // Opens the menu entry that the later assertion expects to switch the labels to
                // German.
                host.Type("tap UICanvas/Header/Buttons/MagicLensMenu/HierarchicalMenu(Clone)/Panel/Scroll/Items/Mask/Content/Item(Clone)#2/SubMenu/Mask/Content/Item(Clone)#2");
                host.Type("wait 1");

                Assert.Contains("    Label/Text \"Einführung\"\n", host.Type("screen"));
                // The URL is the English one, because the marker was tapped before the language
                // changed.
                Assert.Contains("OpenURL https://example.com/en/", log.ToString());
                // These messages must not appear anywhere in the console output of the whole run.
                Assert.DoesNotContain("Miss formed url", log.ToString());
                Assert.DoesNotContain("Could not autocreate collider", log.ToString());
                Assert.DoesNotContain("Can not find a TextMesh", log.ToString());
            }
        }

        [Fact]
        public void ADragOnTheBackgroundOrbitsTheCameraAndPansOnceZoomedIn()
        {
            using (HostSession host = Workshop())
            {
                // The transform is read live, so each rotation below is a snapshot taken at that
                // point.
                Transform camera = ((VRSceneLayer)Scene("workshop").Controller.Layer).VirtualObjectsCamera.transform;
                Quaternion start = camera.rotation;
                // The first drag, before any zoom, is expected to orbit the camera.
                host.Type("drag BackgroundCanvas/BackgroundImage 300 0");
                host.Type("wait 1");
                Quaternion orbited = camera.rotation;
                // After pinching in, the same drag is expected to move the zoom center instead of
                // the rotation.
                host.Type("pinch VRSceneLayer(Clone) 2");
                CameraZoomBehaviour zoom = UnityEngine.Object.FindObjectOfType<VRSceneBehaviour>().CameraZoomBehaviour;
                Vector2 center = zoom.ZoomCenter;
                host.Type("drag BackgroundCanvas/BackgroundImage 300 0");
                host.Type("wait 1");

                // Turn over 0.01 for the first drag, under 0.001 for the second: the orbit
                // happened, then the camera stayed still while the zoom center moved.
                Assert.True(Turn(start, orbited) > 0.01f);
                Assert.True(zoom.ZoomScale > 1f);
                Assert.NotEqual(center, zoom.ZoomCenter);
                Assert.True(Turn(orbited, camera.rotation) < 0.001f);
            }
        }

        [Fact]
        public void TheViewMenuHighlightsTheCurrentView()
        {
            using (HostSession host = Workshop())
            {
                host.Type("tap UICanvas/Header/Buttons/ViewMenu");
                host.Type("wait 1");

                // FindObjectsOfType also returns items of other menus, so only items under the
                // view menu are checked.
                foreach (HierarchicalMenuItem item in UnityEngine.Object.FindObjectsOfType<HierarchicalMenuItem>())
                {
                    if (item.GetComponentInParent<MLViewMenuBehaviour>() != null)
                    {
                        // Compared both ways: the "Overview" item must have exactly this color and
                        // every other view menu item must not.
                        bool current = item.GetComponentInChildren<Text>().text == "Overview";
                        Assert.Equal(current, item.GetComponent<Image>().color == new Color(0f, 0.6f, 1f, 1f));
                    }
                }
            }
        }

        [Fact]
        public void TheLoadingScreenShowsItsText()
        {
            using (HostSession host = new HostSession())
            {
                // The loading screen is shown straight on the app object, not through any tap.
                MagicLensApp app = UnityEngine.Object.FindObjectOfType<MagicLensSetup>().MagicLensApp;
                app.ShowLoadingScreen();
                // The wait lets the loading screen appear before the dump.
                host.Type("wait 0.1");
                Assert.Contains("  Loading/Label \"Loading...\"\n", host.Type("screen"));
                app.HideLoadingScreen();
                // No wait follows the hide, so the label must be gone at once.
                Assert.DoesNotContain("Loading", host.Type("screen"));
            }
        }

        [Fact]
        public void AnimationMarkersPlayTheModelsClipAndItsWayBack()
        {
            // the chassis gets an animation without the clip; ap-animation stops on Back; ap-pingpong names no clip
            using (HostSession host = Workshop(content =>
            {
                // Replace is a plain string substitution; if the searched text is missing, the
                // file stays unchanged and the setup has no effect.
                Replace(Path.Combine(content, "models", "machines.bundle"), "4/1.7/4", "4/1.7/4 clips=Idle");
                Replace(Path.Combine(content, "mlc_config.xml"), "\"animation\" actionparameter=\"Open\"", "\"animation\" actionparameter=\"Open\" history=\"stop\"");
                Replace(Path.Combine(content, "mlc_config.xml"), "\"animationPingPong\" actionparameter=\"Open\"", "\"animation\"");
            }))
            {
                Animation engine = Scene("workshop").DefaultView.Models["engine"].UnityModel.GameObject.GetComponent<Animation>();
                host.Type(Markers + "ap-forward");
                // Read right after the tap with no wait, so the clip must already be playing in
                // that same step.
                bool playing = engine.IsPlaying("Open");
                host.Type("wait 1.5");
                // After 1.5 s the material's "Open" value is expected at its end value 1.
                float opened = engine.GetComponent<Renderer>().material.GetFloat("Open");
                host.Type("tap UICanvas/Header/Buttons/Back");
                host.Type("wait 0.5");
                // Back is expected to play the same clip reversed, which shows as speed -1.
                float reverse = engine["Open"].speed;
                host.Type(Markers + "ap-animation");
                host.Type("tap UICanvas/Header/Buttons/Back");
                // With history="stop" on ap-animation, Back stops the clip instead of reversing
                // it.
                bool stopped = !engine.IsPlaying("Open");
                // ap-pingpong names no clip; the only check is that no "Exception" reaches the
                // log.
                host.Type(Markers + "ap-pingpong");

                Assert.True(playing);
                Assert.Equal(1f, opened);
                Assert.Equal(-1f, reverse);
                Assert.True(stopped);
                Assert.DoesNotContain("Exception", log.ToString());
            }
        }

        [Fact]
        public void ModelFocusAndPanoPointsFrameTheirModel()
        {
            // AddToConfig puts the new action point in front of every occurrence of the ap-custom
            // element.
            using (HostSession host = Workshop(content => AddToConfig(content, "<actionpoint id=\"ap-custom\"",
                "<actionpoint id=\"ap-pano\" pos=\"3/1/0\" action=\"viewpoint\" actionparameter=\"workshop-pano\"/>")))
            {
                VRSceneController controller = Scene("workshop").VRController;
                host.Type(Markers + "ap-focuspoint");
                host.Type("wait 2");
                // Camera distance after the focus point, taken before the pano point changes the
                // camera.
                float distance = Vector3.Distance(controller.CameraController.Position, controller.CameraController.LookAt);
                // The assertion treats fov as vertical: the engine's height 1.5 at 0.6 of the
                // screen needs 2.5 units visible. With fov 60, tan 30° ≈ 0.577, so distance ≈ 2.5
                // / 1.155 ≈ 2.17.
                float fov = controller.CameraController.FieldOfView;
                host.Type(Markers + "ap-pano");
                host.Type("wait 2");

                // the engine (2 x 1.5 on a 4:3 screen) fills 0.6 of the screen's height and width
                Assert.Equal(1.5f / (2f * 0.6f * Mathf.Tan(fov * Mathf.Deg2Rad / 2f)), distance, 2);
                // After the pano point the field of view must stay a usable angle.
                Assert.InRange(controller.CameraController.FieldOfView, 1f, 179f);
            }
        }

        [Fact]
        public void AFocusPointInAnotherSceneFliesThereAndThenTakesDrags()
        {
            // The marker goes in front of the stand modelref, so it shows in the scene behind the
            // second scene button, while its target viewpoint belongs to the workshop.
            using (HostSession host = new HostSession(null, content => AddToConfig(content, "<modelref id=\"stand\" loadlevel=\"ViewShow\"/>",
                "<actionpoint id=\"ap-f-fp\" pos=\"0/1/0\" action=\"focuspoint\" actionparameter=\"engine-front\"/>")))
            {
                host.Type("tap MainMenuCanvas/Buttons/SceneButton(Clone)#2");
                host.Type("wait 2");
                host.Type("tap VRSceneLayer(Clone)/actionPointsContent/ap-f-fp");
                host.Type("wait 3");
                VRSceneController workshop = Scene("workshop").VRController;
                FocusPoint focusPoint = (FocusPoint)Scene("workshop").MagicLensApp.ViewPoints["engine-front"];
                Quaternion flown = workshop.CameraController.Rotation;
                // Under 0.01 from the focus point's camera position means the flight ended on its
                // target.
                float offTarget = Vector3.Distance(focusPoint.CameraPosition, workshop.CameraController.Position);
                host.Type("drag BackgroundCanvas/BackgroundImage 300 0");
                host.Type("wait 1");

                // The camera lerp must have finished, or it would override the drag that follows.
                Assert.False(workshop.IsCameraLerpActive);
                Assert.True(offTarget < 0.01f);
                // A later drag must still turn the camera, so the flight left input working.
                Assert.True(Turn(flown, workshop.CameraController.Rotation) > 0.01f);
            }
        }

        [Fact]
        public void APanoPointReachedFromAnotherSceneTakesItsModelsPanorama()
        {
            using (HostSession host = new HostSession(null, content => AddToConfig(content, "<modelref id=\"stand\" loadlevel=\"ViewShow\"/>",
                "<actionpoint id=\"ap-f-pano\" pos=\"0/1/0\" action=\"viewpoint\" actionparameter=\"workshop-pano\"/>")))
            {
                host.Type("tap MainMenuCanvas/Buttons/SceneButton(Clone)#2");
                host.Type("wait 2");
                host.Type("tap VRSceneLayer(Clone)/actionPointsContent/ap-f-pano");
                host.Type("wait 3");
                // The cast throws if the workshop camera did not switch to a free-look controller,
                // which fails the test.
                FreeLookCameraController pano = (FreeLookCameraController)Scene("workshop").VRController.CameraController;

                // the chassis' PanoramaBehaviour: rotation 0, its range narrowed by half the field of view (the
                // config's startrotation 90 and range -180/180 stand only for a model without one)
                Assert.Equal(0f, pano.Rotation.eulerAngles.y, 1);
                Assert.InRange(pano.HorizontalRange.y, 1f, 179f);
            }
        }

        [Fact]
        public void AMarkerMadeFromAModelIsTappedLikeTheOthers()
        {
            // Adds modelref="engine" to the action point at pos 1/2/0 with action animation,
            // making ap-animation a marker built from the model.
            using (HostSession host = Workshop(content => AddToConfig(content, " pos=\"1/2/0\" action=\"animation\"", " modelref=\"engine\"")))
            {
                // The model-made marker must still be listed as a button.
                Assert.Contains("  actionPointsContent/ap-animation [button]\n", host.Type("screen"));
                host.Type(Markers + "ap-animation");

                Assert.True(Scene("workshop").DefaultView.Models["engine"].UnityModel.GameObject.GetComponent<Animation>().IsPlaying("Open"));
                Assert.DoesNotContain("Could not autocreate collider", log.ToString());
            }
        }

        [Fact]
        public void SwitchingScenesBackAndForthLeadsBackToTheMainMenuOnce()
        {
            using (HostSession host = new HostSession())
            {
                // The main menu has no history, so no Back button.
                Assert.DoesNotContain("Buttons/Back", host.Type("screen"));
                host.Type("tap MainMenuCanvas/Buttons/SceneButton(Clone)");
                host.Type("wait 2");
                // ap-scene switches to another scene, which must add a Back button.
                host.Type(Markers + "ap-scene");
                host.Type("wait 3");
                Assert.Contains("Header/Buttons/Back [button]", host.Type("screen"));
                host.Type("tap UICanvas/Header/Buttons/ViewMenu");
                host.Type("wait 1");
                // Picks a view from the view menu; after that a single Escape must reach the main
                // menu with one layer left.
                host.Type("tap UICanvas/Header/Buttons/ViewMenu/HierarchicalMenu(Clone)/Panel/Scroll/Items/Mask/Content/Item(Clone)");
                host.Type("wait 3");
                host.Type("key Escape");
                host.Type("wait 3");

                Assert.IsType<MainMenuLayer>(Layers().Peek());
                Assert.Equal(1, Layers().Count);
            }
        }

        [Fact]
        public void AReplacingSceneClosedByEscapeLeavesNoHistoryOfTheSceneItReplaced()
        {
            using (HostSession host = Workshop())
            {
                // ap-scene replaces the current scene; Escape then closes it.
                host.Type(Markers + "ap-scene");
                host.Type("wait 3");
                host.Type("key Escape");
                host.Type("wait 3");
                host.Type("tap MainMenuCanvas/Buttons/SceneButton(Clone)#2");
                host.Type("wait 2");

                // Opening a scene afresh must show no Back, so closing the replacing scene left no
                // history entry behind.
                Assert.DoesNotContain("Buttons/Back", host.Type("screen"));
            }
        }

        [Fact]
        public void APlaybookGivesBackItsUnityLayerAndTheViewMenu()
        {
            using (HostSession host = Workshop())
            {
                host.Type(Markers + "ap-playbook");
                host.Type("wait 2");
                // Culling mask of the grid menu's first camera on the first opening; a second
                // opening must get the same value after the layer was given back.
                int first = UnityEngine.Object.FindObjectOfType<GridMenuRendererLayerBehaviour>().Cameras[0].cullingMask;
                host.Type("key Escape");
                host.Type("wait 2");
                host.Type(Markers + "ap-slideshow");
                host.Type("wait 2");
                host.Type("key Escape");
                host.Type("wait 2");
                // Dump taken after the slideshow closed; the view menu button must be back with
                // its inactive sprite.
                string screen = host.Type("screen");
                host.Type(Markers + "ap-playbook");
                host.Type("wait 2");
                int second = UnityEngine.Object.FindObjectOfType<GridMenuRendererLayerBehaviour>().Cameras[0].cullingMask;

                Assert.Equal(first, second);
                Assert.Contains("Header/Buttons/ViewMenu [image: inactiveSprite] [button]\n", screen);
            }
        }

        [Fact]
        public void HomeFromAPlaybookReturnsToTheMainMenu()
        {
            using (HostSession host = Workshop())
            {
                host.Type(Markers + "ap-playbook");
                host.Type("wait 2");
                host.Type("tap UICanvas/Header/Buttons/MagicLensMenu");
                host.Type("wait 1");
                // The first MagicLensMenu item is expected to lead home from inside the playbook.
                host.Type("tap UICanvas/Header/Buttons/MagicLensMenu/HierarchicalMenu(Clone)/Panel/Scroll/Items/Mask/Content/Item(Clone)");
                host.Type("wait 3");

                Assert.IsType<MainMenuLayer>(Layers().Peek());
                Assert.DoesNotContain("Exception", log.ToString());
            }
        }

        /// <summary>The only layer popped fades out and leaves an empty stack that takes the next push.</summary>
        [Fact]
        public void PoppingTheOnlyLayerLeavesAStackThatShowsTheNextOne()
        {
            using (HostSession host = new HostSession())
            {
                IMLLayer mainMenu = Layers().Peek();
                // Pops the only layer; the wait lets its fade-out finish.
                Layers().Pop(mainMenu);
                host.Type("wait 2");
                Assert.Equal(0, Layers().Count);
                // The same instance is pushed again onto the now empty stack.
                Layers().Push(mainMenu);
                host.Type("wait 2");

                Assert.Contains("MainMenuCanvas", host.Type("screen"));
                Assert.DoesNotContain("Exception", log.ToString());
            }
        }

        /// <summary>After a resize the background below a layer is drawn anew at the new size, the old one is
        /// released, and the layers below stay off.</summary>
        [Theory]
        [InlineData("")]
        [InlineData("Blur")]
        public void TheBackgroundKeepsTheLayersBelowOffAfterAResizeAndReleasesTheOldOne(string blur)
        {
            // renderstrategy="StaticBackground" becomes "StaticBlurBackground" with "Blur"
            using (HostSession host = Workshop(content => AddToConfig(content, "Background\"/>", blur)))
            {
                host.Type(Markers + "ap-slideshow");
                host.Type("wait 2");
                Material background = UnityEngine.Object.FindObjectOfType<SlideshowBehaviour>().BackgroundImage.material;
                Texture before = background.GetTexture("_BackgroundTex");
                // Changes the screen size while the slideshow is open, which is what triggers the
                // resize.
                EngineHost.SetScreen(1536, 2048, 264f);
                host.Type("wait 1");

                // The scene's camera below the slideshow must stay off after the resize.
                Assert.False(((VRSceneLayer)Scene("workshop").Controller.Layer).VirtualObjectsCamera.enabled);
                Assert.DoesNotContain("actionPointsContent", host.Type("screen"));
                // Unity's overloaded == reports a destroyed object as null, so this shows the old
                // texture was released.
                Assert.True(before == null);
                Assert.False(background.GetTexture("_BackgroundTex") == null);
            }
        }

        /// <summary>
        /// Opens a session, enters the first scene and waits 2 s for its transition; the caller
        /// owns disposing the session.
        /// </summary>
        private static HostSession Workshop(Action<string> prepareContent = null)
        {
            HostSession host = new HostSession(null, prepareContent);
            host.Type("tap MainMenuCanvas/Buttons/SceneButton(Clone)");
            host.Type("wait 2");
            return host;
        }

        /// <summary>
        /// Inserts element in front of every occurrence of before; e.g. before "Background\"/&gt;"
        /// with element "Blur" turns "StaticBackground\"/&gt;" into "StaticBlurBackground\"/&gt;".
        /// </summary>
        private static void AddToConfig(string content, string before, string element)
        {
            Replace(Path.Combine(content, "mlc_config.xml"), before, element + before);
        }

        private static void Replace(string file, string text, string replacement)
        {
            // Reads and rewrites the whole file, replacing all occurrences.
            File.WriteAllText(file, File.ReadAllText(file).Replace(text, replacement));
        }

        private static VRScene Scene(string id)
        {
            // Scenes[id] is cast to VRScene; an id for another scene type throws here.
            return (VRScene)UnityEngine.Object.FindObjectOfType<MagicLensSetup>().MagicLensApp.Scenes[id];
        }

        /// <summary>How far the view direction moved between two rotations.</summary>
        private static float Turn(Quaternion from, Quaternion to)
        {
            // Distance between the two forward vectors: 0 for the same direction, about 1.414 for
            // a 90° turn, 2 for opposite; a roll about the forward axis counts as 0.
            return Vector3.Distance(from * Vector3.forward, to * Vector3.forward);
        }

        private static MLLayerStack Layers()
        {
            // The stack is found through the LayerStackManager component in the running scene.
            return UnityEngine.Object.FindObjectOfType<LayerStackManager>().LayerStack;
        }
    }
}
