using UnityEngine;

namespace Lorsavo.MagicLens.Experience.MLInteraction
{
    /// <summary>
    /// A gizmo that scales the aligned object: a drag up or right enlarges it, down or left shrinks it, by the
    /// dragged share of the screen height.
    /// </summary>
    public class ScaleGizmo : Gizmo
    {
        protected override void Drag(Transform target, Vector2 screenDelta)
        {
            target.localScale *= Mathf.Max(0.1f, 1f + (screenDelta.x + screenDelta.y) / Screen.height);
        }
    }
}
