using UnityEngine;

namespace Lorsavo.MagicLens.Experience.MLInteraction
{
    /// <summary>
    /// Keeps its object (the gizmos) at the same size on screen: each frame its scale follows its distance to the camera.
    /// </summary>
    public class ScaleToFitScreen : MonoBehaviour
    {
        [SerializeField]
        private float scalePerDistance = 0.1f;

        private Camera viewCamera;

        public void SetCamera(Camera camera)
        {
            viewCamera = camera;
        }

        /// <summary>
        /// LateUpdate runs after every Update, so camera and object moves of this frame are already
        /// applied.
        /// </summary>
        private void LateUpdate()
        {
            if (viewCamera != null)
            {
                float distance = Vector3.Distance(viewCamera.transform.position, transform.position);
                float scale = distance * scalePerDistance;
                // Dividing by the parent's world scale makes the world scale distance ×
                // scalePerDistance. At distance 20 and 0.1 that is 2, so a parent of scale 2 gets
                // localScale 1. A zero parent axis gives infinity.
                Vector3 parentScale = transform.parent != null ? transform.parent.lossyScale : Vector3.one;
                transform.localScale = new Vector3(scale / parentScale.x, scale / parentScale.y, scale / parentScale.z);
            }
        }
    }
}
