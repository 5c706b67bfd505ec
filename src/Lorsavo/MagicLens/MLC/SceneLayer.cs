/*
 * Runs a scene as a layer in the layer stack. At initialization it wires the scene's cameras, zoom
 * gestures and transition. Show pushes header, footer and view-menu controllers, and the fade-out
 * end pops them again. Action points are cloned under the action points content and kept in a
 * dictionary keyed by ActionPoint; they react to clicks only after fade-in ends. For the toon
 * effect, a depth camera renders into a depth texture while a command buffer copies the virtual
 * objects camera's target into a lookup texture; both are rebuilt on screen changes and handed to
 * every registered toon object's materials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.MLC.Authorization;
using Lorsavo.MagicLens.MLC.OnlineSync;
using Lorsavo.MagicLens.MLC.UI;
using UnityEngine;
using UnityEngine.Rendering;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.MLLayerStack;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// The base behaviour passed to InitializeLayer has to be a SceneBehaviour, because every
    /// camera and content accessor below reads through sceneBehaviour, which is null otherwise.
    /// </summary>
    public abstract class SceneLayer : MLLayerBase
    {
        /// <summary>
        /// Pairs an action point with the behaviour on its instantiated object, so click and
        /// fade-out callbacks, which only receive the behaviour, can find their action point.
        /// </summary>
        private class APInstance
        {
            public ActionPoint ap;
            public ActionPointBehaviour behaviour;
        }

        /// <summary>
        /// The injected fields stay null until IoCContainer.BuildUp runs at the start of
        /// InitializeLayer.
        /// </summary>
        [Inject]
        protected IMagicLensSetup magicLensSetup;

        [Inject]
        protected IResourceManager resourceManager;

        [Inject]
        protected IModelManager modelManager;

        [Inject]
        protected IUnityProvider unityProvider;

        [Inject]
        protected AuthenticationService authService;

        /// <summary>
        /// Transition updates and zoom changes are re-raised with this layer as sender, but only
        /// while the handlers subscribed at fade-in start are attached.
        /// </summary>
        public event EventHandler<ProjectionTransitionEventArgs> ProjectionTransitionEvent;
        public event EventHandler<ZoomChangedEventArgs> ZoomChangedEvent;
        public event EventHandler<EventArgs> RenderTargetChangedEvent;


        /// <summary>
        /// Null until SetupHeaderController runs; ReleaseHeaderController resets it to null, so the
        /// next Show acquires a fresh controller.
        /// </summary>
        protected IHeaderBarController headerController;
        private IResourceLoader<Texture> textureLoader;
        private IFooterBarController footerController;
        private IViewMenuController viewMenuController;
        /// <summary>
        /// The path item for the scene name; a click on exactly this item hides the layer.
        /// </summary>
        private HeaderItem headerItem;
        /// <summary>
        /// False from Show until OnFadeInEnd, so clicks on action points during fade-in are
        /// ignored.
        /// </summary>
        private bool actionPointsClickable;
        /// <summary>
        /// Set only by SetView when it pushes a view name, so ReleaseHeaderController knows to pop
        /// one extra path item.
        /// </summary>
        protected bool popViewPath;
        private SceneBehaviour sceneBehaviour;
        /// <summary>
        /// Mirrors whether the toon cameras are active; screen changes and ResetCameras use it to
        /// restore that state.
        /// </summary>
        private bool isToonActive;
        /// <summary>
        /// Depth buffer bits used for both the lookup and the depth render textures.
        /// </summary>
        private int toonDepth = 24;
        private RenderTextureFormat toonFormat = RenderTextureFormat.ARGBHalf;
        private RenderTexture toonLookup;
        private RenderTexture toonDepthTexture;
        private CommandBuffer blitToLookupCommandBuffer;
        /// <summary>
        /// Transforms whose materials must be re-pointed whenever the toon textures are recreated;
        /// cleared on hide.
        /// </summary>
        private List<Transform> toonObjects = new List<Transform>();
        private Dictionary<ActionPoint, APInstance> actionPoints = new Dictionary<ActionPoint, APInstance>();

        public Camera BackgroundCamera
        {
            get { return sceneBehaviour.BackgroundCamera; }
        }

        public Camera VirtualObjectsCamera
        {
            get { return sceneBehaviour.VirtualObjectsCamera; }
        }

        public Camera ActionPointsCamera
        {
            get { return sceneBehaviour.ActionPointsCamera; }
        }

        public Camera ToonDepthCamera
        {
            get { return sceneBehaviour.ToonDepthCamera; }
        }

        public Camera ToonObjectsCamera
        {
            get { return sceneBehaviour.ToonObjectsCamera; }
        }

        #region Public Interface

        /// <summary>
        /// Injection must come first, because the texture loader is fetched from the injected
        /// resource manager. The layer then starts disabled, with its toon textures built but toon
        /// rendering off.
        /// </summary>
        public override void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
        {
            IoCContainer.Instance.BuildUp(this);
            textureLoader = resourceManager.GetResourceLoader<Texture>();

            this.layerStack = layerStack;
            this.baseBehaviour = baseBehaviour;
            this.sceneBehaviour = baseBehaviour as SceneBehaviour;

            EnableLayer(false);

            // With an empty replacement tag, the depth camera renders every object with the depth
            // shader.
            sceneBehaviour.ToonDepthCamera.SetReplacementShader(sceneBehaviour.DepthShader, string.Empty);

            InitializeToonEffect();
            EnableToonRendering(false);

            // camera zoom
            ZoomGestureDispatcher gestureDispatcher = baseBehaviour.ZoomGestureDispatcher;
            // Receivers are cleared before adding, so a repeated initialization does not stack
            // them; gestures go to the camera zoom behaviour, then this layer, then the layer
            // stack.
            gestureDispatcher.RemoveAllReceivers();
            gestureDispatcher.AddGestureReceiver(sceneBehaviour.CameraZoomBehaviour);
            gestureDispatcher.AddGestureReceiver(this);
            gestureDispatcher.AddGestureReceiver(layerStack);

            this.transition = SetupTransition();

            FadeInStartEvent += this.HandleLayerFadeInStart;
            FadeOutEndEvent += this.HandleLayerFadeOutEnd;

            // Removing before adding keeps exactly one subscription even if InitializeLayer runs
            // more than once.
            unityProvider.ScreenChangedEvent -= HandleScreenChangedEvent;
            unityProvider.ScreenChangedEvent += HandleScreenChangedEvent;
        }

        /// <summary>
        /// Controllers still held from an earlier show are reused, otherwise acquired. Both
        /// controllers must exist before UpdateViewMenu at the end, which calls into them.
        /// </summary>
        public void Show(Scene scene)
        {
            InitializeTransition(scene);

            actionPointsClickable = false;

            if (this.footerController == null)
            {
                this.footerController = magicLensSetup.MagicLensApp.Footer.AcquireFooterController();
            }
            SetupHeaderController();

            if (this.viewMenuController == null)
            {
                this.viewMenuController = magicLensSetup.MagicLensApp.ViewMenu.AcquireViewMenuController();
            }

            magicLensSetup.MagicLensApp.Footer.Push(footerController);
            magicLensSetup.MagicLensApp.ViewMenu.Push(viewMenuController);

            // The returned item is kept so HandlePathItemUpClickedEvent can tell a click on the
            // scene name from clicks on deeper path items.
            this.headerItem = headerController.PushPath(scene.Name);
            if (scene.ActiveView != null)
            {
                this.headerController.PushPath(scene.ActiveView.Name);
            }
            this.footerController.Hide();

            this.layerStack.Push(this);

            UpdateViewMenu(scene.ActiveView);
        }

        /// <summary>
        /// Only pops the layer; controller and action point cleanup happens later in
        /// HandleLayerFadeOutEnd through HideInternal.
        /// </summary>
        public void Hide()
        {
            this.layerStack.Pop(this);
        }

        /// <summary>
        /// Deliberately empty: this layer draws no background of its own.
        /// </summary>
        public override void SetBackground(Texture background, float alpha, Color color)
        {
        }

        /// <summary>
        /// Action points not in the dictionary are ignored, including ones whose model has not
        /// finished loading yet.
        /// </summary>
        public void ShowActionPoint(ActionPoint ap, bool show, bool immediate = false)
        {
            if (actionPoints.ContainsKey(ap))
            {
                actionPoints[ap].behaviour.Show(show, immediate);
            }
        }

        /// <summary>
        /// Three paths: a loaded model is cloned and activated at once; an unloaded model defers
        /// creation to HandleActionPointLoadedEvent (remove-then-add keeps one subscription); no
        /// model uses the template object.
        /// </summary>
        public void AddActionPoint(ActionPoint p)
        {
            if (p.Model != null)
            {
                if (p.IsActionPointLoaded())
                {
                    GameObject clone = GameObject.Instantiate(p.Model.GameObject);
                    clone.SetActive(true);
                    AddActionPointInternal(p, clone);
                }
                else
                {
                    p.ActionPointLoadedEvent -= HandleActionPointLoadedEvent;
                    p.ActionPointLoadedEvent += HandleActionPointLoadedEvent;
                }
            }
            else
            {
                GameObject go = GameObject.Instantiate(sceneBehaviour.TemplateActionPoint);
                AddActionPointInternal(p, go);
            }
        }

        /// <summary>
        /// Destroys every action point object and releases each icon texture, balancing the
        /// LoadResource call in AddActionPointInternal.
        /// </summary>
        public void ClearActionPoints()
        {
            foreach (APInstance instance in actionPoints.Values)
            {
                GameObject.Destroy(instance.behaviour.gameObject);

                if (!string.IsNullOrEmpty(instance.ap.IconId))
                {
                    textureLoader.ReleaseResource(instance.ap.IconId);
                }
            }
            actionPoints.Clear();
        }

        /// <summary>
        /// Example: switching from view A to view B pops "A", pushes "B" and sets popViewPath;
        /// switching from B to null pops "B" and leaves popViewPath false.
        /// </summary>
        public void SetView(View activeView, View previousView)
        {
            popViewPath = false;
            if (previousView != null)
            {
                headerController.PopPath();
            }
            if (activeView != null)
            {
                headerController.PushPath(activeView.Name);
                popViewPath = true;
            }
            UpdateViewMenu(activeView);
        }
        
        #endregion

        #region Protected Interface

        /// <summary>
        /// Sets up the header controller.
        /// Inheriting classes can override this method to change behavior.
        /// </summary>
        protected virtual void SetupHeaderController()
        {
            // The path click handler is attached only when a new controller is acquired, so
            // repeated Show calls do not add it twice.
            if (headerController == null)
            {
                headerController = magicLensSetup.MagicLensApp.Header.AcquireHeaderController();
                headerController.PathItemClickedEvent += HandlePathItemUpClickedEvent;
                headerController.HideTrackerButton();
                magicLensSetup.MagicLensApp.Header.Push(headerController);
            }
        }

        /// <summary>
        /// Removes the header controller.
        /// Inheriting classes can override this method to change behavior.
        /// </summary>
        protected virtual void ReleaseHeaderController()
        {
            // Pops the view path if SetView pushed one, then the scene-name path, then the
            // controller itself from the header.
            if (headerController != null)
            {
                if (popViewPath)
                {
                    headerController.PopPath();
                    popViewPath = false;
                }
                headerController.PopPath();

                magicLensSetup.MagicLensApp.Header.Pop(headerController);
                headerController = null;
            }
        }

        // reserve unity layers
        protected override void SetupUnityLayers()
        {
            unityLayers = layerStack.AcquireUnityLayers(4);
            int backgroundLayer = unityLayers[0];
            SetupUnityLayers(sceneBehaviour.BackgroundCamera, sceneBehaviour.BackgroundContent.gameObject, backgroundLayer, true);

            int objectsLayer = unityLayers[1];
            SetupUnityLayers(sceneBehaviour.VirtualObjectsCamera, sceneBehaviour.VirtualObjectsContent.gameObject, objectsLayer, true);
            
            int toonLayer = unityLayers[2];

            SetupUnityLayers(sceneBehaviour.ToonDepthCamera, sceneBehaviour.ToonObjectsContent.gameObject, toonLayer, true);
            SetupUnityLayers(sceneBehaviour.ToonObjectsCamera, sceneBehaviour.ToonObjectsContent.gameObject, toonLayer, true);

            // Restricts both toon cameras to their layer only; for example, toonLayer 10 gives the
            // mask 1 << 10 = 1024.
            sceneBehaviour.ToonDepthCamera.cullingMask = 1 << toonLayer;
            sceneBehaviour.ToonObjectsCamera.cullingMask = 1 << toonLayer;

            int uiLayer = unityLayers[3];
            // AddActionPointInternal reads this camera object's layer when placing new action
            // points, so it must be set here.
            sceneBehaviour.ActionPointsCamera.gameObject.layer = uiLayer;
            SetupUnityLayers(sceneBehaviour.ActionPointsCamera, sceneBehaviour.ActionPointsContent.gameObject, uiLayer, true);
        }

        protected override IMLLayerTransition SetupTransition()
        {
            return sceneBehaviour.Transition;
        }

        #endregion

        #region EventHandler

        /// <summary>
        /// An Unknown orientation is skipped. Any other change rebuilds the textures at the new
        /// screen size, restores the toon camera state and re-points each toon object's materials
        /// to the new textures.
        /// </summary>
        private void HandleScreenChangedEvent(object sender, ScreenEventArgs e)
        {
            Log.Info("Orientationchanged: " + e.Orientation);
            Log.Info("Resolution = " + e.Resolution);
            Log.Info("Screen.widht = " + Screen.width + ", height = " + Screen.height);
            
            if(e.Orientation != ScreenOrientation.Unknown)
            {
                InitializeToonEffect();
                EnableToonRendering(isToonActive);

                foreach (Transform t in toonObjects)
                {
                    SetToonMaterials(t);
                    SetToonLayer(t);
                }
            }
            else
            {
                Log.Info("SceneLayer: Orientation changed to unknown - not doing anything in Toonshader.");
            }
        }

        /// <summary>
        /// Reparenting with worldPositionStays false keeps the local transform; the layer is
        /// applied only when the parent actually changes.
        /// </summary>
        private void SetToonLayer(Transform modelTransform)
        {

            if (modelTransform.parent != sceneBehaviour.ToonObjectsContent)
            {
                modelTransform.SetParent(sceneBehaviour.ToonObjectsContent, false);
                SetupUnityLayer(modelTransform.gameObject, sceneBehaviour.ToonObjectsContent.gameObject.layer);
            }
        }

        #endregion

        /// <summary>
        /// Textures are 1024 x 1024 when the device lacks non-power-of-two support, otherwise
        /// screen-sized, for example 1920 x 1080. Old textures are detached and released before new
        /// ones are made, and the depth format falls back to ARGBHalf.
        /// </summary>
        private void InitializeToonEffect()
        {
            int width = 1024;
            int height = 1024;

            if (SystemInfo.npotSupport != NPOTSupport.None)
            {
                width = Screen.width;
                height = Screen.height;
            }

            Log.Info("SystemInfo.graphicsDeviceVersion: " + SystemInfo.graphicsDeviceVersion);
            Log.Info("Support depth-texture: " + SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth));
            Log.Info("SystemInfo.npotSupport: " + SystemInfo.npotSupport);
            Log.InfoFormat("Create render target with size {0} x {1}", width, height);

            if (toonLookup != null)
            {
                // The command buffer references the old lookup texture, so it is removed before
                // that texture is released.
                RemoveBlitToLookupCommandBuffer();

                toonLookup.Release();
                toonLookup = null;
            }

            if (toonLookup == null)
            {    
                toonLookup = new RenderTexture(width, height, toonDepth, toonFormat);
            }

            RenderTextureFormat depthTexFormat = RenderTextureFormat.ARGBHalf;
            if (SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.Depth))
            {
                depthTexFormat = RenderTextureFormat.Depth;
            }

            if (toonDepthTexture != null)
            {
                // The depth camera's target is cleared before its texture is released.
                sceneBehaviour.ToonDepthCamera.targetTexture = null;

                toonDepthTexture.Release();
                toonDepthTexture = null;
            }

            if (toonDepthTexture == null)
            {
                toonDepthTexture = new RenderTexture(width, height, toonDepth, depthTexFormat);
            }

            // Rebuilt so the blit writes into the newly created lookup texture.
            SetupBlitToLookupCommandBuffer();
        }

        /// <summary>
        /// Includes inactive children. The materials array is written back after both textures are
        /// set under the _LookupTex and _DepthTex property names.
        /// </summary>
        private void SetToonMaterials(Transform modelTransform)
        {
            Renderer[] renderers = modelTransform.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                Material[] materials = renderers[i].materials;
                for (int j = 0; j < renderers[i].materials.Length; j++)
                {
                    materials[j].SetTexture("_LookupTex", toonLookup);
                    materials[j].SetTexture("_DepthTex", toonDepthTexture);
                }
                renderers[i].materials = materials;
            }
        }


        /// <summary>
        /// The first toon object switches toon rendering on. Materials and parenting are refreshed
        /// on every call, while the Contains check keeps the list free of duplicates.
        /// </summary>
        public void AddToonObject(Transform modelTransform)
        {
            if (!isToonActive)
            {
                EnableToonRendering(true);
            }

            SetToonMaterials(modelTransform);
            SetToonLayer(modelTransform);

            if (!toonObjects.Contains(modelTransform))
            {
                toonObjects.Add(modelTransform);
            }
        }

        /// <summary>
        /// The depth target is assigned only when enabling; disabling just deactivates both camera
        /// objects.
        /// </summary>
        private void EnableToonRendering(bool enable)
        {
            if (enable)
            {
                sceneBehaviour.ToonDepthCamera.targetTexture = toonDepthTexture;
            }

            sceneBehaviour.ToonDepthCamera.gameObject.SetActive(enable);
            sceneBehaviour.ToonObjectsCamera.gameObject.SetActive(enable);

            isToonActive = enable;
        }

        /// <summary>
        /// Reuses an existing ObjectOnline component or adds one, and initializes it with the
        /// project's service location, the current auth token, the experience id and the given
        /// references. Then it moves the object under the virtual objects content and onto that
        /// layer.
        /// </summary>
        public void AddVirtualObject(Transform t, String sceneRef, String modelRef)
        {
            ObjectOnline objectOnline = t.gameObject.GetComponent<ObjectOnline>();
            if (objectOnline == null)
            {
                objectOnline = t.gameObject.AddComponent<ObjectOnline>();
            }
            objectOnline.Init(magicLensSetup.ProjectSettings.ServiceLocation, authService.Token, magicLensSetup.ProjectSettings.ExperienceId, sceneRef, modelRef);

            t.SetParent(sceneBehaviour.VirtualObjectsContent, false);
            SetupUnityLayer(t.gameObject, sceneBehaviour.VirtualObjectsContent.gameObject.layer);
        }

        /// <summary>
        /// Position and rotation are set in world space after parenting. AutoInit runs only on a
        /// freshly added ActionPointBehaviour. The icon loads asynchronously and is applied when
        /// ready, with failures only logged. Assigning through the indexer replaces any earlier
        /// entry for the same action point.
        /// </summary>
        private void AddActionPointInternal(ActionPoint p, GameObject go)
        {
            go.transform.SetParent(sceneBehaviour.ActionPointsContent, false);
            go.transform.position = p.Position;
            go.transform.eulerAngles = p.Rotation;
            go.name = p.Id;

            SetupUnityLayer(go, sceneBehaviour.ActionPointsCamera.gameObject.layer);

            APInstance instance = new APInstance();
            instance.ap = p;
            instance.behaviour = go.GetComponent<ActionPointBehaviour>();
            if (instance.behaviour == null)
            {
                instance.behaviour = go.AddComponent<ActionPointBehaviour>();

                instance.behaviour.Initialize();
                instance.behaviour.SetRotating(false);
                instance.behaviour.SetLabel(p.Label);
                instance.behaviour.AutoInit();
            }
            else
            {
                instance.behaviour.Initialize();
                instance.behaviour.SetRotating(false);
                instance.behaviour.SetLabel(p.Label);
            }

            instance.behaviour.MultiplyOriginalScale(p.Scale);

            instance.behaviour.ActionPointFadedOutEvent -= HandleActionPointFadedOut;
            instance.behaviour.ActionPointFadedOutEvent += HandleActionPointFadedOut;
            instance.behaviour.ActionPointClickedEvent -= HandleActionPointClicked;
            instance.behaviour.ActionPointClickedEvent += HandleActionPointClicked;

            BillboardBehaviour billboardBehaviour = go.GetComponent<BillboardBehaviour>();
            if (billboardBehaviour != null)
            {
                billboardBehaviour.SetTargetTransform(sceneBehaviour.ActionPointsCamera.transform);
            }

            if (!string.IsNullOrEmpty(p.IconId))
            {
                textureLoader.LoadResource(p.IconId)
                    .Then((Texture texture) =>
                        {
                            instance.behaviour.SetTexture(texture);
                            return texture;
                        })
                    .Catch((ex) =>
                        {
                            Log.Error("could not load icon for actionpoint:"+p.IconId+"/"+ex);
                        });
            }

            p.ActionPointBehaviour = instance.behaviour;
            actionPoints[p] = instance;
        }

        /// <summary>
        /// The handler unsubscribes itself, so it runs once per AddActionPoint. It then shows the
        /// point with a non-immediate fade.
        /// </summary>
        void HandleActionPointLoadedEvent(object sender, ActionPointEventArgs e)
        {
            ActionPoint ap = sender as ActionPoint;
            ap.ActionPointLoadedEvent -= HandleActionPointLoadedEvent;

            GameObject go = GameObject.Instantiate(ap.Model.GameObject);

            AddActionPointInternal(ap, go);
            ShowActionPoint(ap, true, false);
        }

        /// <summary>
        /// Finds the action point by a linear search over the instances, and only while clicks are
        /// enabled after fade-in.
        /// </summary>
        private void HandleActionPointClicked(object source, EventArgs args)
        {
            ActionPointBehaviour instance = source as ActionPointBehaviour;
            if (actionPointsClickable)
            {
                foreach (APInstance i in actionPoints.Values)
                {
                    if (i.behaviour == instance)
                    {
                        i.ap.DoAction();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Drops the matching entry and destroys the object; the object is destroyed even when no
        /// entry matches.
        /// </summary>
        private void HandleActionPointFadedOut(object source, EventArgs args)
        {
            
            ActionPointBehaviour instance = source as ActionPointBehaviour;
            APInstance apInstance = null;

            foreach (APInstance i in actionPoints.Values)
            {
                if (i.behaviour == instance)
                {
                    apInstance = i;
                    break;
                }
            }
            if (apInstance != null)
            {
                actionPoints.Remove(apInstance.ap);
            }
            
            GameObject.Destroy(instance.gameObject);

        }

        /// <summary>
        /// Tears down what Show set up: toon list, footer, header, view menu, the transition
        /// subscription and all action points with their icon textures.
        /// </summary>
        private void HideInternal()
        {
            toonObjects.Clear();

            if (footerController != null)
            {
                magicLensSetup.MagicLensApp.Footer.Pop(footerController);
                footerController = null;
            }

            ReleaseHeaderController();

            if (viewMenuController != null)
            {
                magicLensSetup.MagicLensApp.ViewMenu.Pop(viewMenuController); 
                viewMenuController = null; 
            }

            sceneBehaviour.Transition.ProjectionTransitionUpdateEvent -= HandleProjectionTransitionUpdate;

            foreach (APInstance i in actionPoints.Values)
            {
                GameObject.Destroy(i.behaviour.gameObject);

                if (!string.IsNullOrEmpty(i.ap.IconId))
                {
                    textureLoader.ReleaseResource(i.ap.IconId);
                }
            }
            actionPoints.Clear();
        }

        /// <summary>
        /// Initializes the start position for the transition.
        /// </summary>
        /// <param name="scene">Scene.</param>
        private void InitializeTransition(Scene scene)
        {
            // Only positions the transition when the layer uses the scene behaviour's own
            // transition. It starts at zero with a single scene or no button rect, otherwise at
            // the scene's main-menu button.
            if (Transition != sceneBehaviour.Transition)
            {
                return;
            }

            ProjectionTransition transition = sceneBehaviour.Transition;
            MainMenuScene mainMenu = magicLensSetup.MagicLensApp.MainMenuScene;
            if (mainMenu.SceneCount == 1)
            {
                transition.StartPosition = Vector2.zero;
            }
            else
            {
                RectTransform rect = mainMenu.Controller.Layer.GetButtonRectForScene(scene);
                if(rect != null)
                {
                    transition.SetStartRectTransform(rect);
                }
                else
                {
                    transition.StartPosition = Vector2.zero;
                }
            }
        }

        private void HandleZoomChanged(object sender, ZoomChangedEventArgs e)
        {
            if (ZoomChangedEvent != null)
            {
                ZoomChangedEvent(this, e);
            }
        }

        private void OnRenderTargetChanged()
        {
            if (RenderTargetChangedEvent != null)
            {
                RenderTargetChangedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The blit captured the virtual objects camera's target when it was built, so rebuilding
        /// it here picks up the current target while toon rendering is active.
        /// </summary>
        public override void ResetCameras()
        {
            OnRenderTargetChanged();

            if (isToonActive)
            {
                sceneBehaviour.ToonDepthCamera.targetTexture = toonDepthTexture;
                SetupBlitToLookupCommandBuffer();
            }
        }

        private void HandleProjectionTransitionUpdate(object sender, ProjectionTransitionEventArgs e)
        {
            if (ProjectionTransitionEvent != null)
            {
                ProjectionTransitionEvent(this, e);
            }
        }

        /// <summary>
        /// The menu is always passed on, even when null. The header button shows only for a menu
        /// with at least one entry, so zero entries hides it.
        /// </summary>
        private void UpdateViewMenu(View activeView)
        {
            ViewMenu viewMenu = activeView != null ? activeView.ViewMenu : null;

            this.viewMenuController.SetMenu(activeView, viewMenu);

            bool hasViewMenu = viewMenu != null && viewMenu.Entries.Count > 0;
            if (hasViewMenu)
            {
                Log.Debug("UpdateViewMenu-SceneLayer");
                headerController.ShowViewMenuButton();
            }
            else
            {
                headerController.HideViewMenuButton();
            }
        }

        /// <summary>
        /// Only a click on this scene's own name item hides the layer.
        /// </summary>
        private void HandlePathItemUpClickedEvent(object sender, HeaderItemArgs e)
        {
            if (e.HeaderItem == headerItem)
            {
                Hide();
            }
            else
            {
                // path item from sub scene, do nothing
            }
        }

        /// <summary>
        /// Each fade-in resets zoom to 1 at the origin and the transition's end to identity scale
        /// at the origin before subscribing to updates.
        /// </summary>
        private void HandleLayerFadeInStart(object sender, MLLayerStack.LayerStackArgs e)
        {
            sceneBehaviour.CameraZoomBehaviour.SetZoom(1, Vector2.zero);

            sceneBehaviour.Transition.EndScale = Vector2.one;
            sceneBehaviour.Transition.EndPosition = Vector2.zero;

            sceneBehaviour.Transition.ProjectionTransitionUpdateEvent += HandleProjectionTransitionUpdate;

            sceneBehaviour.CameraZoomBehaviour.ZoomChangedEvent += HandleZoomChanged;
        }

        public override void OnFadeInEnd()
        {
            base.OnFadeInEnd();
            // Action points react to clicks only from here on.
            actionPointsClickable = true;
        }

        private void HandleLayerFadeOutEnd(object sender, MLLayerStack.LayerStackArgs e)
        {
            sceneBehaviour.Transition.ProjectionTransitionUpdateEvent -= HandleProjectionTransitionUpdate;

            sceneBehaviour.CameraZoomBehaviour.ZoomChangedEvent -= HandleZoomChanged;

            HideInternal();
        }

        /// <summary>
        /// The previous buffer is removed first, so only one is attached. The blit runs on the toon
        /// objects camera before its forward transparent pass.
        /// </summary>
        void SetupBlitToLookupCommandBuffer()
        {
            RemoveBlitToLookupCommandBuffer();
            blitToLookupCommandBuffer = new CommandBuffer();
            blitToLookupCommandBuffer.name = "BlitToLookupCommandBuffer";
            blitToLookupCommandBuffer.Blit(sceneBehaviour.VirtualObjectsCamera.targetTexture, toonLookup);
            sceneBehaviour.ToonObjectsCamera.AddCommandBuffer(CameraEvent.BeforeForwardAlpha, blitToLookupCommandBuffer);
        }

        /// <summary>
        /// Does nothing when no buffer exists, so it can be called before the first setup.
        /// </summary>
        void RemoveBlitToLookupCommandBuffer()
        {
            if (blitToLookupCommandBuffer != null)
            {
                sceneBehaviour.ToonObjectsCamera.RemoveCommandBuffer(CameraEvent.BeforeForwardAlpha, blitToLookupCommandBuffer);
                blitToLookupCommandBuffer.Dispose();
                blitToLookupCommandBuffer = null;
            }
        }

    }
}
