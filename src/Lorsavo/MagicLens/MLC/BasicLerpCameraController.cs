/*
 * Animates a camera from one CameraController to another, driven by a Fader. StartLerp copies the
 * start projection, resets the fader to zero and fades it in over the duration. Each FadeInEvent
 * moves the pose, and the projection when the matrices differ, toward the end controller. Both
 * controllers' projection events are also observed, so a projection change on either side is
 * re-blended at the current fader value. LerpEndEvent fires when a fading-in update reaches
 * exactly 1.
 */
using System;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using Lorsavo.MagicLens.Experience.ObjectFader;

namespace Lorsavo.MagicLens.MLC
{
    public class BasicLerpCameraController : LerpCameraController
    {
        private Fader fader;

        public event EventHandler LerpEndEvent;

        public BasicLerpCameraController(IUnityProvider unityProvider) : base(unityProvider)
        {
            fader = Fader.Create(unityProvider);
            fader.FadeInEvent += HandleFadeIn;
        }

        public void StartLerp(CameraController startController, CameraController endController, float duration)
        {
            // Detaches from the previous pair before replacing it, with the start field serving as
            // the marker that a pair was set.
            if (this.startController != null)
            {
                this.startController.CameraProjectionEvent -= HandleProjectEvent;
                this.endController.CameraProjectionEvent -= HandleProjectEvent;
            }

            this.startController = startController;
            this.endController = endController;

            NearClipPlane = startController.NearClipPlane;
            FarClipPlane = startController.FarClipPlane;
            FieldOfView = startController.FieldOfView;
            AspectRatio = startController.AspectRatio;

            // Removing before adding avoids a second subscription when the same controller is
            // passed again or as both start and end.
            this.startController.CameraProjectionEvent -= HandleProjectEvent;
            this.startController.CameraProjectionEvent += HandleProjectEvent;

            this.endController.CameraProjectionEvent -= HandleProjectEvent;
            this.endController.CameraProjectionEvent += HandleProjectEvent;

            UpdateProjection(0.0f);

            // Forcing the value to 0 before FadeIn makes each lerp begin at the start controller
            // whatever the previous fader state.
            fader.SetFaderValue(FadeState.FadeOut, 0.0f);
            fader.FadeIn(duration);
        }

        private void HandleProjectEvent(object sender, CameraProjectionEventArgs e)
        {
            UpdateProjection(fader.FadeValue);
        }

        protected void UpdateProjection(float normalizedTime)
        {

            NearClipPlane = Mathf.Lerp(startController.NearClipPlane, endController.NearClipPlane, normalizedTime);
            FarClipPlane = Mathf.Lerp(startController.FarClipPlane, endController.FarClipPlane, normalizedTime);
            FieldOfView = Mathf.Lerp(startController.FieldOfView, endController.FieldOfView, normalizedTime);
            AspectRatio = Mathf.Lerp(startController.AspectRatio, endController.AspectRatio, normalizedTime);

            ProjectionMatrix = Matrix4x4Extension.Lerp(startController.ProjectionMatrix, endController.ProjectionMatrix, normalizedTime);

            OnCameraProjection();
        }

        public override void UpdateLerp(float normalizedTime, bool fadeIn = true)
        {
            Position = Vector3.Lerp(startController.Position, endController.Position, normalizedTime);
            Rotation = Quaternion.Lerp(startController.Rotation, endController.Rotation, normalizedTime);

            OnCameraPose();

            if (startController.ProjectionMatrix != endController.ProjectionMatrix)
            {
                UpdateProjection(normalizedTime);
            }

            // Exact comparison with 1.0f, so the end event depends on the fader delivering exactly
            // 1.
            if (fadeIn && normalizedTime == 1.0f)
            {
                OnLerpEnd();
            }
        }

        private void HandleFadeIn(object sender, FadeEventArgs e)
        {
            // FadeIn and Idle states count as fading in, so only updates in those states can
            // trigger LerpEndEvent.
            UpdateLerp(e.FadeValue, e.FadeState == FadeState.FadeIn || e.FadeState == FadeState.Idle);
        }

        private void OnLerpEnd()
        {
            var handler = LerpEndEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
