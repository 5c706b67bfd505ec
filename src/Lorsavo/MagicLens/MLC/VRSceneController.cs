/*
 * Drives the cameras of a VR scene layer from whichever CameraController is active.
 * SetActiveCameraController moves the pose and projection subscriptions to one controller at a
 * time, and the handlers copy its pose and combined projection onto the layer's cameras.
 * Initialize must run before a layer is acquired because it creates the camera list and stores the
 * scene. Viewpoint switches either lerp from a frozen pose or follow the layer's fade events with
 * the focus lerp controller. A history stack records the viewpoints, so going back pops them.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC.Session;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class VRSceneController : SceneController
    {
        private static readonly Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass();

        /// <summary>
        /// Carries the controller's dynamicCameras list itself, not a copy, so handlers see the
        /// same cameras that later reprojections update.
        /// </summary>
        public class ResetProjectionMatrixEventArgs : EventArgs
        {
            public ResetProjectionMatrixEventArgs(List<Camera> cameras)
            {
                this.Cameras = cameras;
            }

            public List<Camera> Cameras { get; private set; }
        }

        public event EventHandler<ResetProjectionMatrixEventArgs> ResetProjectionMatrixEvent;

        private VRScene vrScene;
        private VRSceneLayer layer;
        private View viewToShow;

        private IUnityProvider unityProvider;
        private ISessionManager sessionManager;
        private IMagicLensSetup magicLensSetup;

        /// <summary>
        /// Viewpoint built on the first viewpoint switch to represent the orbit camera's view, so
        /// history can return to it.
        /// </summary>
        private FocusPoint viewFocusPoint;
        private IViewPoint activeViewPoint;

        /// <summary>
        /// Controller of the current viewpoint, the one that gets interaction and drags; it starts
        /// as the orbit controller.
        /// </summary>
        private CameraController viewPointCameraController;
        /// <summary>
        /// Start controller of the last focus transition, reused as the lerp origin when the layer
        /// fades out.
        /// </summary>
        private CameraController previousLayerCameraController;

        private OrbitCameraController vrSceneCameraController;
        private StaticCameraController staticCameraController;
        private BasicLerpCameraController basicLerpCameraController;
        private FocusLerpCameraController focusLerpCameraController;

        private List<Camera> dynamicCameras;

        public VRSceneController(IMagicLensSetup magicLensSetup, SceneManager sceneManager, LayerStackManager layerStackManager, IUnityProvider unityProvider, HistoryStack historyStack, ISessionManager sessionManager)
            : base(sceneManager, layerStackManager, historyStack)
        {
            this.unityProvider = unityProvider;
            this.sessionManager = sessionManager;
            this.magicLensSetup = magicLensSetup;

            this.vrSceneCameraController = new OrbitCameraController(unityProvider);
            this.staticCameraController = new StaticCameraController();
            this.basicLerpCameraController = new BasicLerpCameraController(unityProvider);
            this.focusLerpCameraController = new FocusLerpCameraController(unityProvider);

            viewPointCameraController = vrSceneCameraController;
            SetActiveCameraController(viewPointCameraController);
        }

        public override void Initialize(Scene scene)
        {
            base.Initialize(scene);
            // AcquireSceneLayer clears and fills this list, so Initialize must run before it.
            this.dynamicCameras = new List<Camera>();
            this.vrScene = scene as VRScene;
        }

        public bool IsCameraLerpActive { get; private set; }

        public void Show(View view, bool pushToHistory = true)
        {
            Log.Debug("VRSceneController: Show()");

            this.viewToShow = view;
            this.Show(pushToHistory);
        }

        public void ShowViewPoint(IViewPoint viewPoint, View viewBefore = null)
        {
            UpdateViewPointHistory(viewPoint, viewBefore);

            // Freezes the active controller's pose in the static controller so the lerp has a
            // fixed start even after the active controller changes.
            staticCameraController.SetPose(activeCameraController.Position, activeCameraController.Rotation);

            SetActiveCameraController(basicLerpCameraController);

            // Called before viewPointCameraController is replaced, so interaction and drag
            // handling stop on the old viewpoint's controller.
            UnregisterCameraController();

            viewPointCameraController = viewPoint.ViewPointController.CameraController;

            basicLerpCameraController.LerpEndEvent -= HandleCameraLerpEnd;
            // Removing first keeps a single LerpEndEvent subscription across repeated switches;
            // HandleCameraLerpEnd hands control to the new viewpoint controller when the lerp
            // ends.
            basicLerpCameraController.LerpEndEvent += HandleCameraLerpEnd;

            this.IsCameraLerpActive = true;
            basicLerpCameraController.StartLerp(staticCameraController, viewPointCameraController, 1f);
        }

        /// <summary>
        /// Focus variant used when another layer's camera is the start point. After setup, control
        /// changes only when the layer's fade events arrive: interaction is registered after
        /// fade-in, and the camera lerps back out on fade-out.
        /// </summary>
        public void ShowViewPoint(CameraController startCameraController, IViewPoint viewPoint)
        {
            UnregisterCameraController();

            viewPointCameraController = viewPoint.ViewPointController.CameraController;

            SetActiveCameraController(focusLerpCameraController);

            previousLayerCameraController = startCameraController;

            focusLerpCameraController.SetCameraControllers(startCameraController, viewPointCameraController);

            // Swaps the layer to its focus transition, which drives the graphic color transition
            // and the camera controller transition holding the focus lerp controller.
            layer.SetFocusTransition();

            this.IsCameraLerpActive = true;

            layer.FadeInEndEvent -= HandleLayerFadedInEnd;
            layer.FadeInEndEvent += HandleLayerFadedInEnd;

            layer.FadeOutStartEvent -= HandleFadeOutStart;
            layer.FadeOutStartEvent += HandleFadeOutStart;

            layer.FadeOutEndEvent -= HandleFadeOutEnd;
            layer.FadeOutEndEvent += HandleFadeOutEnd;

            activeViewPoint = viewPoint;
        }

        protected override SceneLayer AcquireSceneLayer()
        {
            layer = LayerStackManager.AcquireLayer<VRSceneLayer>();
            layer.SetLayerAttributes(vrScene);

            layer.RenderTargetChangedEvent -= HandleRenderTargetChanged;
            // Render target changes reset all camera projections while this layer is held;
            // ReleaseSceneLayer removes the handler.
            layer.RenderTargetChangedEvent += HandleRenderTargetChanged;

            // VirtualObjectsCamera goes in at index 0 because ResetProjectionMatrices reads the
            // projection from that camera.
            dynamicCameras.Clear();
            dynamicCameras.Add(layer.VirtualObjectsCamera);
            dynamicCameras.Add(layer.ActionPointsCamera);
            dynamicCameras.Add(layer.ToonDepthCamera);
            dynamicCameras.Add(layer.ToonObjectsCamera);

            this.ResetProjectionMatrices();

            layer.CameraControllerTransition.SetLerpCameraController(focusLerpCameraController);

            // Configures the orbit controller from the scene's camera position, look-at point and
            // ranges each time a layer is acquired.
            vrSceneCameraController.SetOrbitPosition(vrScene.CameraPosition, vrScene.CameraLookAt);
            vrSceneCameraController.HorizontalRange = vrScene.HorizontalRange;
            vrSceneCameraController.VerticalRange = vrScene.VerticalRange;

            viewPointCameraController = vrSceneCameraController;

            SetActiveCameraController(viewPointCameraController);

            UpdateCameraPose(vrSceneCameraController.Position, vrSceneCameraController.Rotation);

            UpdateProjectionMatrix();
            RegisterCameraController();

            // Recovers the clip planes from the perspective matrix, where m22 = -(f+n)/(f-n) and
            // m23 = -2fn/(f-n), so n = c/(a-1) and f = (a-1)n/(a+1). For n = 1 and f = 3, a = -2
            // and c = -3, giving near 1, far 3 and a planeDistance of 2.
            float a = layer.VirtualObjectsCamera.projectionMatrix.m22;
            float c = layer.VirtualObjectsCamera.projectionMatrix.m23;
            float nearPlane = (2 * c) / (2 * a - 2);
            float farPlane = ((a - 1) * nearPlane) / (a + 1);

            // Puts the background canvas one unit inside the far clip plane, keeping it behind the
            // scene's objects without being clipped.
            layer.BackgroundCanvas.planeDistance = farPlane - 1;

            return layer;
        }

        /// <summary>
        /// Undoes AcquireSceneLayer: stops render-target resets, interaction and drags, restores
        /// the layer's default transition, then hands the layer back.
        /// </summary>
        protected override void ReleaseSceneLayer()
        {
            layer.RenderTargetChangedEvent -= HandleRenderTargetChanged;

            UnregisterCameraController();

            layer.SetDefaultTransition();
            LayerStackManager.Release(layer);
        }

        protected override void UpdateProjectionMatrix()
        {
            // The product is transitionMatrix × ZoomMatrix × ProjectionMatrix, so a vertex gets
            // the projection first, then the zoom, then the transition matrix; swapping the order
            // changes the result.
            Matrix4x4 zoomProjection = transitionMatrix * activeCameraController.ZoomMatrix;
            Matrix4x4 m = zoomProjection * activeCameraController.ProjectionMatrix;

            for (int i = 0; i < dynamicCameras.Count; i++)
            {
                // Clip planes and field of view are copied too, so they match the controller that
                // produced the matrix.
                dynamicCameras[i].nearClipPlane = activeCameraController.NearClipPlane;
                dynamicCameras[i].farClipPlane = activeCameraController.FarClipPlane;
                dynamicCameras[i].fieldOfView = activeCameraController.FieldOfView;
                dynamicCameras[i].projectionMatrix = m;
            }

            layer.BackgroundCamera.projectionMatrix = m;
        }

        protected override void ShowScene()
        {
            Log.Debug("VRSceneController: ShowScene()");

            base.ShowScene();

            if (viewToShow == null)
            {
                viewToShow = vrScene.DefaultView;
            }

            viewToShow.Show(pushToHistory);
        }

        protected override void HideScene()
        {
            Log.Debug("VRSceneController: HideScene()");

            // For each model of this scene, any model in SceneManager's PreviousActiveView with
            // the same UnityModel object has its controller told to Reassign before the base hides
            // the scene.
            var previousActiveView = SceneManager.PreviousActiveView;
            if (previousActiveView != null)
            {
                foreach (var model in GetModels())
                {
                    foreach (var newModel in previousActiveView.Models)
                    {
                        if (newModel.UnityModel == model.UnityModel)
                        {
                            newModel.Controller.Reassign();
                        }
                    }
                }
            }

            base.HideScene();

            // Clearing these makes the next Show start from the default view and the next
            // viewpoint switch build a new focus point.
            activeViewPoint = null;
            viewToShow = null;
        }

        /// <summary>
        /// Keeps the history stack in step with viewpoint switches: a back move pops one entry, and
        /// a forward move pushes the viewpoint being left and makes nextViewPoint active.
        /// </summary>
        private void UpdateViewPointHistory(IViewPoint nextViewPoint, View viewBefore)
        {
            var showAction = historyStack.Peek() as ActionShowViewPoint;
            if (showAction != null && showAction.ViewPoint == nextViewPoint)
            {
                // we are nagigating back in the hisory so we pop the next and switch to the same viewpoint
                historyStack.Pop();

                // the active viewpoint is none if we are at the FocusPoint
                this.activeViewPoint = viewFocusPoint == showAction.ViewPoint ? null : showAction.ViewPoint;
            }
            else
            {
                // the FocusPoint has to be created for the first viewpoint switch inside a VRScene because this is the initial state
                if (activeViewPoint == null)
                {
                    viewFocusPoint = new FocusPoint(string.Empty, "VRScene FocusPoint", viewBefore ?? ActiveView, sessionManager);
                    FocusPointController focusPointController = new FocusPointController(magicLensSetup, this.SceneManager, unityProvider);
                    viewFocusPoint.ViewPointController = focusPointController;
                    viewFocusPoint.Initialize();
                    // get position and rotation from currently active VRScenCamera
                    var lookAtDir = vrSceneCameraController.LookAtPosition - vrSceneCameraController.OriginalPosition;
                    if (magicLensSetup.MagicLensApp.Settings.UseFocusPointForward)
                    {
                        lookAtDir = vrSceneCameraController.OriginalPosition - vrSceneCameraController.LookAtPosition;
                    }
                    var rotation = Quaternion.LookRotation(lookAtDir);
                    viewFocusPoint.SetFocusToPosition(vrSceneCameraController.LookAtPosition, rotation);
                    viewFocusPoint.ScreenDistance = (vrSceneCameraController.OriginalPosition - vrSceneCameraController.LookAtPosition).magnitude;
                    viewFocusPoint.VerticalRange = vrSceneCameraController.VerticalRange;
                    viewFocusPoint.HorizontalRange = vrSceneCameraController.HorizontalRange;
                    focusPointController.SetOrbitCameraController(vrSceneCameraController); // we need to copy the scene CameraControllers values

                    activeViewPoint = viewFocusPoint;
                }

                // The viewpoint being left, possibly the new focus point, is pushed so a later
                // switch back to it is recognized and popped.
                historyStack.Push(new ActionShowViewPoint(activeViewPoint));
                activeViewPoint = nextViewPoint;
            }
        }

        /// <summary>
        /// Moves the pose and projection handlers to the new controller so only one controller
        /// drives the cameras; passing the already active controller leaves it subscribed once.
        /// </summary>
        private void SetActiveCameraController(CameraController cameraController)
        {
            if (activeCameraController != null)
            {
                activeCameraController.CameraPoseEvent -= HandleCameraPose;
                activeCameraController.CameraProjectionEvent -= HandleCameraProjection;
            }

            this.activeCameraController = cameraController;

            activeCameraController.CameraPoseEvent += HandleCameraPose;
            activeCameraController.CameraProjectionEvent += HandleCameraProjection;
        }

        /// <summary>
        /// Returns a camera to Unity's automatic projection with the scene's clip planes. In
        /// portrait the field of view is widened by 1/aspect, so aspect 0.5 turns 60 degrees into
        /// 120.
        /// </summary>
        private void ResetCamera(Camera camera)
        {
            camera.ResetProjectionMatrix();
            camera.ResetFieldOfView();
            camera.nearClipPlane = vrScene.NearPlane;
            camera.farClipPlane = vrScene.FarPlane;
            camera.ResetAspect();
            if (camera.aspect < 1f)
            {
                camera.fieldOfView *= (1f / camera.aspect);
            }
        }

        /// <summary>
        /// Resets every dynamic camera and the background camera, notifies
        /// ResetProjectionMatrixEvent listeners, then reseeds the orbit and static controllers'
        /// projection from camera 0 with the current zoom; the list must not be empty here.
        /// </summary>
        private void ResetProjectionMatrices()
        {
            for (int i = 0; i < dynamicCameras.Count; i++)
            {
                ResetCamera(dynamicCameras[i]);
            }

            ResetCamera(layer.BackgroundCamera);

            OnResetProjectionMatrix();

            Matrix4x4 zoomMatrix = activeCameraController.ZoomMatrix;

            vrSceneCameraController.InitializeProjectionFromCamera(dynamicCameras[0], zoomMatrix);
            staticCameraController.InitializeProjectionFromCamera(dynamicCameras[0], zoomMatrix);
        }

        private void UpdateCameraPose(Vector3 position, Quaternion rotation)
        {
            for (int i = 0; i < dynamicCameras.Count; i++)
            {
                dynamicCameras[i].transform.position = position;
                dynamicCameras[i].transform.rotation = rotation;
            }
        }

        /// <summary>
        /// Gives control to the current viewpoint controller: makes it active, hooks background
        /// drags once and starts its interaction when it implements IInteractable.
        /// </summary>
        private void RegisterCameraController()
        {
            SetActiveCameraController(viewPointCameraController);

            layer.BackgroundDragEvent -= HandleLayerBackgroundDrag;
            layer.BackgroundDragEvent += HandleLayerBackgroundDrag;

            if (viewPointCameraController is IInteractable)
            {
                ((IInteractable)viewPointCameraController).StartInteraction();
            }
        }

        private void UnregisterCameraController()
        {
            // we don't unregister the viewpoints here because the viewpoint handles singular events occurring within the HandleCameraPoseEvents
            layer.BackgroundDragEvent -= HandleLayerBackgroundDrag;

            if (viewPointCameraController is IInteractable)
            {
                ((IInteractable)viewPointCameraController).StopInteraction();
            }
        }

        /// <summary>
        /// Ends the focus lerp once the layer has faded in and hands control to the viewpoint
        /// controller.
        /// </summary>
        private void HandleLayerFadedInEnd(object sender, MLLayerStack.LayerStackArgs e)
        {
            this.IsCameraLerpActive = false;

            RegisterCameraController();
        }

        /// <summary>
        /// On fade-out, aims the focus lerp again from the stored start controller to the viewpoint
        /// controller, stops interaction and lets the focus lerp drive the cameras.
        /// </summary>
        private void HandleFadeOutStart(object sender, MLLayerStack.LayerStackArgs e)
        {
            this.IsCameraLerpActive = true;

            if (previousLayerCameraController != null && viewPointCameraController != null)
            {
                focusLerpCameraController.SetCameraControllers(previousLayerCameraController, viewPointCameraController);
            }

            UnregisterCameraController();

            SetActiveCameraController(focusLerpCameraController);
        }

        private void HandleFadeOutEnd(object sender, MLLayerStack.LayerStackArgs e)
        {
            this.IsCameraLerpActive = false;

            layer.FadeInEndEvent -= HandleLayerFadedInEnd;

            layer.FadeOutStartEvent -= HandleFadeOutStart;

            layer.FadeOutEndEvent -= HandleFadeOutEnd;
        }

        private void HandleCameraLerpEnd(object sender, EventArgs e)
        {
            this.IsCameraLerpActive = false;
            basicLerpCameraController.CameraPoseEvent -= HandleCameraPose;
            basicLerpCameraController.LerpEndEvent -= HandleCameraLerpEnd;
            RegisterCameraController();
        }

        private void HandleLayerBackgroundDrag(object sender, DragEventArgs dragEvent)
        {
            // Converts the pixel delta to screen fractions, so a 192-pixel horizontal drag on a
            // 1920-pixel-wide screen becomes 0.1.
            Vector2 d = dragEvent.DragEventData.PointerEvent.delta;
            Vector2 normalized;
            normalized.x = d.x / Screen.width;
            normalized.y = d.y / Screen.height;

            if (viewPointCameraController != null && viewPointCameraController is IInteractable)
            {
                ((IInteractable)viewPointCameraController).ProcessDrag(normalized);
            }
        }

        private void HandleCameraProjection(object sender, CameraProjectionEventArgs e)
        {
            this.UpdateProjectionMatrix();
        }

        private void HandleCameraPose(object sender, CameraPoseEventArgs poseArgs)
        {
            this.UpdateCameraPose(poseArgs.Position, poseArgs.Rotation);
        }

        private void HandleRenderTargetChanged(object sender, EventArgs e)
        {
            this.ResetProjectionMatrices();
        }

        private void OnResetProjectionMatrix()
        {
            EventHandler<ResetProjectionMatrixEventArgs> handler = this.ResetProjectionMatrixEvent;
            if (handler != null)
            {
                handler(this, new ResetProjectionMatrixEventArgs(this.dynamicCameras));
            }
        }
    }
}
