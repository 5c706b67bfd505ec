using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.Experience.UI
{
    /// <summary>
    /// A UI line through points given in normalized screen coordinates (0..1), drawn lineThickness pixels wide.
    /// </summary>
    public class UILineRenderer : MaskableGraphic
    {
        [SerializeField]
        private float lineThickness = 4f;

        private IList<Vector2> points = new List<Vector2>();

        public IList<Vector2> Points
        {
            get { return points; }
            set { points = value ?? new List<Vector2>(); }
        }

        /// <summary>
        /// Whether a normalized screen position lies on the line (within half its thickness).
        /// </summary>
        public bool ContainsPosition(Vector2 position)
        {
            Vector2 screen = new Vector2(Screen.width, Screen.height);
            Vector2 p = Vector2.Scale(position, screen);
            float radius = lineThickness / 2f;

            for (int i = 0; i < points.Count; i++)
            {
                Vector2 a = Vector2.Scale(points[i], screen);
                Vector2 b = i + 1 < points.Count ? Vector2.Scale(points[i + 1], screen) : a;
                Vector2 ab = b - a;
                float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
                if (Vector2.Distance(p, a + ab * t) <= radius)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether the line passes through a rectangle in normalized screen coordinates.
        /// </summary>
        public bool OverlapsRect(Rect rect)
        {
            for (int i = 0; i < points.Count; i++)
            {
                Vector2 a = points[i];
                Vector2 b = i + 1 < points.Count ? points[i + 1] : a;
                if (SegmentOverlapsRect(a, b, rect))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clips the segment a-b to the rectangle, one axis after the other (Liang-Barsky).
        /// </summary>
        private static bool SegmentOverlapsRect(Vector2 a, Vector2 b, Rect rect)
        {
            float enter = 0f;
            float exit = 1f;
            for (int axis = 0; axis < 2; axis++)
            {
                float delta = b[axis] - a[axis];
                float min = rect.min[axis];
                float max = rect.max[axis];
                if (delta == 0f)
                {
                    if (a[axis] < min || a[axis] > max)
                    {
                        return false;
                    }
                    continue;
                }
                float t0 = (min - a[axis]) / delta;
                float t1 = (max - a[axis]) / delta;
                enter = Mathf.Max(enter, Mathf.Min(t0, t1));
                exit = Mathf.Min(exit, Mathf.Max(t0, t1));
            }
            return enter <= exit;
        }
    }
}
