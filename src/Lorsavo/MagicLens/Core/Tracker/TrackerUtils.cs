using UnityEngine;

namespace Lorsavo.MagicLens.Core.Tracker
{
    /// <summary>
    /// Helpers for tracker poses.
    /// </summary>
    public static class TrackerUtils
    {
        /// <summary>
        /// Turns a target pose seen from the camera into the camera's pose in the target's space (the inverse pose).
        /// </summary>
        public static void ConvertToCameraPose(Vector3 targetPosition, Quaternion targetRotation, out Vector3 cameraPosition, out Quaternion cameraRotation)
        {
            cameraRotation = Quaternion.Inverse(targetRotation);
            cameraPosition = -(cameraRotation * targetPosition);
        }
    }
}
