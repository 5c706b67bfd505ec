using UnityEngine;

namespace Lorsavo.MagicLens.Experience.MLInteraction
{
    /// <summary>
    /// A gizmo that rotates the aligned object, handled in the given camera's view.
    /// </summary>
    public class RotateGizmo : MonoBehaviour
    {
        public Camera Camera { get; private set; }

        public void SetCamera(Camera camera)
        {
            Camera = camera;
        }
    }
}
