using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Keeps its object turned the way the target (the action points' camera) looks, so it always faces the viewer.
    /// </summary>
    public class BillboardBehaviour : MonoBehaviour
    {
        private Transform targetTransform;

        public void SetTargetTransform(Transform target)
        {
            this.targetTransform = target;
        }

        private void LateUpdate()
        {
            if (targetTransform != null)
            {
                transform.rotation = targetTransform.rotation;
            }
        }
    }
}
