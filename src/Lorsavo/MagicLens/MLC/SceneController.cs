using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.MLLayerStack;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Shows and hides a scene: acquires its layer from the <see cref="LayerStackManager"/>, loads the scene's
    /// <see cref="ModelLoadLevel.SceneShow"/> models, pushes the layer onto the layer stack and shows the scene's view;
    /// when the layer has faded out it hides the view, releases those models (once hidden), cleans up the history and
    /// releases the layer. Subclasses set up the layer's cameras for their kind of scene.
    /// </summary>
    public abstract class SceneController
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        public event EventHandler<SceneEventArgs> SceneVisibleEvent;
        public event EventHandler<SceneEventArgs> SceneHiddenEvent;

        protected HistoryStack historyStack;
        protected CameraController activeCameraController;
        protected Matrix4x4 transitionMatrix;
        protected bool pushToHistory;

        private Scene scene;
        private ActionHideLayer hideAction;
        private IExecutable historyBase;
        private bool popHistoryOnHide;
        private readonly List<Model> models = new List<Model>();
        private readonly ModelCollector sceneShowModels = new ModelCollector();

        protected SceneController(SceneManager sceneManager, LayerStackManager layerStackManager, HistoryStack historyStack)
        {
            this.SceneManager = sceneManager;
            this.LayerStackManager = layerStackManager;
            this.historyStack = historyStack;
            this.transitionMatrix = Matrix4x4.identity;
        }

        public EntityState State { get; private set; }

        public SceneLayer Layer { get; private set; }

        /// <summary>
        /// The camera controller that currently drives the scene's cameras.
        /// </summary>
        public CameraController CameraController
        {
            get { return activeCameraController; }
        }

        public View ActiveView
        {
            get { return SceneManager.GetActiveView(scene); }
        }

        protected SceneManager SceneManager { get; private set; }

        protected LayerStackManager LayerStackManager { get; private set; }

        public virtual void Initialize(Scene scene)
        {
            this.scene = scene;
            this.hideAction = new ActionHideLayer(LayerStackManager);
            State = EntityState.Initialized;
        }

        public void Show(bool pushToHistory = true)
        {
            if (!SceneManager.IsShowAllowed(scene))
            {
                Log.WarnFormat("Scene '{0}' is already shown.", scene.Id);
                return;
            }

            this.pushToHistory = pushToHistory;
            this.popHistoryOnHide = true;
            this.transitionMatrix = Matrix4x4.identity;

            // The history's back entry hides the scene, unless it is on top already or the scene replaces another
            // one whose way back (an ActionShowView or ActionShowScene of that scene) is on top.
            historyBase = historyStack.Peek();
            if (pushToHistory && historyBase != hideAction && !IsWayBackToOtherScene(historyBase))
            {
                historyStack.Push(hideAction);
                historyBase = hideAction;
            }

            sceneShowModels.CollectModels(scene, ModelLoadLevel.SceneShow);
            foreach (UnityModel unityModel in sceneShowModels.UnityModels)
            {
                unityModel.Load();
            }

            Layer = AcquireSceneLayer();
            Layer.FadeInEndEvent += HandleLayerFadeInEnd;
            Layer.FadeOutStartEvent += HandleLayerFadeOutStart;
            Layer.FadeOutEndEvent += HandleLayerFadeOutEnd;
            Layer.ProjectionTransitionEvent += HandleProjectionTransition;
            Layer.ZoomChangedEvent += HandleZoomChanged;
            SceneManager.ViewChangedEvent += HandleViewChanged;

            State = EntityState.FadingIn;
            ShowScene();
        }

        public void Hide(bool popHistory = true)
        {
            if (Layer == null)
            {
                return;
            }

            this.popHistoryOnHide = popHistory;
            Layer.Hide();
        }

        /// <summary>
        /// Puts a shown model of this scene into the scene's layer.
        /// </summary>
        public void AddModel(Model model)
        {
            if (!models.Contains(model))
            {
                models.Add(model);
            }

            Transform modelTransform = model.UnityModel.Transform;
            if (Layer == null || modelTransform == null)
            {
                return;
            }

            if (model.UnityModel.ModelType == ModelType.Toon)
            {
                Layer.AddToonObject(modelTransform);
            }
            else
            {
                Layer.AddVirtualObject(modelTransform, scene.Id, model.Id);
            }
        }

        public IEnumerable<Model> GetModels()
        {
            return models;
        }

        public void AddActionPoint(ActionPoint actionPoint)
        {
            Layer.AddActionPoint(actionPoint);
        }

        public void ShowActionPoint(ActionPoint actionPoint, bool show, bool immediate)
        {
            Layer.ShowActionPoint(actionPoint, show, immediate);
        }

        protected abstract SceneLayer AcquireSceneLayer();

        protected abstract void ReleaseSceneLayer();

        /// <summary>
        /// Applies the transition, zoom and camera projection to the layer's cameras.
        /// </summary>
        protected abstract void UpdateProjectionMatrix();

        protected virtual void ShowScene()
        {
            SceneManager.ShowScene(scene);
            // Visible once active, before the layer is pushed: a view point shown with the scene
            // (ViewPointControllerHelper) sets the layer's focus transition on this event.
            State = EntityState.Visible;
            OnSceneEvent(SceneVisibleEvent);
            Layer.Show(scene);
        }

        protected virtual void HideScene()
        {
            SceneManager.ViewChangedEvent -= HandleViewChanged;

            View activeView = ActiveView;
            if (activeView != null)
            {
                activeView.Hide();
            }

            SceneManager.HideScene(scene);
            models.Clear();

            ReleaseModels(sceneShowModels.UnityModels);

            if (popHistoryOnHide && historyBase != null)
            {
                historyStack.RemoveHistoryAfter(historyBase);
                if (historyStack.Peek() == historyBase && (historyBase == hideAction || IsWayBackToOtherScene(historyBase)))
                {
                    historyStack.Pop();
                    if (historyBase != hideAction)
                    {
                        // a scene that replaced another one closes that one's history too, down to its hide entry
                        while (historyStack.Count > 0 && !(historyStack.Pop() is ActionHideLayer))
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases loaded models; a model still fading out (its view's hide) is released when hidden, as
        /// ModelController does.
        /// </summary>
        protected void ReleaseModels(IEnumerable<UnityModel> unityModels)
        {
            foreach (UnityModel unityModel in unityModels)
            {
                if (unityModel.State == EntityState.FadingOut)
                {
                    unityModel.ModelHiddenEvent += HandleSceneShowModelHidden;
                }
                else
                {
                    unityModel.Release();
                }
            }
        }

        private bool IsWayBackToOtherScene(IExecutable historyItem)
        {
            ActionShowView showView = historyItem as ActionShowView;
            ActionShowScene showScene = historyItem as ActionShowScene;
            string sceneId = showView != null ? showView.SceneId : showScene != null ? showScene.Scene.Id : null;
            return sceneId != null && sceneId != scene.Id;
        }

        private void HandleLayerFadeInEnd(object sender, MLLayerStack.LayerStackArgs e)
        {
            State = EntityState.Visible;
        }

        private void HandleLayerFadeOutStart(object sender, MLLayerStack.LayerStackArgs e)
        {
            State = EntityState.FadingOut;
        }

        private void HandleLayerFadeOutEnd(object sender, MLLayerStack.LayerStackArgs e)
        {
            Layer.FadeInEndEvent -= HandleLayerFadeInEnd;
            Layer.FadeOutStartEvent -= HandleLayerFadeOutStart;
            Layer.FadeOutEndEvent -= HandleLayerFadeOutEnd;
            Layer.ProjectionTransitionEvent -= HandleProjectionTransition;
            Layer.ZoomChangedEvent -= HandleZoomChanged;

            HideScene();

            ReleaseSceneLayer();
            Layer = null;

            State = EntityState.Hidden;
            OnSceneEvent(SceneHiddenEvent);
        }

        private void HandleSceneShowModelHidden(object sender, UnityModelEventArgs e)
        {
            e.UnityModel.ModelHiddenEvent -= HandleSceneShowModelHidden;
            e.UnityModel.Release();
        }

        private void HandleViewChanged(object sender, ViewChangedEventArgs e)
        {
            if (e.Scene == scene)
            {
                Layer.SetView(e.ActiveView, e.PreviousView);
            }
        }

        private void HandleProjectionTransition(object sender, ProjectionTransitionEventArgs e)
        {
            transitionMatrix = e.TRSMatrix;
            UpdateProjectionMatrix();
        }

        private void HandleZoomChanged(object sender, ZoomChangedEventArgs e)
        {
            activeCameraController.ZoomMatrix = e.TRSMatrix;
            UpdateProjectionMatrix();
        }

        private void OnSceneEvent(EventHandler<SceneEventArgs> handler)
        {
            if (handler != null)
            {
                handler(this, new SceneEventArgs(scene));
            }
        }
    }
}
