/*
 * Moves a camera between two CameraControllers while steering its view toward a shared focus point
 * rather than blending rotations directly. While fading in, the focus starts from the closest
 * points of the two viewing lines and ends at the end controller's LookAt; otherwise it stays at
 * that LookAt. The camera is pulled back along the focus direction when closer than the reference
 * look distance. Projection values are blended only when zoom or projection matrices differ.
 */
using System;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;

namespace Lorsavo.MagicLens.MLC
{
    public class FocusLerpCameraController : LerpCameraController
    {
        /// <summary>
        /// Last normalized time at which the distance was corrected, starting at 1; it scales the
        /// rotation blend when fading out.
        /// </summary>
        private float lastDistanceUpdateTime = 1;

        public FocusLerpCameraController(IUnityProvider unityProvider) : base(unityProvider)
        { }

        public override void UpdateLerp(float normalizedTime, bool fadeIn = true)
        {
            // vary camera position
            Vector3 baseLerpPosition = Vector3.Lerp(startController.Position, endController.Position, normalizedTime);

            // calculate lines indirectly towards focuspoints
            Vector3 baseLerpCrossPointPosTarget = Vector3.zero;
            Vector3 baseLerpPointPosTarget = Vector3.zero;

            Vector3 lowestLerpFocusPoint = Vector3.zero;

            Vector3 startRotatedVector = startController.Rotation * Vector3.forward;
            Vector3 endRotatedVector = endController.Rotation * Vector3.forward;

            // At t=0 the focus is the first closest point and at t=1 it is endController.LookAt,
            // because the second point is blended to LookAt before the two are blended.
            if (fadeIn)
            {
                // calculate closest points of the two 3D-lines
                Line.ClosestPointsOnTwoLines(out baseLerpPointPosTarget, out baseLerpCrossPointPosTarget, startController.Position, startRotatedVector, endController.Position, endRotatedVector);
                // lerp focus point towards end focus point so that they are identical at the end of the lerp 
                baseLerpCrossPointPosTarget = Vector3.Lerp(baseLerpCrossPointPosTarget, endController.LookAt, normalizedTime);
                // lerp "bisector" between direct lines to the focus points and 
                // indirect lines between the referenced camera controllers (connected by closes points)
                // towards the lerped focus point
                lowestLerpFocusPoint = Vector3.Lerp(baseLerpPointPosTarget, baseLerpCrossPointPosTarget, normalizedTime);
            }
            else
            {
                lowestLerpFocusPoint = endController.LookAt;
            }

            // adjust target camera position to have the distance depending on the lerp distance
            Vector3 vecTargetDistanceIndirect = fadeIn ? startController.LookAt - startController.Position : endController.LookAt - endController.Position;
            // The reference distance is the start (fading in) or end (otherwise) controller's
            // LookAt offset, which is one unit for the base LookAt.
            Vector3 vecLerpFocusDistance = lowestLerpFocusPoint - baseLerpPosition;

            float fTargetDistanceIndirect = vecTargetDistanceIndirect.magnitude;
            float fLerpFocusDistance = vecLerpFocusDistance.magnitude;

            bool updatedDistance = false;

            // Example: reference 1, focus 0.5 away, fading in at t=0.25: the unit-length copy of
            // the offset is blended toward the 0.5 offset by 0.25, giving length 0.875, and the
            // camera is placed 0.875 back from the focus along the same direction.
            if (fTargetDistanceIndirect > fLerpFocusDistance)
            {
                vecLerpFocusDistance = Vector3.Lerp(
                    (vecLerpFocusDistance / fLerpFocusDistance) * fTargetDistanceIndirect,
                    vecLerpFocusDistance,
                    fadeIn ? normalizedTime : 1.0f - normalizedTime);

                baseLerpPosition = lowestLerpFocusPoint - vecLerpFocusDistance;
                updatedDistance = true;
                lastDistanceUpdateTime = normalizedTime;
            }

            // adjust rotation
            Vector3 startRotatedVectorUp = startController.Rotation * Vector3.up;
            Vector3 endRotatedVectorUp = endController.Rotation * Vector3.up;

            // 2. lerp start and end up vectors
            Vector3 baseLerpUpVec = Vector3.Lerp(startRotatedVectorUp, endRotatedVectorUp, normalizedTime);
            // Normalized because a linear blend of two unit vectors is shorter than one between
            // them.
            baseLerpUpVec.Normalize();

            // 3. lerp look direction
            Vector3 baseLerpLookPos = Vector3.Lerp(lowestLerpFocusPoint, lowestLerpFocusPoint, normalizedTime);

            // 4. create lookAt
            Vector3 baseLerpLookDir = baseLerpLookPos - baseLerpPosition;
            baseLerpLookDir.Normalize();

            Position = baseLerpPosition;
            // Faces the focus point, with the blended up vector fixing roll.
            Rotation = Quaternion.LookRotation(baseLerpLookDir, baseLerpUpVec);

            // When fading out without a distance correction this frame, rotation eases in from the
            // start rotation by t divided by the last correction time; e.g. last 0.5 and t 0.25
            // give 0.5, and Quaternion.Lerp clamps values above 1.
            if (!updatedDistance && !fadeIn)
            {
                Rotation = Quaternion.Lerp(startController.Rotation, Rotation, normalizedTime / lastDistanceUpdateTime);
            }

            OnCameraPose();

            // vary projection
            if (startController.ZoomMatrix != endController.ZoomMatrix || startController.ProjectionMatrix != endController.ProjectionMatrix)
            {
                NearClipPlane = Mathf.Lerp(startController.NearClipPlane, endController.NearClipPlane, normalizedTime);
                FarClipPlane = Mathf.Lerp(startController.FarClipPlane, endController.FarClipPlane, normalizedTime);
                FieldOfView = Mathf.Lerp(startController.FieldOfView, endController.FieldOfView, normalizedTime);
                AspectRatio = Mathf.Lerp(startController.AspectRatio, endController.AspectRatio, normalizedTime);

                ZoomMatrix = Matrix4x4Extension.Lerp(startController.ZoomMatrix, endController.ZoomMatrix, normalizedTime);
                ProjectionMatrix = Matrix4x4Extension.Lerp(startController.ProjectionMatrix, endController.ProjectionMatrix, normalizedTime);

                OnCameraProjection();
            }
        }
    }
}
