/*
 * Holds the app's configuration flags, content collections and UI parts, and delegates loading and
 * mode changes to a MagicLensAppController. The constructor creates empty collections, the file
 * browser, language popup, meeting notes, settings screen and settings, while Controller, Menu,
 * Header, Footer and ViewMenu are assigned from outside. All of these must be set before
 * Initialize, which hands the app to the controller and then to each part. Load must follow
 * Initialize; the controller's loaded event is then re-raised as MagicLensAppLoadedEvent, with
 * this app as sender.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.MLC.Annotation;
using Lorsavo.MagicLens.MLC.Browser;
using Lorsavo.MagicLens.MLC.Graphs;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;
using Lorsavo.MagicLens.MLC.Localization;
using Lorsavo.MagicLens.MLC.Parameters;
using Lorsavo.MagicLens.MLC.Session;
using Lorsavo.MagicLens.MLC.Settings;
using Lorsavo.MagicLens.MLC.UI;

namespace Lorsavo.MagicLens.MLC
{
    public class MagicLensApp
    {
        protected bool enableSessionRecordingByConfiguration;

        static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        public MagicLensApp(int version)
        {
            this.Version = version;
            this.Scenes = new EntityCollection<Scene>();
            this.UserMenus = new EntityCollection<ViewMenu>();
            this.Slideshows = new EntityCollection<Slideshow>();
            this.ViewPoints = new EntityCollection<IViewPoint>();
            this.Views = new EntityCollection<View>();
            this.UnityModels = new EntityCollection<UnityModel>();
            this.Graphs = new EntityCollection<Graph>();
            this.GraphRenderers = new EntityCollection<GraphRenderer>();
            this.Parameters = new EntityCollection<IParameter>();
            this.FileBrowser = new FileBrowser();
            this.LanguageSelectorPopup = new LanguageSelectorPopup();
            this.MeetingNotes = new MeetingNotes();
            this.SettingsScreen = new SettingsScreen();
            this.Settings = new MagicLensAppSettings();
        }

        public MagicLensAppController Controller { get; set; }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public int Version { get; private set; }

        public string UserId { get; set; }

        public string UserNickname { get; set; }

        public string LivestreamHost { get; set; }

        public string ToggleVideoLink { get; set; }

        public string Logo { get; set; }

        public float LogoMarginLeft { get; set; }
        public float LogoMarginRight { get; set; }
        public float LogoMarginTop { get; set; }
        public float LogoMarginBottom { get; set; }

        public bool LogoEnableBackground { get; internal set; }

        public string DefaultLanguage { get; set; }

        /// <summary>
        /// Not created by the constructor, so it is null until assigned.
        /// </summary>
        public List<Language> Languages { get; set; }

        public bool UseLanguageDialog { get; set; }

        public string TrackingConfigId { get; set; }

        public bool EnableHeaderMenu { get; set; }

        public bool EnableMLMenu { get; set; }

        public bool EnableAnnotation { get; set; }

        /// <summary>
        /// True only when all three sources allow recording. Each one is false until set, so
        /// recording stays off by default. Every read logs all three values.
        /// </summary>
        public bool EnableSessionRecording
        {
            get
            {
                Log.Info("EnableSessionRecordingByConfiguration = " + EnableSessionRecordingByConfiguration);
                Log.Info("EnableSessionRecordingByUserRights = " + EnableSessionRecordingByUserRights);
                Log.Info("EnableSessionRecordingByAvailableMeetingData = " + EnableSessionRecordingByAvailableMeetingData);
                return EnableSessionRecordingByConfiguration && EnableSessionRecordingByUserRights && EnableSessionRecordingByAvailableMeetingData;
            }
        }

        /// <summary>
        /// The three setters are public but their getters are protected, so outside code can read
        /// only the combined EnableSessionRecording.
        /// </summary>
        public bool EnableSessionRecordingByConfiguration { protected get; set; }

        public bool EnableSessionRecordingByUserRights { protected get; set; }

        public bool EnableSessionRecordingByAvailableMeetingData { protected get; set; }

        public bool EnableBreadcrumbs { get; set; }

        public bool EnableFileBrowser { get; set; }

        public bool EnableLanguageMenu { get; set; }

        public bool EnablePin { get; set; }

        public bool EnableCloseButton { get; set; }

        public bool UseFocusPointForward { get; set; }

        public bool EnableAutoShowViewMenu { get; set; }

        /// <summary>
        /// Created by the constructor with a black clear color; the controller reads ClearColor
        /// during Initialize.
        /// </summary>
        public MagicLensAppSettings Settings { get; private set; }

        public MLMenu Menu { get; set; }

        public MLViewMenu ViewMenu { get; set; }

        public MLHeaderBar Header { get; set; }

        public MLFooterBar Footer { get; set; }

        public MainMenuScene MainMenuScene { get; set; }

        public EntityCollection<Scene> Scenes { get; private set; }

        public EntityCollection<Slideshow> Slideshows { get; private set; }

        public EntityCollection<ViewMenu> UserMenus { get; private set; }

        public EntityCollection<IViewPoint> ViewPoints { get; private set; }

        public EntityCollection<View> Views { get; private set; }

        public EntityCollection<UnityModel> UnityModels { get; private set; }

        public EntityCollection<Graph> Graphs { get; private set; }

        public EntityCollection<GraphRenderer> GraphRenderers { get; private set; }

        public EntityCollection<IParameter> Parameters { get; private set; }

        public FileBrowser FileBrowser { get; private set; }

        public LanguageSelectorPopup LanguageSelectorPopup { get; private set; }

        public MeetingNotes MeetingNotes { get; private set; }

        public SettingsScreen SettingsScreen { get; private set; }

        public Scene ActiveScene { get; internal set; }

        /// <summary>
        ///     Gets the state of the controller.
        /// </summary>
        /// <value>
        ///     The state.
        /// </value>
        public EntityState State
        {
            // Delegates to the controller, so reading it before Controller is assigned throws
            // NullReferenceException.
            get { return Controller.State; }
        }

        public event EventHandler MagicLensAppLoadedEvent;
        /// <summary>
        /// Raised with this app as sender, in response to the controller's own loaded event.
        /// </summary>
        private void OnMagicLensAppLoaded()
        {
            if (MagicLensAppLoadedEvent != null)
            {
                MagicLensAppLoadedEvent(this, EventArgs.Empty);
            }
        }

        public event EventHandler<CustomActionEventArgs> CustomActionExecutedEvent;
        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void OnCustomActionExecuted(string actionParameter)
        {
            if (CustomActionExecutedEvent != null)
            {
                CustomActionExecutedEvent(this, new CustomActionEventArgs(actionParameter));
            }
        }

        public virtual void Initialize()
        {
            Log.Info("MagicLensApp: Initialize start");
            // The controller goes first: it stores this app, copies Settings.ClearColor to the
            // layer stack and connects Menu, Header, Footer and ViewMenu to a new UI layer.
            this.Controller.Initialize(this);
            this.FileBrowser.Initialize(this);
            this.LanguageSelectorPopup.Initialize(this);
            this.MeetingNotes.Initialize(this);
            this.SettingsScreen.Initialize(this);

            // Subscribing here, before Load, lets the loaded event be forwarded whether it fires
            // inside Load or later from a logo or model callback. Calling Initialize twice would
            // subscribe twice and forward the event twice.
            Controller.MagicLensAppLoadedEvent += HandleMagicLensAppLoaded;
            Log.Info("MagicLensApp: Initialize finished");
        }

        public void Load()
        {
            Log.Info("Load magic-lens app");
            // Starts loading the start-up models and the logo. Completion is signalled through
            // MagicLensAppLoadedEvent, which may fire after this call returns.
            this.Controller.Load();
        }

        public void SwitchToAnnotationMode()
        {
            // A null annotation makes the controller call Show(true) and set no annotation data.
            this.Controller.SwitchToAnnotationMode(null);
        }

        public void SwitchToAnnotationMode(AnnotationData annotationData)
        {
            this.Controller.SwitchToAnnotationMode(annotationData);
        }

        public bool HasARScene()
        {
            // Returns true at the first ARScene; an empty Scenes collection gives false.
            foreach (var scene in Scenes)
            {
                if (scene is ARScene)
                {
                    return true;
                }
            }

            return false;
        }

        public void ShowLoadingScreen()
        {
            this.Controller.ShowLoadingScreen();
        }

        public void HideLoadingScreen()
        {
            this.Controller.HideLoadingScreen();
        }

        public void ExecuteCustomAction(string actionParameter)
        {
            // Only raises CustomActionExecutedEvent; the meaning of the parameter is left to the
            // subscribers.
            this.OnCustomActionExecuted(actionParameter);
        }

        private void HandleMagicLensAppLoaded(object sender, EventArgs e)
        {
            this.OnMagicLensAppLoaded();
        }

        public class MagicLensAppArgs : EventArgs
        {
            public MagicLensApp magicLensApp;

            public MagicLensAppArgs(MagicLensApp magicLensApp)
            {
                this.magicLensApp = magicLensApp;
            }
        }


        /// <summary>
        /// Event data for CustomActionExecutedEvent, carrying the string passed to
        /// ExecuteCustomAction.
        /// </summary>
        public class CustomActionEventArgs : EventArgs
        {
            public CustomActionEventArgs(string actionParameter)
            {
                this.ActionParameter = actionParameter;
            }

            public string ActionParameter { get; set; }
        }
    }
}
