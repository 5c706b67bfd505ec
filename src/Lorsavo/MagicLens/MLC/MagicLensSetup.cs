/*
 * Sets up and runs the startup of a MagicLens application inside Unity: it fills the
 * dependency-injection container, loads the project settings, then loads an app configuration and
 * wires menus, controllers, sessions and tracking into it. Initialize must run first: it registers
 * the services, most of them as lazily created singletons, injects the [Inject] fields of this
 * object, and starts a coroutine that loads ProjectSettings, runs the subclass hook and raises
 * InitializedEvent. LoadMagicLensApp then builds the app when its configuration arrives, and
 * raises MagicLensAppLoadedEvent once the app has loaded and, for AR scenes, the tracker is ready.
 * Subclasses can swap the factories and extend startup through the virtual hooks.
 */
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.Serialization;
using Lorsavo.MagicLens.Core.SystemUtils;
using Lorsavo.MagicLens.Core.Tracker;
using Lorsavo.MagicLens.Core.UI.VideoPlayer;
using Lorsavo.MagicLens.Core.UI.WebView;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Utils;
using Lorsavo.MagicLens.Experience.Scene;
using Lorsavo.MagicLens.Experience.Settings;
using Lorsavo.MagicLens.MLC.Annotation;
using Lorsavo.MagicLens.MLC.Authorization;
using Lorsavo.MagicLens.MLC.DataFormat;
using Lorsavo.MagicLens.MLC.Parameters;
using Lorsavo.MagicLens.MLC.Pin;
using Lorsavo.MagicLens.MLC.Session;
using Lorsavo.MagicLens.MLC.Session.Json;
using Lorsavo.MagicLens.Project;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using TinyIoC;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
	/// <summary>
	/// Starts the loading of a MagicLens application and sets up its working environment, e.g. device orientations 
	/// and dependency injection.
	/// </summary>
	public class MagicLensSetup : MonoBehaviourWithLogger, IMagicLensSetup
	{

		#region [SerializeField Properties]

		/// <summary>
		/// Screen diagonal in inches that separates the two orientation modes in
		/// SetupDeviceOrientations. The test is a strict greater-than, so a device of exactly 6.5
		/// inches is still locked to landscape.
		/// </summary>
		[SerializeField]
		private float onlyLandscapeModeInchThreshold = 6.5f;

		/// <summary>
		/// Turns the deployment service object on or off in InitializeAsync, and is also required
		/// for AutoLoginEnabled to be true.
		/// </summary>
		[SerializeField]
		private bool useLoginService = false;

		/// <summary>
		/// Makes RefreshUserAuthentication log out through the authentication service instead of
		/// showing the login screen.
		/// </summary>
		[SerializeField]
		private bool useAzureLogin = false;

		/// <summary>
		/// Has no effect unless useLoginService is also set, because AutoLoginEnabled combines both
		/// flags.
		/// </summary>
		[SerializeField]
		private bool autoLogin = false;

		[SerializeField]
		private string autoLoginUser = null;

		[SerializeField]
		private string autoLoginPassword = null;

		/// <summary>
		/// Not registered directly; it is wrapped in a new AlertScreen, and that wrapper is
		/// registered in the container.
		/// </summary>
		[SerializeField]
		private AlertScreenBehaviour alertScreenBehaviour = null;

		/// <summary>
		/// Registered in the container as this exact instance. Update and OnDestroy also use it
		/// directly and check it for null first.
		/// </summary>
		[SerializeField]
		private LayerStackManager layerStackManager = null;

		/// <summary>
		/// Registered as this instance, and initialized by InitializeTrackerManager when the loaded
		/// app has an AR scene.
		/// </summary>
		[SerializeField]
		private TrackerManager trackerManager = null;

		[SerializeField]
		private WebViewBehaviour webViewBehaviour = null;

		[SerializeField]
		private PrefabResourceLoader prefabResourceLoader;

		[SerializeField]
		private ModelTypeMaterialManager modelTypeMaterialManager;

		[SerializeField]
		private TargetLostBehaviour targetLostBehaviour = null;

		[SerializeField]
		private LoginBehaviour loginScreen = null;

		[SerializeField]
		private DeploymentServiceBehaviour deploymentServiceBehaviour = null;

		[SerializeField]
		private PinManagerBehaviour pinManagerBehaviour = null;

		#endregion [SerializeField Properties]


		#region [Injected properties]

		/// <summary>
		/// The injected fields stay null until Initialize calls BuildUp, so every method that uses
		/// them has to run after Initialize.
		/// </summary>
		[Inject]
		protected IRepository repository;

		[Inject]
		protected IMenuFactory menuFactory;

		[Inject]
		protected IModelFactory modelFactory;

		[Inject]
		protected IControllerFactory controllerFactory;

		[Inject]
		protected ISessionManager sessionManager;

		/// <summary>
		/// InitializeAsync gives this manager its SlideshowFactory, which is built by hand from the
		/// injected model and controller factories.
		/// </summary>
		[Inject]
		protected SlideshowManager slideshowManager;

		[Inject]
		protected IResourceManager resourceManager;

		[Inject]
		protected IUnityProvider unityProvider;

		[Inject]
		protected IModelManager modelManager;

		[Inject]
		protected ILocalizationManager localizationManager;

		[Inject]
		protected SceneManager sceneManager;

		[Inject]
		protected PinManager pinManager;

		/// <summary>
		/// Supplies the session rights read in InitializeByUser, and performs the logout in
		/// RefreshUserAuthentication.
		/// </summary>
		[Inject]
		protected AuthenticationService authService;

		#endregion [Injected properties]


		public bool UseLoginService
		{
			get { return useLoginService; }
		}

		public bool UseAzureLogin
		{
			get { return useAzureLogin; }
		}

		public bool AutoLoginEnabled
		{
			get { return useLoginService && autoLogin; }
		}

		public Credentials AutoLoginCredentials
		{
			// Creates a new Credentials object on every read, combining the serialized user name
			// and password with the device's unique identifier.
			get { return new Credentials(autoLoginUser, autoLoginPassword, SystemInfoUtils.DeviceUniqueIdentifier); }
		}

		/// <summary>
		/// Set only after the project settings have loaded and CustomInitializationAsync has
		/// finished.
		/// </summary>
		public bool IsInitialized { get; private set; }

		/// <summary>
		/// Stays false until SetupDeviceOrientations has run.
		/// </summary>
		public bool LandscapeOnlyOrientation { get; private set; }

		/// <summary>
		/// Remains null until the DataFormatManager raises ConfigChangedEvent inside
		/// LoadMagicLensApp.
		/// </summary>
		public MagicLensApp MagicLensApp { get; private set; }

		public ITargetLostBehaviour TargetLostBehaviour
		{
			get { return targetLostBehaviour; }
		}

		public LoginBehaviour LoginScreen
		{
			get { return loginScreen; }
		}

		public DeploymentServiceBehaviour DeploymentServiceBehaviour
		{
			get { return deploymentServiceBehaviour; }
		}

		public PinManagerBehaviour PinManagerBehaviour
		{
			get { return pinManagerBehaviour; }
		}

		public ProjectSettings ProjectSettings { get; private set; }

		/// <summary>
		/// Raised once, at the very end of InitializeAsync.
		/// </summary>
		public event EventHandler InitializedEvent;
		/// <summary>
		/// Raised after the app has loaded. For apps with an AR scene, it waits until the tracker
		/// has also been initialized.
		/// </summary>
		public event EventHandler MagicLensAppLoadedEvent;

		/// <summary>
		/// Replaced by a new instance on each call to LoadMagicLensApp.
		/// </summary>
		DataFormatManager dataFormatManager;

		/// <summary>
		/// Set while the container is filled. The localization manager uses it, and the language
		/// mapping is updated on it when a configuration arrives.
		/// </summary>
		RepositoryLocalizer repositoryLocalizer;

		public void Initialize()
		{
			IoCContainer.Initialize(null);
			// Registration happens before BuildUp so that the [Inject] fields below receive the
			// services registered here.
			this.InitializeIoCContainer(IoCContainer.Instance);
			IoCContainer.Instance.BuildUp(this);

            MagicLensShaderSetup.SetupGlobalShaderVariable();

			// Initialize returns before the settings are loaded. Callers have to wait for
			// InitializedEvent, or check IsInitialized, before they depend on ProjectSettings.
			this.StartCoroutine(this.InitializeAsync());
		}

		void Start()
		{
			// Search the hierarchy for any AudioListeners. More than 1 on any path in the hierarchy will cause noises, so we're sticking to 1
			Transform parent = transform;
			while (parent.parent != null) parent = parent.parent;
			// This searches from the root of the hierarchy, and without includeInactive it skips
			// inactive objects. A listener on a disabled object therefore still leads to a new one
			// being added here.
			AudioListener[] listeners = parent.GetComponentsInChildren<AudioListener>();
			if (listeners.Length == 0)
			{
				Log.Debug("Created audiolistener");
				this.gameObject.AddComponent<AudioListener>();
			}
			else
				Log.Debug("Found Audiolistener");

		}
		#region [Initialization]



		private IEnumerator InitializeAsync()
		{
			// The deployment service object stays active only when the login service is used.
			deploymentServiceBehaviour.gameObject.SetActive(useLoginService);
			slideshowManager.SlideshowFactory = new SlideshowFactory(modelFactory, controllerFactory);
			// Load project configuration first
			IPromise<ProjectSettings> projectSettingsPromise = ProjectSettings.Load(repository);
			// The coroutine pauses here until the promise is done, and its Data is read only after
			// that.
			yield return projectSettingsPromise.WaitFor(this);
			this.ProjectSettings = projectSettingsPromise.Data;
			this.Log.InfoFormat("Experience {0} AppVersion: {1} ContentVersion: {2}", this.ProjectSettings.ExperienceId, this.ProjectSettings.AppVersion, this.ProjectSettings.ContentVersion);

			// The subclass hook runs to completion before the setup counts as initialized.
			yield return StartCoroutine(this.CustomInitializationAsync());

			// finish initialization
			this.IsInitialized = true;
			this.OnInitialized();
		}

		private void InitializeIoCContainer(TinyIoCContainer iocContainer)
		{
			// Registering this object lets other services resolve the setup through
			// IMagicLensSetup.
			iocContainer.Register<IMagicLensSetup>(this);

			IUnityProvider unityProvider = UnityProvider.Create(this);
			iocContainer.Register(unityProvider);

			DefaultRepositoryFactory repositoryFactory = new DefaultRepositoryFactory();

			IRepository metaRepository = repositoryFactory.CreateMetaRepository(unityProvider);

			repositoryLocalizer = repositoryFactory.CreateRepositoryLocalizer(metaRepository);

			// The localized repository becomes the default IRepository that injected classes
			// receive. The unwrapped meta repository can be resolved only under the name
			// "non-localized", and the snapshot reader and writer use it directly.
			iocContainer.Register(repositoryLocalizer.GetRepository());
			iocContainer.Register(metaRepository, "non-localized");

			// The resource manager is built on its first resolve, and its low-memory handler is
			// subscribed at that same moment. The loaders it creates read the injected repository
			// field only when a resource is actually loaded, which is after BuildUp has set it.
			iocContainer.Register<IResourceManager>(
				SingletonProvider.Create<IResourceManager>(
					delegate (TinyIoCContainer iocCont)
					{
						IResourceManager rm = this.CreateResourceManager();

						// When the device runs low on memory, for example when a Magic Lens app with many 
						// resources is installed, the resource manager will remove all unused resources.
						LowMemoryWarningReceiverBehaviour.LowMemoryEvent += delegate (object sender, EventArgs e)
						{
							rm.RemoveUnusedResources();
						};

						return rm;
					}));

			List<string> textIds = new List<string>();
			textIds.Add("text/default_strings_i18n.txt");
			textIds.Add("composer/text/mlc_strings_i18n.txt");
			textIds.Add("text/strings_i18n.txt");

			// Built lazily, so it captures the repositoryLocalizer and unityProvider created above
			// along with the textIds list.
			iocContainer.Register<ILocalizationManager>(
				SingletonProvider.Create<ILocalizationManager>(
					(iocCont) =>
					{
						LocalizationManager localizationManager = new LocalizationManager(
							repositoryLocalizer,
							unityProvider,
							"text/strings_i18n.txt");

						localizationManager.SetTextLocalizerResourceIds(textIds);

						// The project language may overwrite the standard language
						localizationManager.SetLanguage("en");

						return localizationManager;
					}));

			iocContainer.Register<ISlideshowPageItemLoaderFactory, DefaultSlideshowPageItemLoaderFactory>().AsSingleton();

			iocContainer.Register<ISlideshowBuilderFactory, DefaultSlideshowBuilderFactory>().AsSingleton();

			iocContainer.Register<IVideoPlayerFactory, VideoPlayerFactory>().AsSingleton();

			iocContainer.Register<ITracker, MetaTracker>().AsSingleton();
			iocContainer.Register<TrackerManager>(this.trackerManager);

            iocContainer.Register<IDeviceInfo, DeviceInfo>().AsSingleton();

			// One configuration object is shared by the snapshot reader and the snapshot writer,
			// since both lambdas capture it.
			SnapshotsConfiguration snapshotconfig = new SnapshotsConfiguration();
			snapshotconfig.ConfigurationFile = "snapshots/snapshots.xml";

			iocContainer.Register<SnapshotReader>(
				SingletonProvider.Create<SnapshotReader>(
					(iocCont) =>
					{
						return new SnapshotReader(snapshotconfig, metaRepository);
					}));

			iocContainer.Register<SnapshotWriter>(
				SingletonProvider.Create<SnapshotWriter>(
					(iocCont) =>
					{
						return new SnapshotWriter(snapshotconfig, metaRepository);
					}));

			iocContainer.Register<LayerStackManager>(this.layerStackManager);
			iocContainer.Register<ModelTypeMaterialManager>(this.modelTypeMaterialManager);

			iocContainer.Register<PrefabResourceLoader>(this.prefabResourceLoader);

			iocContainer.Register<IModelManager, ModelManager>().AsSingleton();

			iocContainer.Register<SceneManager>().AsSingleton();

			iocContainer.Register<ParameterManager>(
				SingletonProvider.Create<ParameterManager>(
					(iocCont) =>
					{
						SceneManager sceneManager = iocCont.Resolve<SceneManager>();

						// The lambda reads the MagicLensApp property when the ParameterManager is
						// first resolved, so the manager gets whichever app is set at that time.
						return new ParameterManager(sceneManager, MagicLensApp);
					}));

			// Manages all annotations
			iocContainer.Register<AnnotationManager>().AsSingleton();

			// Manages all pins
			iocContainer.Register<PinManager>().AsSingleton();

			// Manages the slideshow of the Guide Page
			iocContainer.Register<SlideshowManager>().AsSingleton();

			iocContainer.Register<ISlideshowItemsLoaderStrategy, LoaderStrategyTweaked>().AsSingleton();
			// Resolving right after registering creates this singleton during setup, not on its
			// first use elsewhere.
			iocContainer.Resolve<ISlideshowItemsLoaderStrategy>();

			iocContainer.Register<SlideshowFactory>().AsSingleton();

			iocContainer.Register<ISessionSerialization, JsonSessionSerialization>();
			iocContainer.Register<ISessionManager, SessionManager>().AsSingleton();

			iocContainer.Register<AlertScreen>(new AlertScreen(alertScreenBehaviour));

			iocContainer.Register<NativeInputController>().AsSingleton();
			// Resolved at once, so the native input controller exists from startup onward.
			iocContainer.Resolve<NativeInputController>();

			iocContainer.Register<WebViewBehaviour>(this.webViewBehaviour);

			iocContainer.Register<AuthenticationService>().AsSingleton();
            iocContainer.Register<UserFileService>().AsSingleton();

			iocContainer.Register<HistoryStack>().AsSingleton();

			iocContainer.Register<MatchMaker>().AsSingleton();
			iocContainer.Register<ConfigProvider>().AsSingleton();

			// These virtual calls let a subclass register its own factory implementations.
			this.RegisterModelFactory(iocContainer);
			this.RegisterMenuFactory(iocContainer);
			this.RegisterControllerFactory(iocContainer);

		}

		private IResourceManager CreateResourceManager()
		{
			// Registers four loaders: sprites, textures, videos and asset bundles. Each one loads
			// through the repository with the same two flags and has its own immediate-destroy
			// cache. The cache calls the destroy routine for that resource type, for example
			// TextureUtils.DestroySprite for sprites and Object.Destroy for textures.
			ResourceManager resourceManager = new ResourceManager();

			IResourceCache<IPromise<Sprite>> spriteResourceCache = 
				new DestroyImmediateCache<IPromise<Sprite>>((id, resource) => ResourceLoader<Sprite>.DestroyResource(id, resource, TextureUtils.DestroySprite));

			IManagedResourceLoader<Sprite> spriteResourceLoader = 
				new ResourceLoader<Sprite>(spriteResourceCache, (resourceId) => repository.LoadSprite(resourceId, true, false));

			resourceManager.RegisterResourceLoader(spriteResourceLoader);


			IResourceCache<IPromise<Texture>> textureResourceCache = 
				new DestroyImmediateCache<IPromise<Texture>>((id, resource) => ResourceLoader<Texture>.DestroyResource(id, resource, UnityEngine.Object.Destroy));

			IManagedResourceLoader<Texture> textureResourceLoader = 
				new ResourceLoader<Texture>(textureResourceCache, (resourceId) => repository.LoadTexture(resourceId, true, false));
			resourceManager.RegisterResourceLoader(textureResourceLoader);


			IResourceCache<IPromise<Video>> localVideoResourceCache = 
				new DestroyImmediateCache<IPromise<Video>>((id, videoResource) => ResourceLoader<Video>.DestroyResource(id, videoResource, Video.Destroy));

			IManagedResourceLoader<Video> localVideoResourceLoader = 
				new ResourceLoader<Video>(localVideoResourceCache, (resourceId) => repository.LoadVideo(resourceId, true, false));
			resourceManager.RegisterResourceLoader(localVideoResourceLoader);


			IResourceCache<IPromise<AssetBundleResource>> assetBundleResourceCache = 
				new DestroyImmediateCache<IPromise<AssetBundleResource>>((id, assetResource) => ResourceLoader<AssetBundleResource>.DestroyResource(id, assetResource, AssetBundleResource.Destroy));

			IManagedResourceLoader<AssetBundleResource> assetBundleResourceLoader = 
				new ResourceLoader<AssetBundleResource>(assetBundleResourceCache, (resourceId) => repository.LoadAssetBundle(resourceId, true, false));
			resourceManager.RegisterResourceLoader(assetBundleResourceLoader);

			return resourceManager;
		}

		protected virtual void RegisterModelFactory(TinyIoCContainer iocContainer)
		{
			iocContainer.Register<IModelFactory, DefaultModelFactory>().AsSingleton();
		}

		protected virtual void RegisterMenuFactory(TinyIoCContainer iocContainer)
		{
			iocContainer.Register<IMenuFactory, DefaultMenuFactory>().AsSingleton();
		}

		protected virtual void RegisterControllerFactory(TinyIoCContainer iocContainer)
		{
			iocContainer.Register<IControllerFactory, DefaultControllerFactory>().AsSingleton();
		}

		/// <summary>
		/// By default this ends at once, so InitializeAsync finishes right after the project
		/// settings have loaded.
		/// </summary>
		protected virtual IEnumerator CustomInitializationAsync()
		{
			yield break;
		}

        /// <summary>
        /// Called after the menus, the controllers and the app initialization are set up, but
        /// before Load. A subclass can change the app here before it loads.
        /// </summary>
        protected virtual void ModifyMagicLensApp(MagicLensApp magicLensApp)
        {
        }

		void OnDestroy()
		{
			// Dump all ressources that are still loaded
			if (resourceManager != null)
			{
				this.resourceManager.LogUsedResources();
			}

			if (this.layerStackManager != null)
			{
				this.layerStackManager.LogUsedLayers();
				this.layerStackManager.LayerStack.LogUsedUnityLayer();
			}
		}

		#endregion [Initialization]


		public void LoadMagicLensApp(string configResourceId)
		{
			// Needs the injected fields, so it must be called after Initialize.
			dataFormatManager = new DataFormatManager(repository, modelFactory, modelManager, unityProvider, sceneManager, layerStackManager);
			// Subscribing before LoadConfiguration means the event is caught even if it is raised
			// during that call. Every raise of the event runs the whole build sequence again on
			// the current app.
			dataFormatManager.ConfigChangedEvent += delegate (object sender, EventArgs e)
			{
				this.MagicLensApp = dataFormatManager.MagicLensApp;

				// The language is switched before the session starts and before the menus are
				// created.
				this.localizationManager.SetLanguage(this.MagicLensApp.DefaultLanguage);
				RepositoryLocalizer.SetResourceMappersForDefaultLanguage(repositoryLocalizer, this.MagicLensApp.DefaultLanguage);

				this.InitializeByUser(MagicLensApp);
				this.sessionManager.StartSession(MagicLensApp);

				InitializePinManager(MagicLensApp);
				InitializeMenus(MagicLensApp);
				InitializeControllers(MagicLensApp);
				InitializeMagicLensApp(MagicLensApp);

                ModifyMagicLensApp(MagicLensApp);

				// The handler is attached before Load, so a loaded event raised during Load is not
				// missed.
				MagicLensApp.MagicLensAppLoadedEvent += HandleMagicLensAppLoaded;
				MagicLensApp.Load();
			};

			dataFormatManager.LoadConfiguration(configResourceId);
		}

		/// <summary>
		/// Example: a 10.1-inch tablet is over 6.5, so all four orientations may autorotate. A
		/// 5.8-inch phone is forced to LandscapeLeft and may rotate only between the two landscape
		/// sides.
		/// </summary>
		public void SetupDeviceOrientations()
		{
			// Check/load diagonal of the display
			float displayDiagonal = ScreenUtils.ScreenDiagonalInInches;
			this.Log.InfoFormat("Size of screen diagonal: {0} dots per inch: {1}", displayDiagonal, ScreenUtils.DotsPerInch);

			// Compare the display diagonal with the user selected diagonal
			if (displayDiagonal > this.onlyLandscapeModeInchThreshold)
			{
				this.Log.InfoFormat("The device diagonal ({0} inch) is larger than {1} inch => Portrait and Landscape mode will be enabled!", displayDiagonal, this.onlyLandscapeModeInchThreshold);

				Screen.autorotateToLandscapeLeft = true;
				Screen.autorotateToLandscapeRight = true;
				Screen.autorotateToPortrait = true;
				Screen.autorotateToPortraitUpsideDown = true;

				LandscapeOnlyOrientation = false;
			}
			else
			{
				// The orientation is set explicitly first, so a device that starts in portrait
				// switches to landscape right away.
				Screen.orientation = ScreenOrientation.LandscapeLeft;
				Screen.autorotateToLandscapeLeft = true;
				Screen.autorotateToLandscapeRight = true;
				Screen.autorotateToPortrait = false;
				Screen.autorotateToPortraitUpsideDown = false;
				LandscapeOnlyOrientation = true;
			}
		}
        
		public void RefreshUserAuthentication()
		{
			if (this.UseAzureLogin)
			{
				// The handler is subscribed before the logout starts. HandleAzureLogout removes it
				// again, so each refresh handles exactly one response.
				authService.AuthRequestFinishedEvent += HandleAzureLogout;
				authService.LogoutAzure();
			}
			else
			{
				this.LoginScreen.Show();
			}
		}

		#region [Callbacks]

		private void HandleMagicLensAppLoaded(object sender, EventArgs e)
		{
			// Unsubscribing makes the handler run only once per subscription.
			this.MagicLensApp.MagicLensAppLoadedEvent -= this.HandleMagicLensAppLoaded;

			// For apps without an AR scene, the loaded event is raised right away. Otherwise it
			// waits until the tracker reports that it has been initialized.
			if (this.MagicLensApp.HasARScene())
			{
				InitializeTrackerManager();
			}
			else
			{
				OnMagicLensAppLoaded();
			}
		}

		private void InitializeTrackerManager()
		{
			// The handler is subscribed before InitializeTracker, so a completion raised during
			// that call is still caught. The handler removes itself afterwards.
			trackerManager.TrackerInitializedEvent += HandleTrackerInitializedEvent;
			trackerManager.InitializeTracker(MagicLensApp.TrackingConfigId, false);
		}

		private void HandleTrackerInitializedEvent(object sender, EventArgs e)
		{
			trackerManager.TrackerInitializedEvent -= HandleTrackerInitializedEvent;

			OnMagicLensAppLoaded();
		}

		private void OnInitialized()
		{
			// The delegate is copied to a local first, so a subscriber removed between the null
			// check and the call cannot cause a null invocation.
			EventHandler handler = this.InitializedEvent;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		private void OnMagicLensAppLoaded()
		{
			EventHandler handler = this.MagicLensAppLoadedEvent;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		private void InitializeByUser(MagicLensApp magicLensApp)
		{
			// Check right to record a session
			magicLensApp.EnableSessionRecordingByUserRights = authService.HasReadOwnSessionsRight || authService.HasReadAllSessionsRight;

			string formFile = repository.GetFilePath(repository.RootPath + "/meetingDataForm/index.html", true, ResourceType.Auto | ResourceType.Procedural);
			// Recording by meeting data is allowed only when the repository returns a path for the
			// meeting data form, meaning the result is not null.
			magicLensApp.EnableSessionRecordingByAvailableMeetingData = formFile != null;
		}

		private void InitializePinManager(MagicLensApp magicLensApp)
		{
			pinManager.SetPinManagerBehaviour(PinManagerBehaviour);
		}

		private void InitializeMenus(MagicLensApp magicLensApp)
		{
			magicLensApp.Menu = menuFactory.CreateMLMenu();
			magicLensApp.ViewMenu = menuFactory.CreateMLViewMenu();
			magicLensApp.Header = menuFactory.CreateMLHeaderBar();
			magicLensApp.Footer = menuFactory.CreateMLFooterBar();
		}

		private void InitializeControllers(MagicLensApp magicLensApp)
		{
			// The controllers for the app and its fixed screens are created here. The visitor
			// traversal then creates controllers for the rest of the app's contents.
			magicLensApp.Controller = controllerFactory.CreateMagicLensAppController(magicLensApp);
			magicLensApp.FileBrowser.Controller = controllerFactory.CreateFileBrowserController(magicLensApp.FileBrowser);
			magicLensApp.LanguageSelectorPopup.Controller = controllerFactory.CreateLanguageSelectorController(magicLensApp.LanguageSelectorPopup);
			magicLensApp.MeetingNotes.Controller = controllerFactory.CreateMeetingNotesController(magicLensApp.MeetingNotes);
			magicLensApp.SettingsScreen.Controller = controllerFactory.CreateSettingsScreenController(magicLensApp.SettingsScreen);

			MagicLensAppTraversal traversal = new MagicLensAppTraversal(new InitializeControllerVisitor(this.controllerFactory));
			traversal.TraverseApp(magicLensApp);
		}

		private void InitializeMagicLensApp(MagicLensApp magicLensApp)
		{
			// The app initializes itself first, and the traversal then initializes the elements it
			// contains.
			magicLensApp.Initialize();

			MagicLensAppTraversal traversal = new MagicLensAppTraversal(new InitializeMagicLensAppVisitor());
			traversal.TraverseApp(magicLensApp);
		}

		private void HandleAzureLogout(object sender, AuthRequestEventArgs e)
		{
			authService.AuthRequestFinishedEvent -= HandleAzureLogout;
			// After the logout response, the user is asked to restart the app rather than being
			// shown the login screen.
			loginScreen.ShowAppRestartWindow();
		}
		#endregion [Callbacks]

		private void Update()
		{
			// Android back key
			if (this.layerStackManager != null)
			{
				if (Input.GetKeyUp(KeyCode.Escape))
				{
					// Close top layer
					if (!this.layerStackManager.LayerStack.Pop())
					{
						// if no layer is visible, close app
						Process.GetCurrentProcess().Kill();
					}
				}
			}
		}
	}
}
