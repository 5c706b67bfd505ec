/*
 * Places an orbit camera on a focus point once the point's view is ready. Initialize copies the
 * point's orbit ranges to the orbit camera and subscribes to a helper's view-ready and
 * projection-reset events. Show asks the helper to prepare the view, and the view-ready handler
 * then works out where the camera stands and starts the orbit. For a position focus the camera
 * stands ScreenDistance away along the point's rotation; for a model focus the distance is chosen
 * so the model's bounds fill the configured share of the screen. Initialize must run before Show
 * or Hide, since both use the helper it creates.
 */
using System;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Class that controls focusing on the FocusPoint.
    /// </summary>
    public class FocusPointController : IViewPointController
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private FocusPoint focusPoint;

        private IMagicLensSetup magicLensSetup;

        private SceneManager sceneManager;
        
        private ViewPointControllerHelper controllerHelper;

        private OrbitCameraController orbitCameraController;

        private IUnityProvider unityProvider;

		private VRScene VRScene
		{
			get { return controllerHelper.VRScene; }
		}


        public FocusPointController(IMagicLensSetup magicLensSetup, SceneManager sceneManager, IUnityProvider unityProvider)
        {
            this.magicLensSetup = magicLensSetup;
            this.sceneManager = sceneManager;
            this.unityProvider = unityProvider;
            this.orbitCameraController = new OrbitCameraController(unityProvider);
        }

        public void Initialize(IViewPoint viewPoint)
        {
            // A viewpoint of another type is logged and left uninitialized, so controllerHelper is
            // not created for it.
            focusPoint = viewPoint as FocusPoint;
            if (focusPoint == null)
            {
                Log.ErrorFormat("FocusPointController expected IViewPoint type FocusPoint, got {0}", viewPoint.GetType().Name);
                return;
            }
            orbitCameraController.HorizontalRange = focusPoint.HorizontalRange;
            orbitCameraController.VerticalRange = focusPoint.VerticalRange;

            // The helper receives focusPoint.Model as it is at this call, so the model must
            // already be linked to the point by then.
            controllerHelper = new ViewPointControllerHelper(sceneManager, viewPoint, focusPoint.Model);
            controllerHelper.ViewReadyEvent += HandleViewReady;
            controllerHelper.ResetProjectionMatrixEvent += HandleResetProjectionMatrix;
        }

        public void Show()
        {
            controllerHelper.PrepareView();
        }

        public CameraController CameraController
        {
            get { return orbitCameraController; }
        }

        public void Hide()
        {
            controllerHelper.Hide();
        }

        public void SetOrbitCameraController(OrbitCameraController orbitCameraController)
        {
            this.orbitCameraController = orbitCameraController;
        }

        private void ConfigureAndShow()
        {
            if (focusPoint.FocusPointType == FocusPointType.Position)
            {
                focusPoint.CameraPosition = ComputeCameraPosition(focusPoint.ScreenDistance);
            }
            else
            {
                ComputeFocusPositionFromScreenCoverage();
            }
            
            controllerHelper.Show();
            // The orbit is set after the helper shows the view, using the computed camera position
            // and the focus position as the pivot.
            orbitCameraController.SetOrbitPosition(focusPoint.CameraPosition, focusPoint.Position);
        }

        public void ComputeFocusPositionFromScreenCoverage()
        {
            NBounds objBounds = focusPoint.Model.UnityModel.ObjectBounds;
            var boundingPoints = objBounds.GetPoints();
            // The model's bounds center replaces any configured position and becomes the orbit
            // pivot.
            focusPoint.Position = objBounds.center;

            Vector2 projectedSize = ComputeProjectedSize(boundingPoints);
            float fov = VRScene.Controller.CameraController.FieldOfView; //different for vr

            float aspectRatio = VRScene.Controller.CameraController.AspectRatio;
            float nearClipPlane = VRScene.Controller.CameraController.NearClipPlane; //different for vr 

            float modelDistance = ComputeModelDistance(projectedSize, fov, aspectRatio, nearClipPlane);
            focusPoint.CameraPosition = ComputeCameraPosition(modelDistance);
        }

        private Vector2 ComputeProjectedSize(Vector3[] boundingPoints)
        {
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
            Vector2 max = new Vector2(float.MinValue, float.MinValue);
            // Offsets from the center are turned by the model's rotation and then back by the
            // focus rotation, so their x and y give width and height as seen along the focus axis.
            // Min and max start at the extreme float values so that the first point sets both.
            Quaternion invRotation = Quaternion.Inverse(focusPoint.Rotation) * focusPoint.Model.Transform.rotation;
            for (int i = 0; i < boundingPoints.Length; i++)
            {
                Vector3 pnt = invRotation * (boundingPoints[i] - focusPoint.Position);

                min.x = Mathf.Min(min.x, pnt.x);
                min.y = Mathf.Min(min.y, pnt.y);

                max.x = Mathf.Max(max.x, pnt.x);
                max.y = Mathf.Max(max.y, pnt.y);
            }

            // Only width and height are returned; depth along the view axis is dropped.
            return max - min;
        }

        private float ComputeModelDistance(Vector2 projectedSize, float fieldOfView, float aspectRatio, float nearPlane)
        {
            // Similar triangles: size over distance equals the covered view-plane size over the
            // near distance. With fov 60, near 0.3, coverage 0.5 and aspect 16/9, H≈0.173 and
            // W≈0.308; a model 2 wide and 1 tall needs 1.95 to fit its width and 1.73 to fit its
            // height, so 1.95 is returned.
            float tanHalfFov = Mathf.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            float viewPlaneH = tanHalfFov * nearPlane * focusPoint.ScreenCoverage * 2;
            float viewPlaneW = viewPlaneH * aspectRatio;
            float distanceToFitWidth = projectedSize.x * nearPlane / viewPlaneW;
            float distanceToFitHeight = projectedSize.y * nearPlane / viewPlaneH;

            return Mathf.Max(distanceToFitWidth, distanceToFitHeight);
        }

        private Vector3 ComputeCameraPosition(float cameraDistance)
        {
            // The setting picks which side of the focus point the camera stands on, along the
            // point's own rotated forward or back axis.
            Vector3 direction = magicLensSetup.MagicLensApp.Settings.UseFocusPointForward ?
                                Vector3.forward : Vector3.back;

            return focusPoint.Position + (focusPoint.Rotation * direction * cameraDistance);
        }

        private void HandleViewReady(object sender, EventArgs e)
        {
            ConfigureAndShow();
        }

        private void HandleResetProjectionMatrix(object sender, VRSceneController.ResetProjectionMatrixEventArgs e)
        {
            // Only the first camera in the event is used, with an identity matrix as the second
            // argument.
            orbitCameraController.InitializeProjectionFromCamera(e.Cameras[0], Matrix4x4.identity);
        }
    }
}
