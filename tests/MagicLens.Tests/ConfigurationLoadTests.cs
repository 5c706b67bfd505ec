/*
 * Each test gets a new instance, so it starts from a freshly built service container and a new
 * temp folder. Load writes the XML into the streaming folder and starts DataFormatManager loading
 * it. It picks up the finished MagicLensApp from ConfigChangedEvent while EngineHost runs frames,
 * then runs InitializeControllerVisitor over the app before any assertion reads a Controller. The
 * one Config string covers every entity kind the tests check: scenes, views, templates, menus,
 * slideshows, graphs and each action keyword. Dispose resets the engine and deletes the folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.Tracker;
using Lorsavo.MagicLens.Core.UI.VideoPlayer;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.MLC.DataFormat;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;
using Lorsavo.MagicLens.MLC.Parameters;
using Lorsavo.MagicLens.MLC.Session;
using Lorsavo.MagicLens.MLC.Session.Json;
using TinyIoC;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    // An MLC configuration (version 2) loads into MagicLensApp with each entity and its controller, as MagicLensSetup
    // loads it; view templates, the version check and the action keywords.
    public class ConfigurationLoadTests : IDisposable
    {
        /// <summary>
        /// One document holds every case the tests read back. It has three scenes, and only table
        /// carries trackername and targets. The station view template uses [view], [scene] and
        /// [key] placeholders. The model robot has no attributes, one action point uses the unknown
        /// keyword teleport, and decimals such as 2.5 and 0.1/0.2/0.3 serve the culture test.
        /// Vectors and ranges are written as slash-separated numbers.
        /// </summary>
        private const string Config = @"<mlc version='2'>
  <settings clearcolor='0.1/0.2/0.3' modelloadlevel='SceneShow' renderstrategy='SimpleForward'/>
  <logo>images/logo.png</logo>
  <languages default='de'><language code='en' label='English'/><language code='de' label='Deutsch'/></languages>
  <mainmenu menuref='mainmenu' graph='g' graphrenderer='grid'>
    <scenes><scene sceneref='factory'/><scene sceneref='hall'/><scene sceneref='table'/></scenes>
  </mainmenu>
  <models>
    <model id='machine' assetbundlepath='bundles/machine' modelpath='Machine' pos='1/2/3' type='Toon'/>
    <model id='robot'/>
  </models>
  <slideshows>
    <slideshow id='intro' name='Intro'>
      <page><row><text>Welcome</text><image src='images/a.png'/></row>
        <row><video src='videos/b.mp4' loop='true'><bookmarks><bookmark time='1.5'/><bookmark time='4'/></bookmarks></video></row></page>
      <page><row><text>Bye</text></row></page>
    </slideshow>
  </slideshows>
  <parameters><param id='speed' value='2.5' type='float'/><param id='title' value='Demo' type='string'/></parameters>
  <viewtemplates>
    <viewtemplate id='station'>
      <modelref id='robot' loadlevel='ViewShow'/>
      <actionpoint id='[view]_info' action='slideshow' actionparameter='[key]' label='[scene]: [key]' icon='icons/[key].png'/>
      <focuspoint id='[view]_focus' name='Focus [key]' screencoverage='0.5'/>
    </viewtemplate>
  </viewtemplates>
  <scenes>
    <scene id='factory' name='Factory' thumb='thumbs/factory.png' defaultview='overview'>
      <camerasettings nearPlane='0.5' farPlane='500' pos='0/5/-5' lookat='0/0/0' horizontalRange='-90/90' verticalRange='-30/60'/>
      <parameters><param id='floors' value='3' type='int'/></parameters>
      <views>
        <view id='overview' name='Overview' menuref='viewmenu'>
          <modelref id='machine'/>
          <actionpoint id='slideshow' action='slideshow' actionparameter='intro' pos='1/0/0' scale='2'/>
          <actionpoint id='viewpoint' action='viewpoint' actionparameter='pano'/>
          <actionpoint id='focuspoint' action='focuspoint' actionparameter='fp'/>
          <actionpoint id='scene' action='scene' actionparameter='hall'/>
          <actionpoint id='view' action='view' actionparameter='hall.hall_main'/>
          <actionpoint id='animation' action='animation' actionparameter='Open' history='reverse'/>
          <actionpoint id='animationForward' action='animationForward' actionparameter='Open'/>
          <actionpoint id='animationReverse' action='animationReverse' actionparameter='Open'/>
          <actionpoint id='animationPingPong' action='animationPingPong' actionparameter='Open'/>
          <actionpoint id='document' action='document' actionparameter='docs/manual.pdf'/>
          <actionpoint id='url' action='url' actionparameter='help_url'/>
          <actionpoint id='playbook' action='playbook' actionparameter='grid:g'/>
          <actionpoint id='custom' action='custom' actionparameter='hello'/>
          <actionpoint id='unknown' action='teleport' actionparameter='x'/>
          <focuspoint id='fp' name='Machine' modelref='machine' screencoverage='0.8'/>
          <panopoint id='pano' name='Panorama' pos='0/2/0' radius='3' height='2' startrotation='45'/>
          <parameters><param id='visible' value='true' type='bool'/></parameters>
        </view>
        <view id='station1' name='Station 1' viewtemplate='station'>
          <templateparameters><param key='key' value='intro'/></templateparameters>
        </view>
      </views>
    </scene>
    <scene id='hall' name='Hall'><views><view id='hall_main' name='Main'><modelref id='robot' loadlevel='StartUp'/></view></views></scene>
    <scene id='table' name='Table' trackername='tracker1'>
      <targets><targetref id='marker' defaultview='table_main'><viewref id='table_main'/></targetref></targets>
      <views><view id='table_main' name='On the table'><modelref id='machine'/></view></views>
    </scene>
  </scenes>
  <viewmenus>
    <menu id='viewmenu'><entry label='Hall' action='scene' actionparameter='hall'/>
      <submenu label='More' icon='icons/more.png'><entry label='Intro' action='slideshow' actionparameter='intro'/></submenu></menu>
    <menu id='mainmenu'><entry label='Help' action='url' actionparameter='help_url'/></menu>
  </viewmenus>
  <graphs><graph id='g'>
    <nodes><node id='n1' label='Start' startlevelnode='true'/><node id='n2' label='Factory' action='scene' actionparameter='factory'/></nodes>
    <connections><connection ref1='n1' ref2='n2'/></connections>
  </graph></graphs>
  <graphrenderers><gridmenurenderer id='grid' backgroundimage='images/bg.png'/></graphrenderers>
</mlc>";

        /// <summary>
        /// A GUID in the name keeps each test's streaming, persistent and cache folders apart from
        /// any other run's.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ml-config-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Built once per instance in the constructor; each test that loads a config calls Load
        /// exactly once, so only one ConfigChangedEvent handler is ever attached.
        /// </summary>
        private readonly DataFormatManager dataFormatManager;

        public ConfigurationLoadTests()
        {
            EngineHost.Reset();
            // Load writes mlc_config.xml into the streaming folder and passes only the file name
            // to LoadConfiguration.
            EngineHost.SetDataPaths(Path.Combine(folder, "streaming"), Path.Combine(folder, "persistent"), Path.Combine(folder, "cache"));

            // the services MagicLensSetup registers that the loader, the entities and their controllers use
            IoCContainer.Initialize(null);
            TinyIoCContainer container = IoCContainer.Instance;
            // The setup component serves twice: it is registered as IMagicLensSetup and it is the
            // object UnityProvider is created from.
            MagicLensSetup setup = new GameObject("MagicLensSetup").AddComponent<MagicLensSetup>();
            IUnityProvider unityProvider = UnityProvider.Create(setup);
            DefaultRepositoryFactory repositoryFactory = new DefaultRepositoryFactory();
            RepositoryLocalizer localizer = repositoryFactory.CreateRepositoryLocalizer(repositoryFactory.CreateMetaRepository(unityProvider));
            GameObject layers = new GameObject("LayerStackManager");
            // The layer stack's object stays inactive, so the component's Awake and per-frame
            // callbacks do not run; the loader and the controllers only need the instance.
            layers.SetActive(false);

            container.Register<IMagicLensSetup>(setup);
            container.Register(unityProvider);
            container.Register(localizer.GetRepository());
            container.Register<ILocalizationManager>(new LocalizationManager(localizer, unityProvider, "text/strings_i18n.txt"));
            container.Register(layers.AddComponent<LayerStackManager>());
            // AsSingleton makes every resolve return one shared instance, so the SceneManager
            // passed to DataFormatManager below is the same one any controller later resolves.
            container.Register<ITracker, MetaTracker>().AsSingleton();
            container.Register<SceneManager>().AsSingleton();
            container.Register<HistoryStack>().AsSingleton();
            container.Register<SlideshowManager>().AsSingleton();
            container.Register<ISessionSerialization, JsonSessionSerialization>();
            container.Register<ISessionManager, SessionManager>().AsSingleton();
            container.Register<IVideoPlayerFactory, VideoPlayerFactory>().AsSingleton();
            ResourceManager resourceManager = new ResourceManager();
            // Sprites and videos are loaded through the localized repository; the eviction
            // callbacks are empty, so nothing is destroyed when an entry leaves either cache.
            resourceManager.RegisterResourceLoader(new ResourceLoader<Sprite>(new DestroyImmediateCache<IPromise<Sprite>>((id, sprite) => { }), id => localizer.GetRepository().LoadSprite(id, true, false)));
            resourceManager.RegisterResourceLoader(new ResourceLoader<Video>(new DestroyImmediateCache<IPromise<Video>>((id, video) => { }), id => localizer.GetRepository().LoadVideo(id, true, false)));
            container.Register<IResourceManager>(resourceManager);
            container.Register<ISlideshowPageItemLoaderFactory, DefaultSlideshowPageItemLoaderFactory>().AsSingleton();
            container.Register<ISlideshowBuilderFactory, DefaultSlideshowBuilderFactory>().AsSingleton();
            container.Register<IModelFactory, DefaultModelFactory>().AsSingleton();
            container.Register<IControllerFactory, DefaultControllerFactory>().AsSingleton();

            // The loader is built from the resolved registrations, so it shares its repository,
            // model factory, scene manager and layer stack with the controllers created later in
            // Load.
            dataFormatManager = new DataFormatManager(container.Resolve<IRepository>(), container.Resolve<IModelFactory>(), null,
                unityProvider, container.Resolve<SceneManager>(), container.Resolve<LayerStackManager>());
        }

        /// <summary>
        /// xUnit calls this after each test on the instance it created for that test.
        /// </summary>
        public void Dispose()
        {
            EngineHost.Reset();
            // The recursive delete removes the streaming, persistent and cache subfolders
            // together.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AConfigLoadsIntoTheAppWithEachEntityAndItsController()
        {
            MagicLensApp app = Load(Config);

            // The version comes from the mlc element's version attribute, which is '2' here.
            Assert.Equal(2, app.Version);
            Assert.Equal("images/logo.png", app.Logo);
            Assert.Equal("de", app.DefaultLanguage);
            // Languages keep the order in which they appear in the XML, en before de.
            Assert.Equal(new[] { "en", "de" }, app.Languages.Select(l => l.Code));
            Assert.Equal(ModelLoadLevel.SceneShow, app.Settings.ModelLoadLevel);
            // Value is typed object: the float parameter needs a cast, while the int and bool
            // parameters further down are compared as boxed values.
            Assert.Equal(2.5f, (float)app.Parameters["speed"].Value);
            Assert.Equal("Demo", app.Parameters["title"].Value);

            // two VR scenes and an AR scene, each with its controller
            Assert.Equal(new[] { "factory", "hall", "table" }, app.Scenes.Select(s => s.Id));
            // The table scene, the one with trackername and targets, loads as ARScene; factory and
            // hall load as VRScene.
            VRScene factory = Assert.IsType<VRScene>(app.Scenes["factory"]);
            Assert.IsType<VRScene>(app.Scenes["hall"]);
            ARScene table = Assert.IsType<ARScene>(app.Scenes["table"]);
            Assert.True(app.HasARScene());
            Assert.Equal("Factory", factory.Name);
            Assert.Equal("thumbs/factory.png", factory.ThumbnailName);
            Assert.Equal(0.5f, factory.NearPlane);
            Assert.Equal(500f, factory.FarPlane);
            // pos '0/5/-5' becomes a Vector3, and verticalRange '-30/60' becomes the Vector2 on
            // the next line but one.
            Assert.Equal(new Vector3(0, 5, -5), factory.CameraPosition);
            Assert.Equal(new Vector2(-30, 60), factory.VerticalRange);
            Assert.Equal(3, app.Scenes["factory"].Parameters["floors"].Value);
            Assert.IsType<VRSceneController>(factory.Controller);
            Assert.IsType<ARSceneController>(table.Controller);
            Assert.Equal("tracker1", table.TrackerName);
            Target marker = Assert.Single(table.Targets);
            // The target and the view point at each other in both directions: the targetref's
            // defaultview resolves to the view, and the view's Target resolves back to the marker.
            Assert.Same(table.Views["table_main"], marker.DefaultView);
            Assert.Same(marker, table.Views["table_main"].Target);

            // views with their menu, models, action points and view points
            View overview = factory.Views["overview"];
            Assert.Same(overview, factory.DefaultView);
            // Views are collected across all scenes in document order, and the templated station1
            // is among them.
            Assert.Equal(new[] { "overview", "station1", "hall_main", "table_main" }, app.Views.Select(v => v.Id));
            Assert.IsType<ViewController>(overview.Controller);
            Assert.Equal(true, overview.Parameters["visible"].Value);
            Model machine = Assert.Single(overview.Models);
            Assert.Equal("machine", machine.UnityModel.Id);
            Assert.Equal(new Vector3(1, 2, 3), machine.UnityModel.Position);
            Assert.Equal(ModelType.Toon, machine.UnityModel.ModelType);
            // The modelref for machine gives no loadlevel, and its LoadLevel equals the settings'
            // SceneShow; hall_main's explicit StartUp is kept on the next line.
            Assert.Equal(ModelLoadLevel.SceneShow, machine.LoadLevel);
            Assert.Equal(ModelLoadLevel.StartUp, app.Scenes["hall"].Views["hall_main"].Models.First().LoadLevel);
            Assert.IsType<ModelController>(machine.Controller);
            ActionPoint slideshowPoint = overview.ActionPoints["slideshow"];
            // Position and scale come from pos '1/0/0' and scale '2' on the action point.
            Assert.Equal(new Vector3(1, 0, 0), slideshowPoint.Position);
            Assert.Equal(2f, slideshowPoint.Scale);
            Assert.Same(overview, slideshowPoint.View);
            FocusPoint focusPoint = Assert.IsType<FocusPoint>(app.ViewPoints["fp"]);
            // The focus point's modelref resolves to the same Model instance the view holds, not
            // to a second copy.
            Assert.Same(machine, focusPoint.Model);
            Assert.IsType<FocusPointController>(focusPoint.ViewPointController);
            PanoPoint panoPoint = Assert.IsType<PanoPoint>(app.ViewPoints["pano"]);
            Assert.Equal(3f, panoPoint.Radius);
            Assert.IsType<PanoPointController>(panoPoint.ViewPointController);

            // a view menu with a submenu, the main menu's user menu
            ViewMenu viewMenu = app.UserMenus["viewmenu"];
            Assert.Same(viewMenu, overview.ViewMenu);
            // The view menu's first entry uses action 'scene', which yields ActionShowScene; the
            // submenu's one entry uses 'slideshow', which yields ActionShowSlideshow.
            Assert.IsType<ActionShowScene>(Assert.IsType<ViewMenuActionEntry>(viewMenu.Entries.First()).ActionItem);
            ViewMenuSubMenuEntry more = Assert.IsType<ViewMenuSubMenuEntry>(viewMenu.Entries.Last());
            Assert.Equal("icons/more.png", more.IconResourceId);
            Assert.IsType<ActionShowSlideshow>(Assert.Single(more.Entries).ActionItem);
            // The main menu's menuref resolves into the same UserMenus collection that holds the
            // view menus.
            Assert.Same(app.UserMenus["mainmenu"], app.MainMenuScene.UserMenu);

            // a slideshow with text, image and video items
            Slideshow intro = app.Slideshows["intro"];
            Assert.Equal(2, intro.SlideshowPages.Count);
            Assert.IsType<SlideshowController>(intro.Controller);
            SlideshowPageRow[] rows = intro.SlideshowPages[0].SlideshowRows.ToArray();
            Assert.Equal("Welcome", Assert.IsType<SlideshowPageItemText>(rows[0].SlideshowItems[0]).Value);
            Assert.Equal("images/a.png", Assert.IsType<SlideshowPageItemImage>(rows[0].SlideshowItems[1]).Src);
            SlideshowPageItemVideo video = Assert.IsType<SlideshowPageItemVideo>(Assert.Single(rows[1].SlideshowItems));
            Assert.Equal("videos/b.mp4", video.Src);
            Assert.True(video.Loop);
            // The two bookmark elements become the times 1.5 and 4, in document order.
            Assert.Equal(new[] { 1.5f, 4f }, video.Bookmarks);

            // the main menu with its scenes, graph and grid renderer
            Assert.Equal(3, app.MainMenuScene.SceneCount);
            Assert.Same(app.Graphs["g"], app.MainMenuScene.MainGraph);
            GridMenuRenderer grid = Assert.IsType<GridMenuRenderer>(app.MainMenuScene.GraphRenderer);
            Assert.Equal("images/bg.png", grid.BackgroundImage);
            Assert.IsType<GridMenuRendererController>(grid.Controller);
            Assert.IsType<MainMenuSceneController>(app.MainMenuScene.Controller);
            // n1 is the only node with startlevelnode='true', and the connection n1 to n2 makes n2
            // its one child; n2's 'scene' action yields ActionShowScene.
            var start = Assert.Single(app.Graphs["g"].GetStartlevelNodes());
            Assert.IsType<ActionShowScene>(Assert.Single(app.Graphs["g"].GetChildNodes(start)).ActionItem);
        }

        [Fact]
        public void DecimalsReadTheSameWhereTheCultureWritesADecimalComma()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE formats 2.5 as "2,5", while the XML writes points, so this checks that numbers
            // parse the same whatever the current culture is.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                MagicLensApp app = Load(Config);

                // '0.1/0.2/0.3' gives only three channels, and Color's three-argument constructor
                // sets alpha to 1.
                Assert.Equal(new Color(0.1f, 0.2f, 0.3f), app.Settings.ClearColor);
                Assert.Equal(2.5f, (float)app.Parameters["speed"].Value);
                Assert.Equal(0.5f, app.Scenes["factory"].NearPlane);
            }
            finally
            {
                // The culture is restored in finally so later tests, which run one at a time, see
                // the original culture even when an assertion fails.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ViewTemplatesSubstituteKeyViewAndScene()
        {
            // station1 uses the template station with key=intro, so [view] becomes station1,
            // [scene] becomes factory and [key] becomes intro.
            View station = Load(Config).Views["station1"];

            ActionPoint info = Assert.Single(station.ActionPoints);
            Assert.Equal("station1_info", info.Id);
            // Worked example: label '[scene]: [key]' becomes 'factory: intro', and icon
            // 'icons/[key].png' becomes 'icons/intro.png'.
            Assert.Equal("factory: intro", info.Label);
            Assert.Equal("icons/intro.png", info.IconId);
            // actionparameter '[key]' becomes 'intro', and the action 'slideshow' yields
            // ActionShowSlideshow.
            Assert.IsType<ActionShowSlideshow>(info.ActionItem);
            Assert.Equal(new[] { "station1_focus" }, station.ViewPoints.Select(p => p.Id));
            Assert.Equal("Focus intro", station.ViewPoints.First().Name);
            // The template's modelref loadlevel='ViewShow' is kept, not replaced by the settings'
            // SceneShow.
            Assert.Equal(ModelLoadLevel.ViewShow, Assert.Single(station.Models).LoadLevel);
        }

        [Fact]
        public void AConfigWhoseVersionIsNot2IsRefused()
        {
            // DeserializeConfiguration throws for version 1 directly, without any frames being
            // run.
            Assert.Throws<UnusedVersionException>(() => dataFormatManager.DeserializeConfiguration("<mlc version='1'><scenes/></mlc>"));
            // After the refused load, MagicLensApp is still null.
            Assert.Null(dataFormatManager.MagicLensApp);
        }

        [Fact]
        public void EachActionKeywordMakesItsActionClass()
        {
            EntityCollection<ActionPoint> points = Load(Config).Views["overview"].ActionPoints;

            Assert.IsType<ActionShowSlideshow>(points["slideshow"].ActionItem);
            Assert.IsType<ActionShowViewPoint>(points["viewpoint"].ActionItem);
            // The keywords 'viewpoint' and 'focuspoint' both yield ActionShowViewPoint.
            Assert.IsType<ActionShowViewPoint>(points["focuspoint"].ActionItem);
            Assert.IsType<ActionShowScene>(points["scene"].ActionItem);
            Assert.IsType<ActionShowView>(points["view"].ActionItem);
            // actionparameter 'hall.hall_main' gives SceneId "hall", the part before the dot.
            Assert.Equal("hall", ((ActionShowView)points["view"].ActionItem).SceneId);
            // The four animation keywords all yield the same ActionModelAnimation class.
            foreach (string keyword in new[] { "animation", "animationForward", "animationReverse", "animationPingPong" })
            {
                Assert.IsType<ActionModelAnimation>(points[keyword].ActionItem);
            }
            Assert.IsType<ActionViewDocument>(points["document"].ActionItem);
            Assert.IsType<ActionOpenURL>(points["url"].ActionItem);
            Assert.IsType<ActionShowPlaybook>(points["playbook"].ActionItem);
            Assert.IsType<ActionExecuteCustomAction>(points["custom"].ActionItem);
            // The unknown keyword 'teleport' leaves ActionItem null, and the rest of the config
            // still loads.
            Assert.Null(points["unknown"].ActionItem);
        }

        /// <summary>
        /// Writes the XML, starts the load and runs engine frames until the config event delivers
        /// the app. It then attaches controllers before returning the app.
        /// </summary>
        private MagicLensApp Load(string xml)
        {
            Directory.CreateDirectory(Path.Combine(folder, "streaming"));
            File.WriteAllText(Path.Combine(folder, "streaming", "mlc_config.xml"), xml);

            MagicLensApp app = null;
            // The handler is attached before LoadConfiguration, so an event raised during that
            // call or a later frame is not missed.
            dataFormatManager.ConfigChangedEvent += (sender, e) => app = dataFormatManager.MagicLensApp;
            dataFormatManager.LoadConfiguration("mlc_config.xml");
            // RunUntil is given a limit of 10, and the NotNull check that follows fails the test
            // if the event never fired within it.
            EngineHost.RunUntil(() => app != null, 10);
            Assert.NotNull(app);

            // Every Controller assertion depends on this pass, which runs the app through
            // InitializeControllerVisitor with the container's IControllerFactory.
            new MagicLensAppTraversal(new InitializeControllerVisitor(IoCContainer.Instance.Resolve<IControllerFactory>())).TraverseApp(app);
            return app;
        }
    }
}
