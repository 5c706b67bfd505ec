/*
 * Drives an app's lifecycle. Initialize stores the app, sets State to Initialized, applies the
 * clear color and builds the UI layer. Load sets State to Loading, collects the start-up models
 * and starts loading them and the logo. Loading can finish asynchronously: each model-loaded
 * callback, the logo callback and Load itself call CheckAndRaiseMagicLensAppLoaded, which sets
 * State to Loaded and raises MagicLensAppLoadedEvent once everything is in. The controller also
 * switches the UI layer between the main menu and annotations, keeping a hide action on the
 * history stack, and it re-raises scene changes.
 */
using System;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.MLC.Annotation;
using Lorsavo.MagicLens.MLC.Pin;
using Lorsavo.MagicLens.MLC.Session;

namespace Lorsavo.MagicLens.MLC
{
    public class MagicLensAppController : IDisposable
    {
        static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private LayerStackManager layerStackManager;
        private AnnotationManager annotationManager;
        private PinManager pinManager;
        private ISessionManager sessionManager;
        private IResourceManager resourceManager;
        private HistoryStack historyStack;
        private MagicLensApp magicLensApp;
        private ModelCollector modelCollector;
        private ActionHideAnnotation hideAction;
        /// <summary>
        /// Set once the logo has loaded, has failed, or when no logo is configured; it is one of
        /// the two conditions for the loaded event.
        /// </summary>
        private bool isLogoLoaded = false;

        public MagicLensAppController(
            LayerStackManager layerStackManager,
            AnnotationManager annotationManager,
            ISessionManager sessionManager,
            IResourceManager resourceManager,
            SceneManager sceneManager,
            HistoryStack historyStack,
            PinManager pinManager)
        {
            this.layerStackManager = layerStackManager;
            this.annotationManager = annotationManager;
            // When the annotation manager closes annotation mode on its own, the handler saves the
            // current annotation instead of hiding the layer.
            this.annotationManager.AnnotationModeClosedEvent += HandleAnnotationModeClosed;
            this.sessionManager = sessionManager;
            this.resourceManager = resourceManager;
            this.historyStack = historyStack;
            this.pinManager = pinManager;
            this.hideAction = new ActionHideAnnotation(this);

            modelCollector = new ModelCollector();

            // The scene manager is not stored; it is only used to subscribe, and its events are
            // re-raised as SceneChangedEvent with this controller as sender.
            sceneManager.SceneChangedEvent += HandleSceneChanged;
        }

        /// <summary>
        ///     Gets the state of the controller.
        /// </summary>
        /// <value>
        ///     The state.
        /// </value>
        public EntityState State { get; private set; }

        public event EventHandler MagicLensAppLoadedEvent;
        private void OnMagicLensAppLoaded()
        {
            if (MagicLensAppLoadedEvent != null)
            {
                MagicLensAppLoadedEvent(this, EventArgs.Empty);
            }
        }

        public event EventHandler<SceneChangedEventArgs> SceneChangedEvent;

        #region Layer Accessor

        public UILayer UILayer
        {
            get { return this.uiLayer; }
        }

        #endregion Layer Accessor

        public PinManager PinManager
        {
            get { return this.pinManager; }
        }

        #region Planning

        public void Initialize(MagicLensApp magicLensApp)
        {
            this.magicLensApp = magicLensApp;
            State = EntityState.Initialized;
            // Needs magicLensApp.Settings to be non-null; the app constructor creates it.
            this.layerStackManager.LayerStack.ClearColor = magicLensApp.Settings.ClearColor;

            // Must come after magicLensApp is stored, because the new UI layer is connected to the
            // app's menu, header, footer and view menu.
            CreateUILayer();
        }

        public void Load()
        {
            State = EntityState.Loading;
            modelCollector.CollectModels(magicLensApp, ModelLoadLevel.StartUp);
            LoadModels();
            LoadLogo();
            // Covers the cases where the models and logo all finished synchronously, or where
            // there were none, so that no callback is left to raise the event.
            CheckAndRaiseMagicLensAppLoaded();
        }

        #endregion Planning

        #region Annotation

