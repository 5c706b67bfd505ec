/*
 * Builds a MagicLensApp object model from a parsed MLCConfigV2 configuration. LoadMagicLensApp
 * copies the app-wide settings and then loads, in order, slideshows, Unity models, scenes (with
 * their views, models, action points and view points), user menus, the main menu scene, graphs and
 * graph renderers, with each loader filling the app's collections. Actions, view menus and view
 * point links may refer to items built later, so the loaders record them as LateBinding entries in
 * one shared list. A final pass resolves that list once every collection is filled. The
 * usedViewIds field carries duplicate-view detection across all scenes of one load and is cleared
 * at the start of each load.
 */
using System.Collections.Generic;
using System;
using System.Globalization;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Utils;
using Lorsavo.MagicLens.Core.Utils.Extensions;
using Lorsavo.MagicLens.MLC.DataFormat;
using Lorsavo.MagicLens.MLC.Graphs;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;
using Lorsavo.MagicLens.MLC.Localization;
using Lorsavo.MagicLens.MLC.Parameters;
using ParameterFactory = Lorsavo.MagicLens.MLC.Parameters.ParameterFactory;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
	public class DataFormatLoaderV2 : IDataFormatLoader
	{
		private static readonly ILogger Log = LoggerFactory.GetLoggerForClass ();

		private IModelFactory modelFactory;
		private IUnityProvider unityProvider;
		private IModelManager modelManager;
		private SceneManager sceneManager;
		private LayerStackManager layerStackManager;
		private MLCConfigV2 config;

		/// <summary>
		/// Id given to the synthesized instant visibility controller when a model names no
		/// controller, or names one that config.VisibilityControllers does not contain.
		/// </summary>
		private string DefaultVisibilityControllerId = "default";
		/// <summary>
		/// View ids seen so far in the current load, across all scenes. A duplicate is logged but
		/// is still added and its view still loaded.
		/// </summary>
		private List<string> usedViewIds = new List<string>();
		
		public DataFormatLoaderV2
		(
			 IModelFactory modelFactory
			,IModelManager modelManager
			,IUnityProvider unityProvider
			,SceneManager sceneManager
			,LayerStackManager layerStackManager
			,MLCConfigV2 config
		)
		{
			this.modelFactory      = modelFactory;
			this.modelManager      = modelManager;
			this.unityProvider     = unityProvider;
			this.sceneManager      = sceneManager;
			this.layerStackManager = layerStackManager;
			this.config            = config;
		}

		/// <summary>
		/// Maps a config action string to an executable by exact, case-sensitive match. "viewpoint"
		/// and "focuspoint" build the same action, and "animation" behaves like "animationForward".
		/// history reaches only the animation actions. An unknown string logs an error and returns
		/// null, so the caller's ActionItem ends up null. This is called only from the late-binding
		/// linkers, so every scene, view and model is already in the app.
		/// </summary>
		private IExecutable CreateAction(
			MagicLensApp app,
			string action, 
			string actionParameter,
			string history = null)
		{
			switch (action)
			{
				case "slideshow": 
					return new ActionShowSlideshow(app, actionParameter);

				case "viewpoint": 
				case "focuspoint":
					return new ActionShowViewPoint(app, actionParameter);

				case "scene": 
					// The scene is resolved here from app.Scenes rather than passed on as an id.
					// This works only because linkers run after all scenes are loaded.
					return new ActionShowScene(app.Scenes[actionParameter], sceneManager, true);

				case "view": 
					return new ActionShowView(app, sceneManager, actionParameter);

				case "animation": 
					return new ActionModelAnimation(app, actionParameter, ModelController.AnimationDirection.Forward, history);

				case "animationForward": 
					return new ActionModelAnimation(app, actionParameter, ModelController.AnimationDirection.Forward, history);

				case "animationReverse": 
					return new ActionModelAnimation(app, actionParameter, ModelController.AnimationDirection.Reverse, history);

				case "animationPingPong": 
					return new ActionModelAnimation(app, actionParameter, ModelController.AnimationDirection.PingPong, history);

				case "document": 
					return new ActionViewDocument(app, actionParameter);

				case "url": 
					return new ActionOpenURL(actionParameter);

				case "playbook": 
					return new ActionShowPlaybook(app, actionParameter);

				case "custom": 
					return new ActionExecuteCustomAction(app, actionParameter);
			}

			Log.ErrorFormat("Action of type {0} unknown", action);
			return null;
		}

		/// <summary>
		/// Late-binding linker for action points. The casts rely on the binding having been created
		/// by LoadActionPoint. An empty action parameter logs an error and leaves ActionItem unset,
		/// whatever the action type. ModelRef is optional.
		/// </summary>
		private void LinkRefsInActionPoint(MagicLensApp app, LateBinding binding)
		{
			MLCConfigV2ActionPoint configClass = (MLCConfigV2ActionPoint)binding.configClass;
			ActionPoint dataClass = (ActionPoint)binding.dataClass;

			if(string.IsNullOrEmpty(configClass.ActionParameter) == false)
			{
				dataClass.ActionItem = CreateAction(app, configClass.Action, configClass.ActionParameter, configClass.History);
			}else{
				Log.Error("empty action parameter in actionpoint:" + dataClass.Id);
			}

			if(string.IsNullOrEmpty(configClass.ModelRef) == false)
			{
				dataClass.Model = app.UnityModels[configClass.ModelRef];
			}
		}

		/// <summary>
		/// Linker for user menu action entries. No history is passed, so an animation action
		/// started from a menu gets a null history.
		/// </summary>
		private void LinkRefsInMenuEntry(MagicLensApp app, LateBinding binding)
		{
			MLCConfigV2ViewMenuActionEntry configClass = (MLCConfigV2ViewMenuActionEntry)binding.configClass;
			ViewMenuActionEntry dataClass = (ViewMenuActionEntry)binding.dataClass;

			if(string.IsNullOrEmpty(configClass.ActionParameter) == false)
			{
				dataClass.ActionItem = CreateAction(app, configClass.Action, configClass.ActionParameter, null);
			}else{
				Log.Error("empty action parameter in menu entry:" + configClass.Label);
			}
		}

		/// <summary>
		/// Linker for graph nodes. Unlike action points and menu entries, a node without an action
		/// parameter is silently left without an action.
		/// </summary>
		private void LinkRefsInNode(MagicLensApp app, LateBinding binding)
		{
			MLCConfigV2Node configClass = (MLCConfigV2Node)binding.configClass;
			Node dataClass = (Node)binding.dataClass;

			if(string.IsNullOrEmpty(configClass.ActionParameter) == false)
			{
				dataClass.ActionItem = CreateAction(app, configClass.Action, configClass.ActionParameter);
			}
		}

		/// <summary>
		/// Linker that attaches a user menu to a view by id. It can only run in the late pass,
		/// because LoadMagicLensApp loads menus after scenes and their views.
		/// </summary>
		private void LinkRefsInView(MagicLensApp app, LateBinding binding)
		{
			MLCConfigV2View configClass = (MLCConfigV2View)binding.configClass;
			View dataClass = (View)binding.dataClass;

			if (configClass.MenuRef == null) 
			{
				// no user menu reference assigned
				return;
			}
			
			// resolve reference and assign reference to view model
			ViewMenu menu = app.UserMenus[configClass.MenuRef];
			// An unknown menu id is logged, and the view keeps no menu rather than failing the
			// load.
			if (menu == null)
			{
				Log.ErrorFormat("User menu reference with ID '{0}' of view '{1}' not found.", configClass.MenuRef, dataClass.Id);
				return;
			}

			dataClass.ViewMenu = app.UserMenus[configClass.MenuRef];
		}

		/// <summary>
		/// The loading order below matters: later loaders resolve some ids immediately against
		/// collections that earlier loaders filled.
		/// </summary>
		public MagicLensApp LoadMagicLensApp()
		{
			// Clearing first stops view ids from a previous call from raising false duplicate
			// errors.
			usedViewIds.Clear();

			MagicLensApp app = new MagicLensApp(config.Version);

		    app.UserId = config.UserId;
            app.UserNickname = config.UserNickname;
			app.LivestreamHost = config.LivestreamHost;
			app.ToggleVideoLink = config.ToggleVideoLink;

			// The Logo section is read without a null check, so the configuration must provide it.
			app.Logo = config.Logo.Path;
			app.LogoMarginLeft = config.Logo.MarginLeft;
			app.LogoMarginRight = config.Logo.MarginRight;
			app.LogoMarginTop = config.Logo.MarginTop;
			app.LogoMarginBottom = config.Logo.MarginBottom;
			app.LogoEnableBackground = config.Logo.EnableBackground;

			// Without a Languages section, the app gets a single language "en" used as both label
			// and code.
			if (config.Languages != null)
			{
				app.UseLanguageDialog = config.Languages.UseLanguageDialog;
				app.DefaultLanguage = config.Languages.DefaultLanguage;
				app.Languages = new List<Language>();
				foreach (var l in config.Languages.Languages)
				{
					// The label falls back to the code. For example, code "de" with no label gives
					// Language("de", "de").
					var language = new Language(l.LanguageLabel ?? l.LanguageCode, l.LanguageCode);
					app.Languages.Add(language);
				}
			}
			else
			{
				app.DefaultLanguage = "en";
				app.Languages = new List<Language>{new Language(app.DefaultLanguage, app.DefaultLanguage)};
			}

			app.TrackingConfigId = config.TrackingConfigId;

			// For each optional section below that is absent, the matching app flags keep whatever
			// values MagicLensApp starts with.
			if (config.HeaderMenu != null)
			{
				app.EnableHeaderMenu = config.HeaderMenu.Enable;
			}
			if (config.MagicLensMenu != null)
			{
				app.EnableMLMenu = config.MagicLensMenu.Enable;
				app.EnableAnnotation = config.MagicLensMenu.EnableAnnotation;

				app.EnableSessionRecordingByConfiguration = config.MagicLensMenu.EnableSessionRecording;
				app.EnableBreadcrumbs = config.MagicLensMenu.EnableBreadcrumbs;
				app.EnableFileBrowser = config.MagicLensMenu.EnableFileBrowser;
				app.EnableLanguageMenu = config.MagicLensMenu.EnableLanguageMenu;
				app.EnablePin = config.MagicLensMenu.EnablePin;
				app.EnableCloseButton = config.MagicLensMenu.EnableCloseButtonOnAndroid;
			}

			// Settings must be applied before models are loaded, because LoadModel falls back to
			// app.Settings.ModelLoadLevel. The render strategy is initialized only when a Settings
			// section exists.
			if (config.Settings != null)
			{
				app.Settings.ClearColor = config.Settings.ClearColor;
				app.Settings.UseFocusPointForward = config.Settings.UseFocusPointForward;
				app.Settings.ModelLoadLevel = config.Settings.ModelLoadLevel;

				// propagate rendering pipeline configuration
				layerStackManager.InitRenderStrategy(config.Settings.RenderStrategy);
			}

			if (config.MagicLensViewMenu != null)
			{
				app.EnableAutoShowViewMenu = config.MagicLensViewMenu.EnableAutoShowViewMenu;
			}

			// Shared by every loader below. Each entry pairs a config object, the built object and
			// the linker that finishes it.
			List<LateBinding> lateBindings = new List<LateBinding>();

			foreach (MLCConfigV2Slideshow slideshowConfig in config.Slideshows)
			{
				Slideshow slideshow = LoadSlideshow(app, slideshowConfig);
				app.Slideshows.Add(slideshow);
			}

			// Models are loaded before scenes because LoadModel resolves model refs at once
			// through app.UnityModels.Get. A model missing from the collection at that point is
			// logged and dropped from the view.
			foreach (MLCConfigV2Model unityModelConfig in config.Models)
			{
				UnityModel unityModel = LoadUnityModel(app, unityModelConfig);
				app.UnityModels.Add(unityModel);
			}

			// Each scene also adds its views to app.Views and its view points to app.ViewPoints.
			foreach (MLCConfigV2Scene sceneConfig in config.Scenes)
			{
				Scene scene = LoadScene(app, lateBindings, sceneConfig, config.ViewTemplates);
				app.Scenes.Add(scene);
			}

			// Menus must exist before the main menu scene, which resolves its menu immediately.
			// Views get their menus only in the late pass.
			foreach (MLCConfigV2ViewMenu menuConfig in config.Menus)
			{
				ViewMenu menu = LoadUserMenu(app, lateBindings, menuConfig);
				app.UserMenus.Add(menu);
			}

			// Needs the scenes and menus loaded above. app is passed both as app and as
			// magicLensApp.
			app.MainMenuScene = LoadMainMenuScene(app, lateBindings, config.MainMenu, app);

			foreach (MLCConfigV2Graph graph in config.Graphs)
			{
				Graph newgraph = LoadGraph(graph, lateBindings);
				app.Graphs.Add(newgraph);
			}

			// load the graph renderers
			foreach (MLCConfigV2GraphRenderer graphRenderer in config.GraphRenderers)
			{
				GraphRenderer renderer = LoadGraphRenderer(graphRenderer, lateBindings);
				if (renderer != null)
				{
					app.GraphRenderers.Add(renderer);
				}
			}

			// Direct lookups by the ids in config.MainMenu. They run after graphs and renderers
			// are loaded, and require a MainMenu section.
			app.MainMenuScene.MainGraph = app.Graphs[config.MainMenu.Graph];
			app.MainMenuScene.GraphRenderer = app.GraphRenderers[config.MainMenu.GraphRenderer];

			// Late-binding pass. Because it runs after every collection is filled, actions and
			// references may point to any scene, view, model or menu, whatever their order in the
			// config. Linkers run in the order their bindings were added.
			foreach (LateBinding binding in lateBindings)
			{
				binding.linker(app, binding);
			}

			// App-level parameters are created last. A value that fails to parse degrades to a
			// string parameter inside CreateParameter.
			foreach (var parameter in config.Parameters)
			{
			    app.Parameters.Add(CreateParameter(parameter));
			}

			return app;
		}

	    /// <summary>
	    /// The main menu's scene list is resolved right away against magicLensApp.Scenes. A ref
	    /// whose lookup returns null is logged and skipped, so the menu keeps the remaining scenes
	    /// in config order.
	    /// </summary>
	    private MainMenuScene LoadMainMenuScene(MagicLensApp app, List<LateBinding> lateBindings, MLCConfigV2MainMenu configMainMenu, MagicLensApp magicLensApp)
		{
			MainMenuScene mainMenuScene = new MainMenuScene();

			if (configMainMenu != null && configMainMenu.MenuRef != null)
			{
				mainMenuScene.UserMenu = app.UserMenus[configMainMenu.MenuRef];
			}

			foreach (var sceneconfig in configMainMenu.Scenes)
			{
				var scene = magicLensApp.Scenes[sceneconfig.SceneRef];
				if (scene == null)
				{
					Log.ErrorFormat("Scene with id '{0}' found. Can not add the scene to the main-menu. ", sceneconfig.SceneRef);
					continue;
				}
				mainMenuScene.AddScene(scene);
			}
			return mainMenuScene;
		}

		/// <summary>
		/// Delays are parsed with the invariant culture, so "0.5" reads as 0.5 on any device
		/// locale, and a missing delay is 0. If the config object is not the subclass its Type
		/// string expects, the basic controller with the same delays is returned instead. Any other
		/// Type, including "instant", also gets the basic controller.
		/// </summary>
		private IVisibilityController LoadVisibilityController(MLCConfigV2VisibilityController visibilityConfig, UnityModel unityModel)
		{
			float delayIn = visibilityConfig.DelayIn == null ? 0f : float.Parse(visibilityConfig.DelayIn, CultureInfo.InvariantCulture);
			float delayOut = visibilityConfig.DelayOut == null ? 0f : float.Parse(visibilityConfig.DelayOut, CultureInfo.InvariantCulture);

			switch (visibilityConfig.Type)
			{
				case "cullplane":
					MLCConfigV2VisibilityControllerCullPlane cullPlaneConfig = visibilityConfig as MLCConfigV2VisibilityControllerCullPlane;
					if (cullPlaneConfig == null)
					{
						Log.Error("Could not parse xml configuration for cull plane visibility controller!");
						// return default controller if xml parsing fails
						return new VisibilityController(visibilityConfig.Id, unityModel, unityProvider, delayIn, delayOut);
					}

					CullPlaneVisibilityController controller = new CullPlaneVisibilityController(visibilityConfig.Id, unityModel, unityProvider);
					controller.DelayIn = delayIn;
					controller.DelayOut = delayOut;
					// These strings are required for the cull plane type. float.Parse throws on
					// null or malformed text, and nothing here catches it, so the exception leaves
					// LoadMagicLensApp.
					controller.Duration = float.Parse(cullPlaneConfig.Duration, CultureInfo.InvariantCulture);
					controller.UseSharedMaterial = cullPlaneConfig.UseSharedMaterial;
					controller.GlowSize = float.Parse(cullPlaneConfig.GlowSize, CultureInfo.InvariantCulture);
					controller.GlowPower = float.Parse(cullPlaneConfig.GlowPower, CultureInfo.InvariantCulture);
					controller.GlowColor = cullPlaneConfig.GlowColor;
					controller.StartPosition = cullPlaneConfig.StartPlane.Pos;
					controller.StartNormal = cullPlaneConfig.StartPlane.Normal;
					controller.EndPosition = cullPlaneConfig.EndPlane.Pos;
					controller.EndNormal = cullPlaneConfig.EndPlane.Normal;
					return controller;

				case "movement":
					MLCConfigV2VisibilityControllerMovement movementConfig = visibilityConfig as MLCConfigV2VisibilityControllerMovement;
					if (movementConfig == null)
					{
						Log.Error("Could not parse xml configuration for movement visibility controller!");
						// return default controller if xml parsing fails
						return new VisibilityController(visibilityConfig.Id, unityModel, unityProvider, delayIn, delayOut);
					}
					
					// The global:: qualifier resolves this type from the global namespace rather
					// than from this file's namespaces.
					global::MovementVisibilityController movementController = new global::MovementVisibilityController(visibilityConfig.Id, unityModel, unityProvider);
					movementController.DelayIn = delayIn;
					movementController.DelayOut = delayOut;
					movementController.Duration = float.Parse(movementConfig.Duration, CultureInfo.InvariantCulture);
					movementController.StartPosition = movementConfig.StartPosition;
					movementController.StartEulerAngles = movementConfig.StartRotation;
					movementController.EndPosition = movementConfig.EndPosition;
					movementController.EndEulerAngles = movementConfig.EndRotation;
					return movementController;

				default:
					return new VisibilityController(visibilityConfig.Id, unityModel, unityProvider, delayIn, delayOut);
			}
		}

		/// <summary>
		/// Builds the shared Unity model that views reference by id. ModelType is matched against
		/// the enum names exactly, and an empty or unknown value becomes Virtual.
		/// </summary>
		private UnityModel LoadUnityModel(MagicLensApp app, MLCConfigV2Model modelConfig)
		{
			UnityModel unityModel = new UnityModel(modelConfig.Id, modelManager);
			unityModel.AssetBundlePath = modelConfig.AssetBundlePath;
			unityModel.ModelPath = modelConfig.ModelPath;
			if( !String.IsNullOrEmpty( modelConfig.ModelType ) 
			 && Enum.IsDefined(typeof(ModelType), modelConfig.ModelType )){
				unityModel.ModelType = (ModelType)Enum.Parse(typeof(ModelType), modelConfig.ModelType);
			}else{
				unityModel.ModelType = ModelType.Virtual;
			}
			unityModel.Position = modelConfig.Pos;
			unityModel.Rotation = modelConfig.Rot;
			unityModel.Scale = modelConfig.Scale;

			// The controller is built for this model instance, so models that name the same
			// controller id each get their own controller.
			unityModel.VisibilityController = CreateVisibilityController(modelConfig.VisibilityControllerId, unityModel);

			return unityModel;
		}

		/// <summary>
		/// Nodes are added before connections so that Ref1 and Ref2 can name any node of the graph.
		/// Node actions are deferred to the late pass.
		/// </summary>
		private Graph LoadGraph(MLCConfigV2Graph graphConfig, List<LateBinding> lateBindings)
		{
			Graph graph = new Graph(graphConfig.Id);

			List<MLCConfigV2Node> referencingNodes = new List<MLCConfigV2Node>();
			foreach (var node in graphConfig.Nodes)
			{
				Node newnode = graph.AddNode(node.Id, node.Label, node.StartlevelNode, node.Thumbnail);
				lateBindings.Add(new LateBinding(node, newnode, LinkRefsInNode));
			}

			foreach (var connection in graphConfig.Connections)
			{
				graph.AddConnection(connection.Ref1, connection.Ref2);
			}
			return graph;
		}

		/// <summary>
		/// Chooses the renderer by the runtime type of its config. Any other type is logged and
		/// returns null, and the caller skips null.
		/// </summary>
		private GraphRenderer LoadGraphRenderer(MLCConfigV2GraphRenderer graphRendererConfig, List<LateBinding> lateBindings)
		{
			if (graphRendererConfig is MLCConfigV2GridMenuRenderer)
			{
				MLCConfigV2GridMenuRenderer gridMenuRendererConfig = graphRendererConfig as MLCConfigV2GridMenuRenderer;
				GridMenuRenderer gridMenuRenderer = new GridMenuRenderer(graphRendererConfig.Id);
				gridMenuRenderer.BackgroundImage = gridMenuRendererConfig.BackgroundImage;
				return gridMenuRenderer;
			}
			else if (graphRendererConfig is MLCConfigV2TreeRenderer)
			{
				MLCConfigV2TreeRenderer treeRendererConfig = graphRendererConfig as MLCConfigV2TreeRenderer;
				TreeRenderer treeRenderer = new TreeRenderer(graphRendererConfig.Id);

				treeRenderer.EnableDepthOfField = treeRendererConfig.EnableDepthOfField;
				treeRenderer.BackgroundImage = treeRendererConfig.BackgroundImage;
				treeRenderer.BackgroundColor = treeRendererConfig.BackgroundColor;
				treeRenderer.NodeImage = treeRendererConfig.NodeImage;
				treeRenderer.NodeColor = treeRendererConfig.NodeColor;
				treeRenderer.LabelColor = treeRendererConfig.LabelColor;
				treeRenderer.ConnectionColorStart = treeRendererConfig.ConnectionColorStart;
				treeRenderer.ConnectionColorEnd = treeRendererConfig.ConnectionColorEnd;
				treeRenderer.ConnectionWidth = treeRendererConfig.ConnectionWidth;
				treeRenderer.CameraDirection = treeRendererConfig.CameraDirection;
				treeRenderer.Spacing = treeRendererConfig.Spacing;
				treeRenderer.Distance = treeRendererConfig.Distance;

				return treeRenderer;
			}

			Log.Error("Unknown type for a graph-renderer");
			return null;
		}

		/// <summary>
		/// A null id, or an id not found in config.VisibilityControllers, yields a synthesized
		/// config with Type "instant". LoadVisibilityController then handles it in its default
		/// branch.
		/// </summary>
		private IVisibilityController CreateVisibilityController(string visibilityControllerId, UnityModel unityModel)
		{
			MLCConfigV2VisibilityController visibilityConfig = null;
			if (visibilityControllerId != null)
			{
				visibilityConfig = GetVisibilityConfig(visibilityControllerId);
			}
			if (visibilityConfig == null)
			{
				visibilityConfig = new MLCConfigV2VisibilityController();
				visibilityConfig.Id = DefaultVisibilityControllerId;
				visibilityConfig.Type = "instant";
				Log.Info("Creating default instant visibility controller for model");
			}
			return LoadVisibilityController(visibilityConfig, unityModel);
		}

		/// <summary>
		/// The icon is set only when one is given; otherwise the entry keeps the factory's value.
		/// The action is deferred because it may target anything in the app.
		/// </summary>
		private ViewMenuActionEntry LoadMenuActionEntry(MagicLensApp app, List<LateBinding> lateBindings, MLCConfigV2ViewMenuActionEntry actionEntryConfig)
		{
			ViewMenuActionEntry actionEntry = modelFactory.CreateUserMenuActionEntry(actionEntryConfig.Label);
			if (!String.IsNullOrEmpty(actionEntryConfig.Icon))
			{
				actionEntry.IconResourceId = actionEntryConfig.Icon;
			}

			lateBindings.Add(new LateBinding (actionEntryConfig, actionEntry, LinkRefsInMenuEntry));
			return actionEntry;
		}

		/// <summary>
		/// Submenus hold only action entries, so menus nest at most one level deep.
		/// </summary>
		private ViewMenuSubMenuEntry LoadMenuSubMenuEntry(MagicLensApp app, List<LateBinding> lateBindings, MLCConfigV2ViewMenuSubMenuEntry subMenuEntryConfig)
		{
			ViewMenuSubMenuEntry subMenuEntry = modelFactory.CreateUserMenuSubMenuEntry(subMenuEntryConfig.Label);
			if (!String.IsNullOrEmpty(subMenuEntryConfig.Icon))
			{
				subMenuEntry.IconResourceId = subMenuEntryConfig.Icon;
			}
			
			foreach (MLCConfigV2ViewMenuActionEntry actionEntryConfig in subMenuEntryConfig.Entries)
			{
				ViewMenuActionEntry actionEntry = LoadMenuActionEntry(app, lateBindings, actionEntryConfig);
				subMenuEntry.Entries.Add(actionEntry);
			}

			return subMenuEntry;
		}

		/// <summary>
		/// Entries are dispatched by runtime config type. A missing label is logged, but the entry
		/// is still built. An entry of any other type is logged and dropped.
		/// </summary>
		private ViewMenu LoadUserMenu(MagicLensApp app, List<LateBinding> lateBindings, MLCConfigV2ViewMenu menuConfig)
		{
			ViewMenu menu = modelFactory.CreateMenu(menuConfig.Id);
			foreach (MLCConfigV2ViewMenuEntry entryConfig in menuConfig.Entries)
			{
				if (entryConfig is MLCConfigV2ViewMenuActionEntry)
				{
					// action menu entry
					if(entryConfig.Label == null)
					{
						Log.Error("ViewMenu label attribute is not set! Did you place the label text as the text inside the entry?");
					}
					ViewMenuActionEntry actionEntry = LoadMenuActionEntry(app, lateBindings, entryConfig as MLCConfigV2ViewMenuActionEntry);
					menu.Entries.Add(actionEntry);
				}
				else if(entryConfig is MLCConfigV2ViewMenuSubMenuEntry)
				{
					// sub menu entry
					if(entryConfig.Label == null)
					{
						Log.Error("ViewMenu label attribute is not set! Did you place the label text as the text inside the submenuentry?");
					}
					ViewMenuSubMenuEntry subMenuEntry = LoadMenuSubMenuEntry(app, lateBindings, entryConfig as MLCConfigV2ViewMenuSubMenuEntry);
					menu.Entries.Add(subMenuEntry);
				}
				else
				{
					Log.ErrorFormat("Unknown entry type '{0}' for the user menu: '{1}'", entryConfig.Label, menuConfig.Id);
				}
			}
			return menu;
		}

		/// <summary>
		/// Missing camera settings are filled in on the config object itself: near 0.1, far 1000,
		/// both ranges -360 to 360, and a camera at (0, 10, -10) looking at the origin.
		/// </summary>
		private Scene LoadScene(MagicLensApp magicLensApp, List<LateBinding> lateBindings, MLCConfigV2Scene sceneConfig, List<MLCConfigV2View> viewtemplates)
		{
			if (sceneConfig.CameraSettings == null)
			{
				sceneConfig.CameraSettings = new MLCConfigV2CameraSettings();
				sceneConfig.CameraSettings.FarPlane = "1000";
				sceneConfig.CameraSettings.NearPlane = "0.1";
				sceneConfig.CameraSettings.HorizontalRange = new Vector2(-360, 360);
				sceneConfig.CameraSettings.VerticalRange = new Vector2(-360, 360);
				sceneConfig.CameraSettings.Pos = new Vector3(0, 10, -10);
				sceneConfig.CameraSettings.LookAt = Vector3.zero;
			}

			Scene scene;
			// AR versus VR is decided only by whether the scene lists any target refs, so
			// TargetRefs must not be null.
			bool isAr = sceneConfig.TargetRefs.Count > 0;
			if (isAr)
			{
				scene = modelFactory.CreateARScene(sceneConfig.Id, magicLensApp);
			}
			else
			{
				scene = modelFactory.CreateVRScene(sceneConfig.Id, magicLensApp);
			}

			scene.Name = sceneConfig.Name;
			scene.ThumbnailName = sceneConfig.Thumb;
			scene.LoadAsync = sceneConfig.LoadAsync;

			/* get camera near / far plane values
			 */
			if (sceneConfig.CameraSettings != null)
			{
				// Invariant-culture parsing, so "0.1" becomes 0.1f regardless of locale.
				scene.NearPlane = float.Parse(sceneConfig.CameraSettings.NearPlane, CultureInfo.InvariantCulture);
				scene.FarPlane = float.Parse(sceneConfig.CameraSettings.FarPlane, CultureInfo.InvariantCulture);
			}
			else
			{
				scene.NearPlane = 0.1f;
				scene.FarPlane = 1000f;
			}

			foreach (var parameter in sceneConfig.Parameters)
			{
			    scene.Parameters.Add(CreateParameter(parameter));
			}

			/* load all standard views
			 */
			foreach (var viewConfig in sceneConfig.Views)
			{
				// Ids are checked across every scene of this load, not just the current one.
				if (usedViewIds.Contains(viewConfig.Id))
				{
					Log.ErrorFormat("View id {0} is used more than once! Please adjust your config!", viewConfig.Id);
				}

				usedViewIds.Add(viewConfig.Id);
				View view = LoadView(magicLensApp, lateBindings, scene, viewConfig, viewtemplates);
				scene.Views.Add(view);
				magicLensApp.Views.Add(view);
			}

			/* load the AR specific stuff (tracker, target and targetview) or VR stuff (camera settings)
			 */
			if (isAr)
			{
				// The AR and VR casts rely on the factory returning the matching subtype for
				// CreateARScene and CreateVRScene.
				ARScene arScene = scene as ARScene;
				arScene.TrackerName = sceneConfig.TrackerName;
				arScene.TargetLostImage = sceneConfig.TargetLostImage;
				foreach (MLCConfigV2TargetRef targetRefConfig in sceneConfig.TargetRefs)
				{
					Target target = LoadTarget(arScene, targetRefConfig);
					if (target != null)
					{
						arScene.Targets.Add(target);
					}
				}
			}
			else
			{
				VRScene vrScene = scene as VRScene;

				/* VR specific: get camera settings
				 */
				vrScene.CameraPosition	= sceneConfig.CameraSettings.Pos;
				vrScene.CameraLookAt	= sceneConfig.CameraSettings.LookAt;
				vrScene.HorizontalRange = sceneConfig.CameraSettings.HorizontalRange;
				vrScene.VerticalRange	= sceneConfig.CameraSettings.VerticalRange;

				// If the configured default view id does not resolve, the scene's first view is
				// used instead.
				vrScene.DefaultView     = vrScene.Views.Get(sceneConfig.DefaultView);
				if (vrScene.DefaultView == null)
				{
					vrScene.DefaultView = vrScene.Views.FirstItem();
				}
			}

			return scene;
		}

		/// <summary>
		/// Target view refs are looked up in this scene only. Unknown refs are logged and skipped.
		/// Each resolved view gets a back-reference to the target.
		/// </summary>
		private Target LoadTarget(ARScene scene, MLCConfigV2TargetRef targetRefConfig)
		{
			Target target = modelFactory.CreateTarget(targetRefConfig.Id, scene);

			String validDefaultViewRefId = null;
			foreach (MLCConfigV2ViewRef viewRef in targetRefConfig.ViewRefs)
			{
				View view = scene.Views.Get(viewRef.Id);
				if (view == null)
				{
					Log.ErrorFormat("View reference with ID '{0}' not found", viewRef.Id);
					continue;
				}

				if (viewRef.Id == targetRefConfig.DefaultView)
				{
					validDefaultViewRefId = targetRefConfig.DefaultView;
				}
				view.Target = target;
				target.Views.Add(view);
			}
			// The default view is looked up through the validated id, so a default that is not
			// among this target's resolved view refs is never used directly.
			target.DefaultView = scene.Views.Get(validDefaultViewRefId);
			target.UseDefaultViewOnTargetFound = targetRefConfig.UseDefaultViewOnTargetFound;
			return target;
		}

	    /// <summary>
	    /// Adapter that fits CreateFromTemplate into CombineWithTemplate's modifier signature. The
	    /// two ModifyViewPoint overloads are chosen by the static type of the lambda argument.
	    /// </summary>
	    private static MLCConfigV2ActionPoint ModifyActionPoint(MLCConfigV2ActionPoint ap,
	        List<MLCConfigV2TemplateParameter> parameters)
	    {
	        return ap.CreateFromTemplate(parameters);
	    }

        private static MLCConfigV2Focuspoint ModifyViewPoint(MLCConfigV2Focuspoint fp, List<MLCConfigV2TemplateParameter> parameters)
	    {
	        return fp.CreateFromTemplate(parameters);
	    }

        private static MLCConfigV2PanoPoint ModifyViewPoint(MLCConfigV2PanoPoint pp, List<MLCConfigV2TemplateParameter> parameters)
	    {
	        return pp.CreateFromTemplate(parameters);
	    }

        /// <summary>
        /// Appends each template item whose key matches nothing already in original, so the view's
        /// own entries win. original is mutated in place. For example, original {a} with template
        /// {a, b} becomes {a, modifier(b)}. A null template changes nothing. When no modifier is
        /// given, a second template item with an already-added key is also skipped.
        /// </summary>
        private static void CombineWithTemplate<T>(List<T> original, List<T> template, Func<T, T, bool> equals,
			Func<T, T> modifier = null
		)
		{
			if (template == null)
			{
				return;
			}
			
			foreach (var item in template)
			{
				if (original.FindIndex(v => equals(item, v)) < 0)
				{
					if (modifier!=null)
					{
						original.Add(modifier(item));
					}
					else
					{
						original.Add(item);
					}
				}
			}
		}

		/// <summary>
		/// Merges the view's template into its config first, then builds the parameters, models,
		/// action points and view points from the merged lists.
		/// </summary>
		private View LoadView(MagicLensApp app, List<LateBinding> lateBindings, Scene scene, MLCConfigV2View viewConfig, List<MLCConfigV2View> viewTemplates)
		{
			View view = modelFactory.CreateView(viewConfig.Id, viewConfig.Name, scene);

		    // check if view uses template and merge data
		    var viewTemplate = viewTemplates.Find(v => v.Id == viewConfig.TemplateId);
		    if (viewTemplate != null)
		    {
		        // The view's template parameters are copied, with "view" and "scene" appended
		        // after them. Copying leaves viewConfig.TemplateParameters itself unchanged.
		        var templateParameters = new List<MLCConfigV2TemplateParameter>(viewConfig.TemplateParameters)
		        {
		            new MLCConfigV2TemplateParameter() {Key = "view", Value = viewConfig.Id},
		            new MLCConfigV2TemplateParameter() {Key = "scene", Value = scene.Id}
		        };

		        // parameters
		        CombineWithTemplate(viewConfig.Parameters, viewTemplate.Parameters, (a,b) => a.Id == b.Id);

		        // other config values
		        CombineWithTemplate(viewConfig.ModelRefs, viewTemplate.ModelRefs, (a, b) => a.Id == b.Id);
		        // Action, focus and pano points are passed through CreateFromTemplate with the
		        // template parameters before being added.
		        CombineWithTemplate(viewConfig.ActionPoints, viewTemplate.ActionPoints, (a, b) => a.Id == b.Id, ap => ModifyActionPoint(ap, templateParameters));
		        CombineWithTemplate(viewConfig.FocusPoints, viewTemplate.FocusPoints, (a, b) => a.Id == b.Id, fp => ModifyViewPoint(fp, templateParameters));
		        CombineWithTemplate(viewConfig.PanoPoints, viewTemplate.PanoPoints, (a, b) => a.Id == b.Id, pp => ModifyViewPoint(pp, templateParameters));
		    }

		    foreach (var parameter in viewConfig.Parameters)
		    {
		        view.Parameters.Add(CreateParameter(parameter));
		    }

			// load all model refs
			foreach (MLCConfigV2ModelRef unityModelRefConfig in viewConfig.ModelRefs)
			{
				Model model = LoadModel(app, lateBindings, view, unityModelRefConfig);
				if (model != null)
				{
					view.Models.Add(model);
				}
			}

			// load all action points
			foreach (MLCConfigV2ActionPoint actionPointConfig in viewConfig.ActionPoints)
			{
				// Action points are never null here, so each one is added and given a
				// back-reference to its view.
				ActionPoint actionPoint = LoadActionPoint(app, lateBindings, actionPointConfig);
				actionPoint.View = view;
				view.ActionPoints.Add(actionPoint);
			}

			// load all view points using the focus point type
			foreach (MLCConfigV2Focuspoint viewPointConfig in viewConfig.FocusPoints)
			{
				IViewPoint viewPoint = LoadViewPoint(app, lateBindings, view, viewPointConfig);
				if (viewPoint != null)
				{
					view.ViewPoints.Add(viewPoint);
					app.ViewPoints.Add(viewPoint);
				}
			}

			// load all view points using the pano point type
			foreach (MLCConfigV2PanoPoint viewPointConfig in viewConfig.PanoPoints)
			{
				IViewPoint viewPoint = LoadViewPoint(app, lateBindings, view, viewPointConfig);
				if (viewPoint != null)
				{
					view.ViewPoints.Add(viewPoint);
					app.ViewPoints.Add(viewPoint);
				}
			}

			// The view's own binding attaches its user menu during the late pass.
			lateBindings.Add(new LateBinding (viewConfig, view, LinkRefsInView));
			return view;
		}

		/// <summary>
		/// The action itself is created later by LinkRefsInActionPoint, because it may target items
		/// not yet loaded.
		/// </summary>
		private ActionPoint LoadActionPoint(MagicLensApp app, List<LateBinding> lateBindings, MLCConfigV2ActionPoint actionPointConfig)
		{
			ActionPoint actionPoint = modelFactory.CreateActionPoint(actionPointConfig.Id);
			actionPoint.IconId = actionPointConfig.IconId;
			actionPoint.Label = actionPointConfig.Label;

			lateBindings.Add(new LateBinding(actionPointConfig, actionPoint, LinkRefsInActionPoint));

			actionPoint.Position = actionPointConfig.Pos;
			actionPoint.Rotation = actionPointConfig.Rot;
			// A scale near zero counts as unset: 0 or 0.00005 becomes 1, while 0.5 stays 0.5.
			if(Mathf.Abs(actionPointConfig.Scale) < 0.0001f) {
				actionPoint.Scale = 1f;
			}else{
				actionPoint.Scale = actionPointConfig.Scale;
			}

			return actionPoint;
		}

		/// <summary>
		/// The Unity model must already be loaded, otherwise null is returned and the view skips
		/// this ref. A LoadLevel that is empty or not an enum name falls back to
		/// app.Settings.ModelLoadLevel.
		/// </summary>
		private Model LoadModel(MagicLensApp app, List<LateBinding> lateBindings, View view, MLCConfigV2ModelRef modelRefConfig)
		{
			UnityModel unityModel = app.UnityModels.Get(modelRefConfig.Id);
			if (unityModel == null)
			{
				Log.ErrorFormat("UnityModel reference with ID '{0}' not found", modelRefConfig.Id);
				return null;
			}
			Model model = modelFactory.CreateModel(modelRefConfig.Id, view);
			model.UnityModel = unityModel;

			if (!string.IsNullOrEmpty(modelRefConfig.LoadLevel) && Enum.IsDefined(typeof(ModelLoadLevel), modelRefConfig.LoadLevel))
			{
				model.LoadLevel = (ModelLoadLevel)Enum.Parse(typeof(ModelLoadLevel), modelRefConfig.LoadLevel);
			}
			else
			{
				model.LoadLevel = app.Settings.ModelLoadLevel;
			}

			return model;
		}

		/// <summary>
		/// The factory picks a builder for the config subtype. The builder creates the view point
		/// now and is stored as the binding's data object, so that its own Link method can resolve
		/// references in the late pass.
		/// </summary>
		private IViewPoint LoadViewPoint(MagicLensApp app, List<LateBinding> lateBindings, View view, MLCConfigV2ViewPoint viewPointConfig)
		{
			var builder = modelFactory.CreateViewPoint(view, viewPointConfig);
			if (builder == null)
			{
				Log.ErrorFormat("Failed to construct ViewPoint builder. config id:{0}", viewPointConfig.Id);
				return null;
			}

			IViewPoint vp = builder.Create();
			lateBindings.Add(new LateBinding(viewPointConfig, builder, builder.Link));
			return vp;
		}

		private Slideshow LoadSlideshow(MagicLensApp magicLensApp, MLCConfigV2Slideshow slideshowConfig)
		{
			Slideshow slideshow = modelFactory.CreateSlideshow(slideshowConfig.Id, slideshowConfig.Name, magicLensApp);

			// Pages are numbered from 1, and the number becomes part of each page id.
			for (int i = 0; i < slideshowConfig.Pages.Count; i++)
			{
				SlideshowPage page = LoadSlideshowPage(slideshow, i + 1, slideshowConfig.Pages[i]);
				slideshow.SlideshowPages.Add(page);
			}
			return slideshow;
		}

		private SlideshowPage LoadSlideshowPage(Slideshow slideshow, int pageNo, MLCConfigV2SlideshowPage pageConfig)
		{
			// For example, the third page of slideshow "intro" gets the id "intro 3".
			string pageId = slideshow.Id + " " + pageNo;
			SlideshowPage page = modelFactory.CreateSlideshowPage(pageId, slideshow);
			foreach (MLCConfigV2SlideshowPageRow rowConfig in pageConfig.Rows)
			{
				SlideshowPageRow row = LoadSlideshowPageRow(page, rowConfig);
				page.SlideshowRows.Add(row);
			}
			return page;
		}

		private SlideshowPageRow LoadSlideshowPageRow(SlideshowPage page, MLCConfigV2SlideshowPageRow rowConfig)
		{
			SlideshowPageRow row = modelFactory.CreateSlideshowPageRow(page);
			foreach (MLCConfigV2SlideshowPageItem itemConfig in rowConfig.Items)
			{
				SlideshowPageItem item = LoadSlideshowPageItem(row, itemConfig);
				row.SlideshowItems.Add(item);
			}
			return row;
		}

		/// <summary>
		/// Text, image and video configs are tried in turn. A config of any other type yields null.
		/// </summary>
		private SlideshowPageItem LoadSlideshowPageItem(SlideshowPageRow row, MLCConfigV2SlideshowPageItem itemConfig)
		{
			MLCConfigV2SlideshowPageItemText textConfig = itemConfig as MLCConfigV2SlideshowPageItemText;
			MLCConfigV2SlideshowPageItemImage imageConfig = itemConfig as MLCConfigV2SlideshowPageItemImage;
			MLCConfigV2SlideshowPageItemVideo videoConfig = itemConfig as MLCConfigV2SlideshowPageItemVideo;

			if (textConfig != null)
			{
				SlideshowPageItemText item = modelFactory.CreateSlideshowPageItemText(row);
				item.Value = textConfig.Value;
				return item;
			}
			if (imageConfig != null)
			{
				SlideshowPageItemImage item = modelFactory.CreateSlideshowPageItemImage(row);
				item.Src = imageConfig.Src;
				return item;
			}
			if (videoConfig != null)
			{
				SlideshowPageItemVideo item = modelFactory.CreateSlideshowPageItemVideo(row);
				item.Src = videoConfig.Src;
				item.Loop = videoConfig.Loop;
				if (videoConfig.Bookmarks.Count > 0)
				{
					foreach (MLCConfigV2VideoBookmark bookmarkConfig in videoConfig.Bookmarks)
					{
						// Bookmark times are copied in config order.
						item.Bookmarks.Add(bookmarkConfig.Time);
					}
				}
				return item;
			}
			return null;
		}

		/// <summary>
		/// Linear search returning the first controller with a matching id, or null when none
		/// matches.
		/// </summary>
		private MLCConfigV2VisibilityController GetVisibilityConfig(string id)
		{
			foreach (MLCConfigV2VisibilityController controller in config.VisibilityControllers)
			{
				if (controller.Id == id)
				{
					return controller;
				}
			}
			return null;
		}

		private MLCConfigV2Model GetModelConfig(string id)
		{
			foreach (MLCConfigV2Model model in config.Models)
			{
				if (model.Id == id)
					return model;
			}
			return null;
		}

	    /// <summary>
	    /// A FormatException from the factory degrades the parameter to a string holding the raw
	    /// value, so one bad typed value does not abort the load. Other exceptions propagate.
	    /// </summary>
	    private IParameter CreateParameter(MLCConfigV2Parameter configParameter)
	    {
	        try
	        {
	            return ParameterFactory.CreateParameter(configParameter.Id, configParameter.Value, configParameter.Type);
	        }
	        catch (FormatException)
	        {
	            Log.ErrorFormat("Format exception, Parameter {0}, Type {1} , Value {2}",
	                configParameter.Id, configParameter.Type, configParameter.Value);

	            return new ParameterString(configParameter.Id, configParameter.Value);
	        }
	    }
		
	}
}
