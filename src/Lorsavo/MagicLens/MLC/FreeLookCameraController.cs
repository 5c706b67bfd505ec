/*
 * Rotates a camera in place at a fixed position from drag input, keeping yaw and pitch as angle
 * offsets from an initial orientation, clamped to configurable ranges. Drags and Rotate only move
 * target angles. While started, a per-frame update smooth-damps the current angles toward those
 * targets and publishes the new pose. Start and Stop join and leave the provider's update event,
 * and the IInteractable methods map onto them and onto Rotate.
 */
using Lorsavo.MagicLens.Core.Repository;
using UnityEngine;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;

namespace Lorsavo.MagicLens.MLC
{
    public class FreeLookCameraController : CameraController, IInteractable
    {
        private static readonly Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass();

        /// <summary>
        /// Per-axis state: targetAngle is initialAngle plus the clamped accumulated offset, and
        /// currentAngle chases it each frame.
        /// </summary>
        private struct RotationData
        {
            public float initialAngle;
            public float currentAngle;
            public float targetAngle;
            public float rotationAngle;
            public float velocityAngle;

            public void Initialize(float angle)
            {
                initialAngle = angle;
                currentAngle = angle;
                targetAngle = angle;
                rotationAngle = 0;
            }

            /// <summary>
            /// Offsets accumulate, are wrapped with % keeping the sign (370 becomes 10, -370
            /// becomes -10), then clamped. Example: range (-30, 30), offset 20 and angle 25 give
            /// 45, clamped to 30, so the target is initial+30.
            /// </summary>
            public void Rotate(float angle, Vector2 range)
            {
                rotationAngle += angle;
                rotationAngle = Mathf.Clamp(rotationAngle % 360, range.x, range.y);
                targetAngle = initialAngle + rotationAngle;
            }

            public bool IsTargetReached
            {
                get
                {
                    // Targets count as reached within 0.1 degrees, which makes the frame update
                    // return early.
                    return Mathf.Abs(targetAngle - currentAngle) < 0.1f;
                }
            }
        }

        private Vector2 horizontalRange;
        private Vector2 verticalRange;

        private RotationData horizontalRotation;
        private RotationData verticalRotation;

        private const float inputSensitivity = 200.0f;

        private IUnityProvider unityProvider;

        public float SmoothDamp { get; set; }

        public Vector2 HorizontalRange
        {
            get { return horizontalRange; }
            set
            {
                horizontalRange = value;
                // Re-clamps the existing offset and publishes a pose at the current angles at
                // once; the angles themselves only move in the next frame update.
                horizontalRotation.Rotate(0, horizontalRange);
                UpdateCameraPose(horizontalRotation.currentAngle, verticalRotation.currentAngle);
            }
        }

        public Vector2 VerticalRange
        {
            get { return verticalRange; }
            set
            {
                verticalRange = value;
                verticalRotation.Rotate(0, verticalRange);
                UpdateCameraPose(horizontalRotation.currentAngle, verticalRotation.currentAngle);
            }
        }

        public Vector3 OriginalPosition { get; private set; }

        public float HorizontalFieldOfView
        {
            get
            {
                // Computed as vertical field of view times aspect ratio, e.g. 60 and 1.5 give 90.
                return FieldOfView * AspectRatio;
            }
        }

        public FreeLookCameraController(IUnityProvider unityProvider)
        {
            SmoothDamp = 0.1f;
            // The range setters run here and publish an initial pose at angle 0 and the zero
            // position.
            HorizontalRange = new Vector2(-360, 360);
            VerticalRange = new Vector2(-180, 180);
            OriginalPosition = new Vector3(0, 0, 0);
            this.unityProvider = unityProvider;
        }


        public void Start()
        {
            unityProvider.UpdateEvent -= HandleFrameUpdate;
            unityProvider.UpdateEvent += HandleFrameUpdate;
        }

        public void Stop()
        {
            // Freezing targets at the current angles means a later Start does not resume an
            // unfinished motion.
            horizontalRotation.targetAngle = horizontalRotation.currentAngle;
            verticalRotation.targetAngle = verticalRotation.currentAngle;
            unityProvider.UpdateEvent -= HandleFrameUpdate;
        }

        public void SetPerspective(float fov, float aspect, float zNear, float zFar)
        {
            FieldOfView = fov;
            AspectRatio = aspect;
            NearClipPlane = zNear;
            FarClipPlane = zFar;

            // Matrix4x4.Perspective takes fov in degrees as the vertical field of view.
            ProjectionMatrix = Matrix4x4.Perspective(fov, aspect, zNear, zFar);
            OnCameraProjection();
        }

        public void SetPositionAndRotation(Vector3 position, Vector2 rotation)
        {
            // Resets both axes so the given angles become the new initial, current and target
            // angles, with zero offset.
            OriginalPosition = position;

            float horAngle = rotation.x;
            horizontalRotation.Initialize(horAngle);

            float verAngle = rotation.y;
            verticalRotation.Initialize(verAngle);

            UpdateCameraPose(horAngle, verAngle);
        }

        public void Rotate(float angleX, float angleY)
        {
            horizontalRotation.Rotate(angleX, HorizontalRange);
            verticalRotation.Rotate(angleY, VerticalRange);
        }

        private void HandleFrameUpdate()
        {
            if (horizontalRotation.IsTargetReached && verticalRotation.IsTargetReached)
            {
                return;
            }

            // SmoothDampAngle eases toward the target over about SmoothDamp seconds and handles
            // wrap-around; results are then reduced with % 360.
            horizontalRotation.currentAngle = Mathf.SmoothDampAngle(horizontalRotation.currentAngle, horizontalRotation.targetAngle, ref horizontalRotation.velocityAngle, SmoothDamp) % 360;
            verticalRotation.currentAngle = Mathf.SmoothDampAngle(verticalRotation.currentAngle, verticalRotation.targetAngle, ref verticalRotation.velocityAngle, SmoothDamp) % 360;
            UpdateCameraPose(horizontalRotation.currentAngle, verticalRotation.currentAngle);
        }

        private Quaternion ComputeRotation(float horizontalAngle, float verticalAngle)
        {
            Quaternion horizontal = Quaternion.AngleAxis(horizontalAngle, Vector3.up);
            // Pitch is taken about the left vector after yawing, and vertical*horizontal applies
            // yaw first, so pitch is about the camera's own sideways axis.
            Quaternion vertical = Quaternion.AngleAxis(verticalAngle, horizontal * Vector3.left);
            return vertical * horizontal;
        }

        private void UpdateCameraPose(float horizontalAngle, float verticalAngle)
        {
            // Position is reset to OriginalPosition each time, so only rotation changes here.
            Position = OriginalPosition;
            Rotation = ComputeRotation(horizontalAngle, verticalAngle);
            OnCameraPose();
        }

        #region IInteractable implementation
        public void StartInteraction()
        {
            Start();
        }

        public void StopInteraction()
        {
            Stop();
        }

        public void ProcessDrag(Vector2 normalizedDelta)
        {
            // Deltas are scaled by the fields of view and negated; e.g. fov 60 and aspect 1.5 give
            // 90 horizontally, so x 0.1 yields a yaw of -9 degrees.
            normalizedDelta.y *= FieldOfView;
            normalizedDelta.x *= HorizontalFieldOfView;
            Rotate(-normalizedDelta.x, -normalizedDelta.y);
        }
        #endregion
    }
}
