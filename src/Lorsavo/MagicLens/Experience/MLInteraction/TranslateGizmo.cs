using UnityEngine;

namespace Lorsavo.MagicLens.Experience.MLInteraction
{
    /// <summary>
    /// A gizmo that moves the aligned object in the camera's view plane, following the finger.
    /// </summary>
    public class TranslateGizmo : Gizmo
    {
        protected override void Drag(Transform target, Vector2 screenDelta)
        {
            Vector3 screenPoint = Camera.WorldToScreenPoint(target.position);
            target.position = Camera.ScreenToWorldPoint(screenPoint + (Vector3)screenDelta);
        }
    }
}
