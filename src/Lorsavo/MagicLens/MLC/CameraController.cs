/*
 * Holds a camera's pose and projection values and publishes changes through CameraProjectionEvent
 * and CameraPoseEvent. Subclasses set the protected properties and call OnCameraProjection or
 * OnCameraPose to notify listeners. Each event reuses one args instance, refreshed just before the
 * call, so handlers should copy values rather than keep the object.
 */
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class CameraController
    {
        public event EventHandler<CameraProjectionEventArgs> CameraProjectionEvent;
        public event EventHandler<CameraPoseEventArgs> CameraPoseEvent;

        public float FieldOfView { get; protected set; }
        public float AspectRatio { get; protected set; }
        public float NearClipPlane { get; protected set; }
        public float FarClipPlane { get; protected set; }

        /// <summary>
        /// ZoomMatrix is publicly settable and is not part of either event's arguments.
        /// </summary>
        public Matrix4x4 ZoomMatrix { get; set; }
        public Matrix4x4 ProjectionMatrix { get; protected set; }

        public Vector3 Position { get; protected set; }
        public Quaternion Rotation { get; protected set; }

        protected CameraPoseEventArgs cameraPoseEventArgs;
        protected CameraProjectionEventArgs cameraProjectionEventArgs;

        /// <summary>
        /// Point one unit ahead along the current forward direction; the lerp controllers use it as
        /// a focus point.
        /// </summary>
        public virtual Vector3 LookAt
        {
            get
            {
                return Position + Rotation * Vector3.forward;
            }
        }

        public CameraController()
        {
            ZoomMatrix = Matrix4x4.identity;
            ProjectionMatrix = Matrix4x4.identity;
            Position = Vector3.zero;
            Rotation = Quaternion.identity;

            cameraPoseEventArgs = new CameraPoseEventArgs(Vector3.zero, Quaternion.identity);
            cameraProjectionEventArgs = new CameraProjectionEventArgs(Matrix4x4.identity);
        }


        public virtual void InitializeFromCamera(Camera camera, Matrix4x4 zoomMatrix)
        {
            // Projection is copied and announced before the pose, so projection listeners still
            // see the old pose.
            InitializeProjectionFromCamera(camera, zoomMatrix);

            Position = camera.transform.position;
            Rotation = camera.transform.rotation;

            OnCameraPose();
        }

        public virtual void InitializeProjectionFromCamera(Camera camera, Matrix4x4 zoomMatrix)
        {
            FieldOfView = camera.fieldOfView;
            AspectRatio = camera.aspect;
            NearClipPlane = camera.nearClipPlane;
            FarClipPlane = camera.farClipPlane;
            
            ProjectionMatrix = camera.projectionMatrix;
            ZoomMatrix = zoomMatrix;

            OnCameraProjection();
        }

        protected void OnCameraProjection()
        {
            // The shared args are only refreshed when someone is subscribed.
            var handler = CameraProjectionEvent;
            if (handler != null)
            {
                cameraProjectionEventArgs.ProjectionMatrix = ProjectionMatrix;
                handler(this, cameraProjectionEventArgs);
            }
        }

        protected void OnCameraPose()
        {
            var handler = CameraPoseEvent;
            if (handler != null)
            {
                cameraPoseEventArgs.Position = Position;
                cameraPoseEventArgs.Rotation = Rotation;
                handler(this, cameraPoseEventArgs);
            }
        }
    }

}
