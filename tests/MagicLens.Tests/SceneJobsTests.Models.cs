/*
 * Tests the host scene's parts through HostSession's typed commands ("tap", "wait", "key",
 * "screen", "resume") and through direct API calls on the resolved app. The parts covered are the
 * tree and grid menus, views, model materials, slideshows and the scene cameras, session entries,
 * action sets, parameters, event sequences and a full-screen image layer. Most tests drive the UI,
 * then compare the text that "screen" returns or the JSON of the saved session. Private helpers
 * resolve the app and its models, read and write private fields by reflection, and add prefabs to
 * the scene's resource list.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MagicLens.Host;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.Graphs;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;
using Lorsavo.MagicLens.MLC.Parameters;
using Lorsavo.MagicLens.MLC.Session;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    // Models, slideshows, graph renderers and parameters: the host scene's parts and the API calls no user path makes.
    public partial class SceneJobsTests
    {
        /// <summary>
        /// Path prefix for the tree's levels; tests append the level index, for example TreeLevel0,
        /// TreeLevel1.
        /// </summary>
        private const string Level = "TreeContent/TreeLevel";
        /// <summary>
        /// Path prefix for the first grid page's items; tests append the item index, for example
        /// Item0.
        /// </summary>
        private const string GridItem = "GridMenuRendererCanvas/Pages/Content/Page0/Grid/Item";

        [Fact]
        public void TheTreeMenuShowsItsStartNodesOpensALevelOnATapAndClosesItOnBackAndOnHome()
        {
            using (HostSession host = new HostSession(new MagicLensScene.Options { ConfigResourceId = "mlc_config_tree.xml" }))
            {
                string start = host.Type("screen");
                host.Type("tap TreeRendererLayer(Clone)/" + Level + "0/TreeNode(Clone)/Icon");
                host.Type("wait 2");
                string opened = host.Type("screen");
                host.Type("tap UICanvas/Header/Buttons/Back");
                host.Type("wait 2");

                // The screen text puts two spaces before each element path, marks buttons with
                // [button], and puts each child four spaces deep.
                Assert.Contains("  " + Level + "0/TreeNode(Clone)/Icon [button]\n    Image [image: images/graph/node.png]\n", start);
                Assert.Contains("    Label \"Start\"\n", start);
                Assert.Contains("    Label \"Machines\"\n", opened);
                Assert.Contains("    Label \"Introduction\"\n", opened);
                // After Back, the level's "Machines" node must be gone from the screen.
                Assert.DoesNotContain("Machines", host.Type("screen"));
                Assert.DoesNotContain("Exception", log.ToString());

                // Home from the level's slideshow closes the level and leaves no back entry for it
                host.Type("tap TreeRendererLayer(Clone)/" + Level + "0/TreeNode(Clone)/Icon");
                host.Type("wait 2");
                // "#2" selects the second clone with the same name on that level.
                host.Type("tap TreeRendererLayer(Clone)/" + Level + "1/TreeNode(Clone)#2/Icon");
                host.Type("wait 3");
                host.Type("tap " + FileBrowserTests.Menu);
                host.Type("wait 1");
                host.Type("tap " + FileBrowserTests.MenuItem);
                host.Type("wait 3");
                // With no back entry left, the header shows no Back button.
                Assert.DoesNotContain("Header/Buttons/Back", host.Type("screen"));
            }
        }

        /// <summary>A leaf whose action is a view shows that view's scene from the main menu; Back returns to the tree.</summary>
        [Fact]
        public void ATreeLeafForAViewShowsItsSceneAtThatViewAndBackReturnsToTheTree()
        {
            // The content folder is edited before the host starts, so the leaf's action becomes
            // the view workshop.overview instead of the scene workshop.
            using (HostSession host = new HostSession(new MagicLensScene.Options { ConfigResourceId = "mlc_config_tree.xml" }, content =>
                Replace(Path.Combine(content, "mlc_config_tree.xml"), "action=\"scene\" actionparameter=\"workshop\"", "action=\"view\" actionparameter=\"workshop.overview\"")))
            {
                // Taps the first node on each of the three levels; the third tap triggers the
                // leaf's view action.
                for (int level = 0; level < 3; level++)
                {
                    host.Type("tap TreeRendererLayer(Clone)/" + Level + level + "/TreeNode(Clone)/Icon");
                    host.Type("wait 2");
                }
                string shown = host.Type("screen");
                host.Type("tap UICanvas/Header/Buttons/Back");
                host.Type("wait 3");

                Assert.Contains("Header/Breadcrumbs/Label \"Overview\"", shown);
                // After Back, the tree is shown again at the level the leaf was opened from,
                // TreeLevel2.
                Assert.Contains(Level + "2/TreeNode(Clone)/Icon", host.Type("screen"));
                Assert.DoesNotContain("Exception", log.ToString());
            }
        }

        [Fact]
        public void HidingTheShownViewTwiceLeavesTheSceneWithoutAView()
        {
            using (HostSession host = Workshop())
            {
                View overview = Scene("workshop").DefaultView;
                overview.Hide();
                // A second Hide of a view that is already hidden must leave no view active.
                overview.Hide();

                Assert.Null(Scene("workshop").ActiveView);
            }
        }

        [Fact]
        public void EachModelIsDrawnWithTheMaterialOfItsType()
        {
            using (HostSession host = Workshop())
            {
                // StartsWith lets the material's name carry a suffix after the type name.
                Assert.StartsWith("ModelTypeVirtual", Model("engine").GetComponent<Renderer>().sharedMaterial.name);
                Assert.StartsWith("ModelTypeReal", Model("chassis").GetComponent<Renderer>().sharedMaterial.name);
            }
        }

        [Fact]
        public void TheSceneCamerasSwitchOffUnderASlideshowAndComeBackAfterIt()
        {
            using (HostSession host = Workshop(content => FileBrowserTests.Files(content, "Pictures/a.png")))
            {
                GameObject camera = ((VRSceneLayer)Scene("workshop").Controller.Layer).VirtualObjectsCamera.gameObject;
                host.Type(Markers + "ap-slideshow");
                host.Type("wait 2");
                // The camera's own flag is read under the slideshow and again after Escape; it
                // must be off during the slideshow and on after it.
                bool underSlideshow = camera.activeSelf;
                host.Type("key Escape");
                host.Type("wait 2");

                Assert.False(underSlideshow);
                Assert.True(camera.activeSelf);

                // a picture opened in the file browser over the slideshow is a second slideshow
                host.Type(Markers + "ap-slideshow");
                host.Type("wait 2");
                FileBrowserTests.OpenBrowser(host);
                // Two directory taps reach Pictures; the file tap opens a.png as the second
                // slideshow.
                FileBrowserTests.Then(host, "tap " + FileBrowserTests.Page + "/Directory(Clone)");
                FileBrowserTests.Then(host, "tap " + FileBrowserTests.Page + "/Directory(Clone)");
                FileBrowserTests.Then(host, "tap " + FileBrowserTests.Page + "/File(Clone)");
                FileBrowserTests.Then(host, "key Escape");
                FileBrowserTests.Then(host, "key Escape");
                FileBrowserTests.Then(host, "key Escape");
                // After three Escapes, the camera must be on again, so closing the inner slideshow
                // must not leave it off.
                Assert.True(camera.activeSelf);
            }
        }

        [Fact]
        public void TheSlideshowsFullScreenHidesHeaderAndFooterUntilTappedAgain()
        {
            using (HostSession host = Workshop())
            {
                host.Type(Markers + "ap-slideshow");
                host.Type("wait 2");
                host.Type("tap SlideshowCanvas/Pages");
                host.Type("wait 2");
                string fullScreen = host.Type("screen");
                host.Type("tap SlideshowCanvas/Pages");
                host.Type("wait 2");
                string again = host.Type("screen");

                // In full screen, no Header or Footer path appears; a second tap on the pages
                // brings both back.
                Assert.DoesNotContain("Header/", fullScreen);
                Assert.DoesNotContain("Footer/", fullScreen);
                Assert.Contains("Header/Buttons/Back [button]", again);
                Assert.Contains("Footer/Last [button]", again);
            }
        }

        [Fact]
        public void ATapAtAQuarterOfTheVideoSliderSeeksToAQuarterOfTheVideo()
        {
            using (HostSession host = Workshop())
            {
                SecondSlide(host);
                // The two numbers are the tap's position within the Progress element, a quarter
                // across and halfway up.
                host.Type("tap UICanvas/Footer/VideoBarMask/VideoBar/Progress 0.25 0.5");

                // Compared to one decimal place; 2.5 as a quarter of the video means a video
                // length of 10.
                Assert.Equal(2.5f, App().Slideshows["intro"].SlideshowPages[1].Controller.GetVideoPlayer().Position, 1);
            }
        }

        [Fact]
        public void TheSessionHoldsTheHideOfEachSlideshowPageTheLastOneIncluded()
        {
            using (HostSession host = Workshop())
            {
                SecondSlide(host);
                host.Type("key Escape");
                host.Type("wait 2");
                string entries = SessionEntries(host);

                // Both pages of the intro slideshow must record a hide (actionType 1), including
                // page 2, which was still open when Escape closed the slideshow.
                Assert.Contains("\"entryType\":\"SlideshowPage\",\"id\":\"intro 1\",\"actionType\":1", entries);
                Assert.Contains("\"entryType\":\"SlideshowPage\",\"id\":\"intro 2\",\"actionType\":1", entries);
            }
        }

        /// <summary>Saves the running session and gives its entries as JSON.</summary>
        private static string SessionEntries(HostSession host)
        {
            ISessionManager sessions = IoCContainer.Instance.Resolve<ISessionManager>();
            sessions.SaveSession();
            // The load is asynchronous; the wait lets it resolve, and entries stays null if it has
            // not resolved by then.
            string entries = null;
            sessions.LoadSessionEntries(sessions.CurrentSession).OnResolved(read => entries = JsonUtility.ToJson(read));
            host.Type("wait 0.5");
            return entries;
        }

        [Fact]
        public void TheSessionHoldsADocumentsShowAndItsHideWhenTheUserComesBackFromTheViewer()
        {
            using (HostSession host = Workshop())
            {
                host.Type(Markers + "ap-document");
                host.Type("wait 1");
                // "resume" brings the app back from the document viewer, and that return must
                // record the document's hide (actionType 1) after its show (actionType 0).
                host.Type("resume");
                string entries = SessionEntries(host);

                Assert.Contains("\"entryType\":\"OpenDocument\",\"id\":\"documents/manual.pdf\",\"actionType\":0", entries);
                Assert.Contains("\"entryType\":\"OpenDocument\",\"id\":\"documents/manual.pdf\",\"actionType\":1", entries);
            }
        }

        [Fact]
        public void APlaybookClosedAtASubLevelReopensAtItsStartLevelAndStillOpensItsFolders()
        {
            using (HostSession host = Workshop())
            {
                host.Type(Markers + "ap-playbook");
                host.Type("wait 2");
                // Opens the first folder, then Escape closes the playbook while it is still at
                // that sub-level.
                host.Type("tap " + GridItem + "0");
                host.Type("wait 2");
                host.Type("key Escape");
                host.Type("wait 2");
                host.Type(Markers + "ap-playbook");
                host.Type("wait 2");
                host.Type("tap " + GridItem + "0");
                host.Type("wait 2");

                string screen = host.Type("screen");
                // After reopening, tapping the first item again must open the same folder. That is
                // only possible if the playbook restarted at its start level.
                Assert.Contains("Item0/Label \"Machines\"\n", screen);
                Assert.Contains("Item1/Label \"Introduction\"\n", screen);
                host.Type("tap UICanvas/Header/Buttons/Back");
                host.Type("wait 2");
                Assert.Contains("Item0/Label \"Start\"\n", host.Type("screen"));
                // The log must hold no "Menu item count" line from the reopened grid.
                Assert.DoesNotContain("Menu item count", log.ToString());

                // an item given another entry before its thumbnail came shows the new entry's background only
                GridMenuItemBehaviour item = GameObject.Find(GridItem + "0").GetComponent<GridMenuItemBehaviour>();
                // The first entry has a thumbnail that loads later. The second entry has none and
                // uses a gray background, so the late thumbnail must not be applied.
                item.SetMenuItem(new GridMenuItem { Node = new Node("a", "A", false, "images/thumbs/factory.png") });
                item.SetMenuItem(new GridMenuItem { Node = new Node("b", "B", false, null), BackgroundColor = Color.gray });
                host.Type("wait 1");
                Assert.DoesNotContain("factory.png", host.Type("screen"));
            }
        }

        [Fact]
        public void AMainMenuGridOnThePlaybooksGraphStillOpensItsFoldersAfterThePlaybookWasShown()
        {
            string config = "mlc_config.xml";
            // The config is edited so the main menu renders the playbook graph through a new,
            // empty grid renderer with the id mainGrid. That renderer is inserted before the
            // existing one.
            using (HostSession host = new HostSession(null, content => File.WriteAllText(Path.Combine(content, config), File.ReadAllText(Path.Combine(content, config))
                .Replace("<mainmenu>", "<mainmenu graph=\"playbook\" graphrenderer=\"mainGrid\">").Replace("<gridmenurenderer", "<gridmenurenderer id=\"mainGrid\"/><gridmenurenderer"))))
            {
                // Three taps on the first item go down through the playbook graph's folders in the
                // main menu.
                host.Type("tap " + GridItem + "0");
                host.Type("wait 2");
                host.Type("tap " + GridItem + "0");
                host.Type("wait 2");
                host.Type("tap " + GridItem + "0");
                host.Type("wait 3");
                host.Type(Markers + "ap-playbook");
                host.Type("wait 2");
                host.Type("key Escape");
                host.Type("wait 2");
                host.Type("key Escape");
                host.Type("wait 2");
                host.Type("tap UICanvas/Header/Buttons/Back");
                host.Type("wait 2");
                host.Type("tap " + GridItem + "0");
                host.Type("wait 2");

                // After the playbook is shown and closed and Back is taken, the main menu grid
                // must still open its first folder, whose first item is "Workshop".
                Assert.Contains("Item0/Label \"Workshop\"\n", host.Type("screen"));
            }
        }

        [Fact]
        public void SwitchingActionSetsShowsAndHidesOnlyTheirDifference()
        {
            using (HostSession host = new HostSession())
            {
                GameObject robot = new GameObject("Robot");
                // The robot is kept inactive so its components do not start while it only serves
                // as a prefab.
                robot.SetActive(false);
                List<ActionConfigBehaviour> configs = new List<ActionConfigBehaviour>();
                for (int i = 0; i < 3; i++)
                {
                    ActionConfigBehaviour config = new GameObject("as" + i).AddComponent<ActionConfigBehaviour>();
                    config.transform.SetParent(robot.transform);
                    config.ActionPointId = "robot-as" + i;
                    config.LabelId = "label_open";
                    config.ActionName = "act" + i;
                    config.ModelReference = "";
                    configs.Add(config);
                }
                robot.AddComponent<ActionSetBehaviour>().ActionSets = new List<ActionSet>
                {
                    new ActionSet { Id = "A", ActionConfigurations = configs.GetRange(0, 2) },
                    new ActionSet { Id = "B", ActionConfigurations = configs.GetRange(1, 2) }
                };
                AddPrefabResource("robot", robot);
                // "#2" taps the second scene button, the scene that holds the robot prefab.
                host.Type("tap MainMenuCanvas/Buttons/SceneButton(Clone)#2");
                host.Type("wait 2");
                UnityModel model = App().UnityModels["robot"];
                model.ShowActionSet("A");
                host.Type("wait 1");
                string a = host.Type("screen");
                model.SwitchActionSet("A", "B");
                host.Type("wait 1");
                string b = host.Type("screen");
                string acted = null;
                // Subscribed after the switch, so only the tap on as2 sets acted.
                model.ActionSetEvent += (sender, e) => acted = e.ActionName;
                host.Type(Markers + "robot-as2");
                model.HideActionSet("B");
                host.Type("wait 2");

                Assert.Contains("/robot-as0 [button]", a);
                Assert.Contains("/robot-as1 [button]", a);
                Assert.DoesNotContain("robot-as2", a);
                Assert.DoesNotContain("robot-as0", b);
                Assert.Contains("/robot-as1 [button]", b);
                Assert.Contains("/robot-as2 [button]", b);
                Assert.Equal("act2", acted);
                // Hiding B removes every remaining robot-as marker.
                Assert.DoesNotContain("robot-as", host.Type("screen"));
            }
        }

        [Fact]
        public void ParametersFollowTheViewAndTheOverridesWithTheirEventsAndBindings()
        {
            using (HostSession host = new HostSession())
            {
                ParameterManager parameters = IoCContainer.Instance.Resolve<ParameterManager>();
                List<string> events = new List<string>();
                // The event lists record each parameter change in order, with its kind of
                // alteration.
                parameters.GetEvent("highlight").ParameterChangedEvent += (sender, e) => events.Add("highlight " + e.Alteration);
                parameters.GetEvent("machines").ParameterChangedEvent += (sender, e) => events.Add("machines " + e.Alteration);
                Bound bound = new Bound();
                ParameterBinder binder = new ParameterBinder(bound);
                // Bind writes the bound parameters into the fields marked with ParameterBinding;
                // Unbind resets those fields, so machines reads 0 and title reads null at the end.
                binder.Bind();
                host.Type("tap MainMenuCanvas/Buttons/SceneButton(Clone)");
                host.Type("wait 2");
                int floor = parameters.GetValue<int>("floor");
                // The override sets machines to 7 and raises one ValueChanged. Removing it later
                // restores the view's value of 4 and raises a second ValueChanged.
                parameters.SetOverrideParameter("machines", 7);
                int overridden = bound.machines;
                string title = bound.title;
                // The view change from ap-view removes highlight, which opening the scene had
                // added.
                host.Type(Markers + "ap-view");
                host.Type("wait 2");
                parameters.RemoveOverrideParameter("machines");
                binder.Unbind();

                Assert.Equal(1, floor);
                Assert.Equal(7, overridden);
                Assert.Null(parameters["highlight"]);
                Assert.Equal(4, parameters.GetValue<int>("machines"));
                Assert.Equal(new[] { "highlight Added", "machines ValueChanged", "highlight Removed", "machines ValueChanged" }, events);
                Assert.Equal(0, bound.machines);
                Assert.Equal("MagicLens Demo", title);
                Assert.Null(bound.title);
            }
        }

        [Fact]
        public void AnEventSequenceCallsItsHandlersAtTheirTimes()
        {
            EngineHost.Reset();
            GameObject holder = new GameObject("Sequence");
            holder.SetActive(false);
            // The handlers are registered while the holder is inactive, so the sequence starts
            // counting only once it is activated.
            EventSequence sequence = holder.AddComponent<EventSequence>();
            List<string> fired = new List<string>();
            sequence[0.5f].ActionTimeReachedEvent += (sender, e) => fired.Add("first " + e.Time);
            // The same time gives the same entry, so both handlers at 0.5 fire together, in the
            // order they were added.
            sequence[0.5f].ActionTimeReachedEvent += (sender, e) => fired.Add("second " + e.Time);
            sequence[1.2f].ActionTimeReachedEvent += (sender, e) => fired.Add("last " + e.Time);
            holder.SetActive(true);

            // Trace: 0.45 s passes nothing; 0.55 s fires both handlers at 0.5; 1.25 s fires the
            // handler at 1.2.
            EngineHost.RunFor(0.45f);
            Assert.Empty(fired);
            EngineHost.RunFor(0.1f);
            Assert.Equal(new[] { "first 0.5", "second 0.5" }, fired);
            EngineHost.RunFor(0.7f);
            Assert.Equal("last 1.2", fired[2]);
            EngineHost.Reset();
        }

        [Fact]
        public void AFullScreenImageHidesTheFooterUntilItIsTapped()
        {
            using (HostSession host = Workshop())
            {
                host.Type(Markers + "ap-slideshow");
                host.Type("wait 2");
                // The full-screen layer is assembled by hand over the open slideshow: first an
                // inactive root, then its behaviour and a camera, and only then is the layer
                // initialised with the scene's layer stack.
                GameObject root = new GameObject("FullScreenLayer");
                root.SetActive(false);
                FullScreenLayerBehaviour behaviour = root.AddComponent<FullScreenLayerBehaviour>();
                GameObject camera = new GameObject("FullScreenCamera", typeof(Camera));
                camera.transform.SetParent(root.transform);
                EngineHost.LoadScene(root);
                behaviour.Cameras.Add(camera.GetComponent<Camera>());
                FullScreenLayer layer = new FullScreenLayer();
                layer.InitializeLayer(Layers(), behaviour);
                layer.Show(Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), Vector2.zero));
                host.Type("wait 2");
                string shown = host.Type("screen");
                // The tap on the image closes the layer; the slideshow is on top of the stack
                // again and its footer icons come back.
                host.Type("tap FullScreenLayer/imageCtrl");
                host.Type("wait 2");

                Assert.DoesNotContain("Footer/", shown);
                Assert.IsType<SlideshowLayer>(Layers().Peek());
                Assert.Contains("Footer/Icons/Group/Icon_0", host.Type("screen"));
            }
        }

        /// <summary>
        /// Target for ParameterBinder. Each field carries its parameter name in ParameterBinding,
        /// and the asserts read the fields back.
        /// </summary>
        private class Bound
        {
            [ParameterBinding("machines")]
            public int machines;

            [ParameterBinding("title")]
            public string title;
        }

        /// <summary>Opens the intro slideshow at its second page, the video.</summary>
        private static void SecondSlide(HostSession host)
        {
            host.Type(Markers + "ap-slideshow");
            host.Type("wait 2");
            host.Type("key RightArrow");
            host.Type("wait 2");
        }

        /// <summary>
        /// The MagicLensApp of the setup resolved from IoCContainer, which gives access to scenes,
        /// slideshows and models by id.
        /// </summary>
        private static MagicLensApp App()
        {
            return IoCContainer.Instance.Resolve<IMagicLensSetup>().MagicLensApp;
        }

        private static GameObject Model(string id)
        {
            return App().UnityModels[id].GameObject;
        }

        /// <summary>Adds a model prefab to the scene's prefab resources, as the Unity scene's list would hold it.</summary>
        private static void AddPrefabResource(string id, GameObject prefab)
        {
            // The loader keeps its prefabs in a private object with parallel keys and values
            // lists. Both get the new entry, so index i of keys still names index i of values.
            object resources = Field(UnityEngine.Object.FindObjectOfType<PrefabResourceLoader>(), "prefabResources");
            ((List<string>)Field(resources, "keys")).Add(id);
            ((List<GameObject>)Field(resources, "values")).Add(prefab);
        }

        /// <summary>
        /// Reads a private instance field declared on the target's runtime type, the read
        /// counterpart of SetField.
        /// </summary>
        private static object Field(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }
    }
}
