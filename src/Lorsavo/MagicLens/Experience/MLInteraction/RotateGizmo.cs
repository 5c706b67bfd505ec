using UnityEngine;

namespace Lorsavo.MagicLens.Experience.MLInteraction
{
    /// <summary>
    /// A gizmo that turns the aligned object: a sideways drag around the camera's up axis, an upward drag
    /// around its right axis.
    /// </summary>
    public class RotateGizmo : Gizmo
    {
        private const float DegreesPerPixel = 0.5f;

        protected override void Drag(Transform target, Vector2 screenDelta)
        {
            target.Rotate(Camera.transform.up, -screenDelta.x * DegreesPerPixel, Space.World);
            target.Rotate(Camera.transform.right, screenDelta.y * DegreesPerPixel, Space.World);
        }
    }
}
