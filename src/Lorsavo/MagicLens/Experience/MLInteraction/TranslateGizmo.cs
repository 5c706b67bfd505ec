using UnityEngine;

namespace Lorsavo.MagicLens.Experience.MLInteraction
{
    /// <summary>
    /// A gizmo that moves the aligned object, handled in the given camera's view.
    /// </summary>
    public class TranslateGizmo : MonoBehaviour
    {
        public Camera Camera { get; private set; }

        public void SetCamera(Camera camera)
        {
            Camera = camera;
        }
    }
}