        public void SwitchToAnnotationMode(AnnotationData annotationData)
        {
            this.uiLayer.SwitchToAnnotations();
            // Passes true when no annotation data is given; when data is given, it is set after
            // showing.
            annotationManager.Show(annotationData == null);
            if (annotationData != null)
            {
                annotationManager.SetAnnotationData(annotationData);
            }
            // Paired with SwitchFromAnnotationMode, which pops this action only while it is on top
            // of the stack.
            this.historyStack.Push(hideAction);
        }

        public void SwitchFromAnnotationMode(bool hideLayer = true)
        {
            this.uiLayer.SwitchToMainMenu();
            if (hideLayer)
            {
                this.annotationManager.Hide();
            }
            else
            {
                // With hideLayer false, the annotation is saved through the session manager and
                // Hide is not called.
                this.sessionManager.SaveAnnotation(annotationManager.CurrentAnnotation);
            }
            // Reference comparison: if other actions were pushed after hideAction, it stays on the
            // stack.
            if (this.historyStack.Peek() == hideAction)
            {
                this.historyStack.Pop();
            }
        }

        #endregion

        #region LoadingScreen
        /// <summary>
        /// uiLayer exists only after Initialize, so this method and HideLoadingScreen need
        /// Initialize to have run first.
        /// </summary>
        internal void ShowLoadingScreen()
        {
            this.uiLayer.ShowLoadingScreen();
        }

        internal void HideLoadingScreen()
        {
            this.uiLayer.HideLoadingScreen();
        }
        #endregion LoadingScreen

        private UILayer uiLayer;
        private void CreateUILayer()
        {
            this.uiLayer = new UILayer();
            this.layerStackManager.SetupUILayer(uiLayer);

            this.uiLayer.ConnectMLMenu(magicLensApp.Menu);
            this.uiLayer.ConnectHeader(magicLensApp.Header);
            this.uiLayer.ConnectFooter(magicLensApp.Footer);
            this.uiLayer.ConnectViewMenu(magicLensApp.ViewMenu);
        }

        private void LoadModels()
        {
            foreach (var model in modelCollector.UnityModels)
            {
                // Subscribed before Load, so a model that finishes at once still reports back.
                model.ModelLoadedEvent += this.HandleModelLoaded;
                model.Load();
            }
        }

        private void ReleaseModels()
        {
            foreach (var model in modelCollector.UnityModels)
            {
                model.ModelLoadedEvent -= this.HandleModelLoaded;
                model.Release();
            }
        }
        /// <summary>
        /// Compares by enum order, so any state before Loaded counts as pending; an empty model
        /// list counts as all loaded.
        /// </summary>
        private bool AllModelsLoaded()
        {
            foreach (var model in modelCollector.UnityModels)
            {
                if (model.State < EntityState.Loaded)
                {
                    return false;
                }
            }
            return true;
        }

        private void LoadLogo()
        {
            if (!string.IsNullOrEmpty(magicLensApp.Logo))
            {
                this.magicLensApp.Header.SetLogo(this.magicLensApp.Logo)
                    .Then(sprite =>
                    {
                        isLogoLoaded = true;
                        CheckAndRaiseMagicLensAppLoaded();

                        return sprite;
                    })
                    .Catch(e =>
                    {
                        Log.Warn("Can not find the logo: " + magicLensApp.Logo);
                        isLogoLoaded = true;
                        CheckAndRaiseMagicLensAppLoaded();
                    });
            }
            else
            {
                isLogoLoaded = true;
            }
        }

        private void CheckAndRaiseMagicLensAppLoaded()
        {
            // The State < Loaded check makes the event fire only once, even though several
            // callbacks reach this point.
            if (State < EntityState.Loaded && isLogoLoaded && AllModelsLoaded())
            {
                State = EntityState.Loaded;
                OnMagicLensAppLoaded();
            }
        }

        #region Event Handling

        private void HandleAnnotationModeClosed(object sender, EventArgs e)
        {
            this.SwitchFromAnnotationMode(false);
        }

        private void HandleSceneChanged(object sender, SceneChangedEventArgs e)
        {

            if (SceneChangedEvent != null)
            {
                SceneChangedEvent(this, e);
            }
        }

        private void HandleModelLoaded(object sender, UnityModelEventArgs e)
        {
            CheckAndRaiseMagicLensAppLoaded();
        }


        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///     <c>true</c> to release both managed and unmanaged resources;
        ///     <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes from each collected model before releasing it.
                ReleaseModels();
            }
        }

        #endregion IDisposable Implementation
    }
}
