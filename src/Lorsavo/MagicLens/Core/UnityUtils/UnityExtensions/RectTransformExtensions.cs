using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions
{
    public static class RectTransformExtensions
    {
        public static void SetSizeDeltaX(this RectTransform rectTransform, float x)
        {
            rectTransform.sizeDelta = new Vector2(x, rectTransform.sizeDelta.y);
        }

        public static void SetSizeDeltaY(this RectTransform rectTransform, float y)
        {
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, y);
        }

        /// <summary>
        /// The rectangle's bounds in the local space of the other transform.
        /// </summary>
        public static Bounds TransformTo(this RectTransform rectTransform, RectTransform other)
        {
            return CornerBounds(rectTransform, other);
        }

        /// <summary>
        /// Sets the rectangle's bounds in the space of its canvas (the topmost rect transform above it, whose
        /// origin is its centre); false when the rectangle is not on a canvas.
        /// </summary>
        public static bool CalculateAbsolutePosition(this RectTransform rectTransform, ref Bounds bounds)
        {
            RectTransform canvas = rectTransform;
            while (canvas.parent as RectTransform != null)
            {
                canvas = (RectTransform)canvas.parent;
            }
            if (canvas == rectTransform)
            {
                return false;
            }
            bounds = CornerBounds(rectTransform, canvas);
            return true;
        }

        private static Bounds CornerBounds(RectTransform rectTransform, Transform space)
        {
            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            Bounds bounds = new Bounds(space.InverseTransformPoint(corners[0]), Vector3.zero);
            for (int i = 1; i < corners.Length; i++)
            {
                bounds.Encapsulate(space.InverseTransformPoint(corners[i]));
            }
            return bounds;
        }
    }
}
