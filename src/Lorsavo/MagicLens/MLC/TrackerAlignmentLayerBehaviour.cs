/*
 * Behaviour for the tracker alignment layer. It keeps the layer's first camera in step with the
 * injected tracker, both its projection and its pose, and hands that camera to the translate,
 * rotate and scale gizmos. SetLayer must run first, since it stores the layer that the
 * window-closed handlers later hide and it subscribes to the tracker. Show re-wires the window
 * events and opens the alignment window.
 */
using UnityEngine;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Experience.Settings;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Experience.MLInteraction;
using Lorsavo.MagicLens.Core.Tracker;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

namespace Lorsavo.MagicLens.MLC
{
    public class TrackerAlignmentLayerBehaviour : MLLayerBaseBehaviour
    {
		[Inject]
		protected ITracker tracker;

        [SerializeField]
        public TrackerAlignmentWindow trackerAlignmentWindow;
        [SerializeField]
        TrackingConfigWindow trackerConfigWindow;
        [SerializeField]
        ScaleToFitScreen gizmoScaler;
        [SerializeField]
        PhysicsRaycaster physicsRaycaster;

        [SerializeField]
        private List<TranslateGizmo> translateGizmos;

        [SerializeField]
        private List<RotateGizmo> rotateGizmos;

        [SerializeField]
        private List<ScaleGizmo> scaleGizmos;

        private TrackerAlignmentLayer layer;
        private WindowBehaviour[] windows;

        /// <summary>
        /// Fills the [Inject] tracker field; SetLayer depends on it.
        /// </summary>
        void Awake()
        {
            IoCContainer.Instance.BuildUp(this);
           
        }

        public PhysicsRaycaster PhysicsRaycaster
        {
            get { return physicsRaycaster; }
        }

        internal void Show()
        {
            // Removing before adding keeps repeated Show calls from attaching the handler twice.
            trackerAlignmentWindow.WindowClosedEvent -= HandleTrackerAlignmentClosedEvent;
            trackerAlignmentWindow.WindowClosedEvent += HandleTrackerAlignmentClosedEvent;

            trackerConfigWindow.WindowClosedEvent -= HandleTrackingConfigClosedEvent;
            trackerConfigWindow.WindowClosedEvent += HandleTrackingConfigClosedEvent;

            // Every gizmo and the screen scaler use this layer's camera.
            foreach (var translateGizmo in translateGizmos) {
                translateGizmo.SetCamera(Cameras[0]);
            }

            foreach (var rotateGizmo in rotateGizmos)
            {
                rotateGizmo.SetCamera(Cameras[0]);
            }

            foreach (var scaleGizmo in scaleGizmos)
            {
                scaleGizmo.SetCamera(Cameras[0]);
            }

            gizmoScaler.SetCamera(Cameras[0]);

            trackerAlignmentWindow.OpenWindow();
        }

        internal void SetLayer(TrackerAlignmentLayer layer)
        {
            this.layer = layer;

            // The tracker may not have a projection yet; in that case the ProjectionMatrixEvent
            // subscription below supplies it later.
            var projectionMatrix = tracker.ProjectionMatrix;
            if (projectionMatrix != null)
                Cameras[0].projectionMatrix = (Matrix4x4)projectionMatrix;

            tracker.ProjectionMatrixEvent -= tracker_ProjectionMatrixEvent;
            tracker.ProjectionMatrixEvent += tracker_ProjectionMatrixEvent;

            tracker.TargetUpdateEvent -= tracker_TargetUpdateEvent;
            tracker.TargetUpdateEvent += tracker_TargetUpdateEvent;
        }

        /// <summary>
        /// Closing the alignment window hides the layer only when the window reports no open
        /// tracking config window; otherwise, closing the config window hides it.
        /// </summary>
        void HandleTrackerAlignmentClosedEvent(object sender, System.EventArgs e)
        {
            if(!trackerAlignmentWindow.IsOpenTrackingConfigWindow)
            {
                layer.Hide();
            }
        }

        void HandleTrackingConfigClosedEvent(object sender, System.EventArgs e)
        {
            layer.Hide();
        }

        /// <summary>
        /// Moves the camera rather than the content. A pose that is not already a camera pose is
        /// converted through TrackerUtils first.
        /// </summary>
        void tracker_TargetUpdateEvent(object sender, TrackerTargetUpdateArgs trackerUpdateArgs)
        {
            Quaternion updatedCameraRotation = new Quaternion();
            Vector3 updatedCameraPosition = new Vector3();

            // needed if we have CameraPose on device, Target Pose with HomoraphyAdapter or Pose not from CameraPose
            if (trackerUpdateArgs.IsCameraPose)
            {
                updatedCameraRotation = trackerUpdateArgs.Rotation;
                updatedCameraPosition = trackerUpdateArgs.Position;
            }
            else
            {
                TrackerUtils.ConvertToCameraPose(trackerUpdateArgs.Position, trackerUpdateArgs.Rotation, out updatedCameraPosition, out updatedCameraRotation);
            }
            
            Cameras[0].transform.position = updatedCameraPosition;
            Cameras[0].transform.rotation = updatedCameraRotation;
        }

        void tracker_ProjectionMatrixEvent(object sender, TrackerProjectionMatrixArgs e)
        {
            Cameras[0].projectionMatrix = e.ProjectionMatrix;
        }
    }
}
