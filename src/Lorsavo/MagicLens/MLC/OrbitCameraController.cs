/*
 * Orbits a camera around a look-at point at a fixed distance, using horizontal and vertical angles
 * in degrees. SetOrbitPosition derives the distance and both angles from a position and a pivot.
 * Rotate and drag input only move the target angles. While the controller is started, each frame
 * eases the current angles toward the targets and rebuilds position and rotation from them, so
 * rotation input shows nothing until Start is called.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using UI = Lorsavo.MagicLens.Core.UI;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC {

    public class OrbitCameraController : CameraController, IInteractable {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private RotationData horizontalRotation;
        private RotationData verticalRotation;

        private IUnityProvider unityProvider;
        private const float inputSensitivity = 200;
        private float cameraDistance = 10f;

        /// <summary>
        /// Per-axis angle state: initialAngle is the angle set by SetOrbitPosition, rotationAngle
        /// is the accumulated user rotation relative to it, targetAngle is their sum, and
        /// currentAngle is the eased value in use.
        /// </summary>
        private struct RotationData  {

            public float initialAngle;
            public float currentAngle;
            public float targetAngle;
            public float rotationAngle;

            public float velocityAngle;

            public void Initialize(float angle) {
                this.initialAngle = angle;
                this.currentAngle = angle;
                this.targetAngle = angle;
                this.rotationAngle = 0;
            }

            public void Rotate(float angle, Vector2 range) {
                this.rotationAngle += angle;
                // The C# remainder keeps the sign, so the value stays within (-360, 360) before
                // clamping. For example, 350 plus 20 gives 370, which becomes 10; with a range of
                // (-30, 30), a total of 50 becomes 30.
                this.rotationAngle = Mathf.Clamp(this.rotationAngle % 360, range.x, range.y);
                this.targetAngle = this.initialAngle + this.rotationAngle;
            }

            public bool IsTargetReached {
                // The target counts as reached within 0.1 degrees, which lets the frame update
                // stop once easing settles.
                get { return Mathf.Abs(this.targetAngle - this.currentAngle) < 0.1f; }
            }
        }

        public OrbitCameraController(IUnityProvider unityProvider) {

            this.SmoothDamp = 0.1f;

            this.HorizontalRange = new Vector2(-360, 360);
            this.VerticalRange = new Vector2(-360, 360);

            this.unityProvider = unityProvider;
        }

        public float SmoothDamp { get; set; }

        public Vector2 HorizontalRange { get; set; }

        public Vector2 VerticalRange { get; set; }

        public Vector3 LookAtPosition { get; private set; }

        public Vector3 OriginalPosition { get; private set; }

        public override Vector3 LookAt {
            get { return LookAtPosition; }
        }

        public void Start() {
            // Removing the handler first means repeated Start calls still leave a single
            // subscription.
            this.unityProvider.UpdateEvent -= HandleFrameUpdate;
            this.unityProvider.UpdateEvent += HandleFrameUpdate;
        }

        public void Stop() {
            // Freezing the targets at the current angles ends any easing in progress, so a later
            // Start does not resume an old rotation.
            horizontalRotation.targetAngle = horizontalRotation.currentAngle;
            verticalRotation.targetAngle = verticalRotation.currentAngle;

            this.unityProvider.UpdateEvent -= HandleFrameUpdate;
        }

        public void SetPosition(Vector3 position) {
            SetOrbitPosition(position, this.LookAtPosition);
        }

        public void SetLookAt(Vector3 lookAt) {
            // Keeps the current distance and angles and moves only the pivot, so the camera is
            // carried along with it.
            Vector3 position = ComputePosition(cameraDistance, horizontalRotation.currentAngle, verticalRotation.currentAngle);
            SetOrbitPosition(lookAt + position, lookAt);
        }

        public void SetOrbitPosition(Vector3 position, Vector3 lookAt) {
            OriginalPosition = position;
            LookAtPosition = lookAt;

            Vector3 offset = position - lookAt;
            cameraDistance = offset.magnitude;

            // A zero offset gives no direction. Moving the camera one unit along negative z yields
            // a distance of 1 and a horizontal angle of 180.
            if(cameraDistance == 0f){
                Log.Warn("SetOrbitPosition: position and lookAt MUST NOT be equal!");
                position.z -= 1;
                offset = position - lookAt;
                cameraDistance = offset.magnitude;
            }

            // This is the inverse of ComputePosition: position (0,0,10) with the pivot at the
            // origin gives distance 10, horizontal 0 and vertical 0. Initialize also discards any
            // earlier user rotation.
            float angleX = Mathf.Atan2(offset.x, offset.z) * Mathf.Rad2Deg;
            horizontalRotation.Initialize(angleX);

            float angleY = Mathf.Asin(offset.y / cameraDistance) * Mathf.Rad2Deg;
            verticalRotation.Initialize(angleY);

            UpdateCameraPose(cameraDistance, angleX, angleY);
        }

        public void Rotate(float angleX, float angleY) {
            horizontalRotation.Rotate(angleX, HorizontalRange);
            verticalRotation.Rotate(angleY, VerticalRange);
        }

        private void HandleFrameUpdate() {
            //do nothing if target is already reached
            if (horizontalRotation.IsTargetReached && verticalRotation.IsTargetReached) {
                return;
            }

            // SmoothDampAngle takes the short way around the circle, with SmoothDamp as the
            // smoothing time. Each axis keeps its own velocity between frames.
            horizontalRotation.currentAngle = Mathf.SmoothDampAngle(horizontalRotation.currentAngle, horizontalRotation.targetAngle, ref horizontalRotation.velocityAngle, SmoothDamp) % 360;
            verticalRotation.currentAngle = Mathf.SmoothDampAngle(verticalRotation.currentAngle, verticalRotation.targetAngle, ref verticalRotation.velocityAngle, SmoothDamp) % 360;

            this.UpdateCameraPose(cameraDistance, horizontalRotation.currentAngle, verticalRotation.currentAngle);

        }

        private Vector3 ComputePosition(float distance, float horizontalAngle, float verticalAngle) {

            float radiansXZ = horizontalAngle * Mathf.Deg2Rad;
            float cosHorizontal = Mathf.Cos(radiansXZ);
            float sinHorizontal = Mathf.Sin(radiansXZ);

            float radiansY = verticalAngle * Mathf.Deg2Rad;
            float cosVertical = Mathf.Cos(radiansY);
            float sinVertical = Mathf.Sin(radiansY);

            // Converts spherical angles to a Cartesian offset. Horizontal 90, vertical 0 and
            // distance 10 give (10, 0, 0); vertical 90 puts the camera directly above the pivot.
            return new Vector3(sinHorizontal * cosVertical * distance,
                sinVertical * distance,
                cosHorizontal * cosVertical * distance);
        }

        private Quaternion ComputeRotation(Vector3 position, Vector3 lookAt, float verticalAngle) {
            Vector3 direction = Vector3.Normalize(lookAt - position);
            Vector3 upDir = Vector3.up;
            // Between 90 and 270 degrees the camera has passed over a pole, so the up vector is
            // flipped to match the upside-down orbit.
            if (Mathf.Abs(verticalAngle) > 90 && Mathf.Abs(verticalAngle) < 270) {
                upDir = Vector3.down;
            }

            return Quaternion.LookRotation(direction, upDir);
        }

        private void UpdateCameraPose(float distance, float horizontalAngle, float verticalAngle) {
            // Position is set first because the rotation is computed from it. OnCameraPose runs
            // only after both are updated.
            Position = LookAtPosition + ComputePosition(distance, horizontalAngle, verticalAngle);
            Rotation = ComputeRotation(Position, LookAtPosition, verticalAngle);

            OnCameraPose();
        }


        #region IInteractable implementation

        public void StartInteraction() {
            Start();
        }

        public void StopInteraction() {
            Stop();
        }

        public void ProcessDrag(Vector2 normalizedDelta) {
            // Normalized deltas are scaled to degrees. A drag of (0.1, 0.05) rotates 20 degrees
            // horizontally and -10 degrees vertically.
            normalizedDelta *= inputSensitivity;
            Rotate(normalizedDelta.x, -normalizedDelta.y);
        }

        #endregion
    }
}
