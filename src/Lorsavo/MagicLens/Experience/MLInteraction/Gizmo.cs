using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.Experience.MLInteraction
{
    /// <summary>
    /// A handle placed on the object it aligns (directly, or in a gizmo group that a <see cref="ScaleToFitScreen"/>
    /// keeps at screen size): a drag on it changes that object as seen through the given camera; the end of the
    /// drag logs the object's pose.
    /// </summary>
    public abstract class Gizmo : MonoBehaviourWithLogger, IDragHandler, IEndDragHandler
    {
        public Camera Camera { get; private set; }

        /// <summary>The object the gizmo is placed on.</summary>
        public Transform Target
        {
            get
            {
                Transform parent = transform.parent;
                return parent.GetComponent<ScaleToFitScreen>() != null ? parent.parent : parent;
            }
        }

        public void SetCamera(Camera camera)
        {
            Camera = camera;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (Camera != null)
            {
                Drag(Target, eventData.delta);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Transform target = Target;
            Log.InfoFormat("{0} at {1}, rotation {2}, scale {3}", target.name, target.position, target.rotation.eulerAngles, target.localScale);
        }

        /// <summary>Changes the target for a finger move of screenDelta pixels.</summary>
        protected abstract void Drag(Transform target, Vector2 screenDelta);
    }
}
