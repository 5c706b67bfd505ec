// Stand-in for the Unity engine (UnityEngine.UI.RectMask2D): a rectangular clipper; headless, so clipping itself
// does nothing, but PerformClipping runs each frame after LateUpdate while it is enabled, as in Unity.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour, IClipper
    {
        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>Its rectangle in the space of its root canvas.</summary>
        public Rect canvasRect
        {
            get
            {
                Canvas[] canvases = GetComponentsInParent<Canvas>();
                if (canvases.Length == 0)
                {
                    return new Rect();
                }
                Transform canvasTransform = canvases[canvases.Length - 1].transform;
                Vector3[] corners = new Vector3[4];
                rectTransform.GetWorldCorners(corners);
                Vector3 min = canvasTransform.InverseTransformPoint(corners[0]);
                Vector3 max = canvasTransform.InverseTransformPoint(corners[2]);
                return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
            }
        }

        public virtual void PerformClipping()
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            CanvasUpdate.clippers.Add(this);
            CanvasUpdate.EnsureHooked();
        }

        protected override void OnDisable()
        {
            CanvasUpdate.clippers.Remove(this);
            base.OnDisable();
        }
    }
}
