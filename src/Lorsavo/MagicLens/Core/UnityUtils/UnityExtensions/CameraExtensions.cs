using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions
{
    public static class CameraExtensions
    {
        /// <summary>
        /// Width and height in world units of the camera's view at the given distance.
        /// </summary>
        public static Vector2 FrustumToWorldSize(this Camera camera, float distance)
        {
            float height = 2f * distance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(height * camera.aspect, height);
        }
    }
}
