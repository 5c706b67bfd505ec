/*
 * Drives the camera from tracker events. Start stores the known targets and subscribes to
 * projection and target updates, and Stop removes both handlers. Projection matrices are applied
 * as they arrive. Poses of targets in the collection become camera poses, and they are converted
 * first when the tracker reports a target pose rather than a camera pose.
 */
using UnityEngine;
using Lorsavo.MagicLens.Core.Tracker;

namespace Lorsavo.MagicLens.MLC {

    public class TrackerCameraController : CameraController {

        private ITracker tracker;

        private EntityCollection<Target> targets;

        public TrackerCameraController(ITracker tracker) : base() {
            this.tracker = tracker;
        }

        //starts listening on tracker events to update the camera controller
        public void Start(EntityCollection<Target> targets) {
            // The targets are set before subscribing because HandleTargetUpdate reads them on
            // every event.
            this.targets = targets;
            tracker.ProjectionMatrixEvent += HandleProjectionMatrix;
            tracker.TargetUpdateEvent += HandleTargetUpdate;

            //check if the tracker reported and projection matrix before to ensure we update correctly
            if (tracker.ProjectionMatrix.HasValue) {
                UpdateProjectionMatrix(tracker.ProjectionMatrix.Value);
            }
        }

        public void Stop() {
            tracker.ProjectionMatrixEvent -= HandleProjectionMatrix;
            tracker.TargetUpdateEvent -= HandleTargetUpdate;
        }

        private void HandleProjectionMatrix(object sender, TrackerProjectionMatrixArgs trackerArgs) {
            UpdateProjectionMatrix( trackerArgs.ProjectionMatrix);
        }

        private void HandleTargetUpdate(object sender, TrackerTargetUpdateArgs trackerArgs) {

            // Updates for target names that are not in the collection are ignored, so other
            // tracked targets cannot move the camera.
            if (targets.Get(trackerArgs.TargetName) == null) {
                return;
            }

            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.identity;

            if (trackerArgs.IsCameraPose) {
                position = trackerArgs.Position;
                rotation = trackerArgs.Rotation;
            } else {
                // The tracker reported the target's pose, so TrackerUtils writes the matching
                // camera pose into the outputs.
                TrackerUtils.ConvertToCameraPose(trackerArgs.Position, trackerArgs.Rotation, out position, out rotation);
            }
            UpdateCameraPose(position, rotation);
        }

        private void UpdateProjectionMatrix(Matrix4x4 projectionMatrix) {
            ProjectionMatrix = projectionMatrix;
            OnCameraProjection();
        }

        private void UpdateCameraPose(Vector3 position, Quaternion rotation) {
            Position = position;
            Rotation = rotation;

            OnCameraPose();
        }

    }

}
