// Stand-in for the Unity engine (UnityEngine.RectTransform): headless UI layout rectangle. Its rect comes from
// the parent's rect through anchors and sizeDelta (a RectTransform without a RectTransform parent uses its own
// sizeDelta); its localPosition is derived from anchors, pivot and anchoredPosition, so it follows parent resizes.
namespace UnityEngine
{
    /// <summary>
    /// Follows Unity's formulas for rect, offsets, sizing and corners, recomputing them from the
    /// parent chain on each read. The corner methods write into the given array without checking it
    /// first.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        internal RectTransform()
        {
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition { get; set; }

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(anchoredPosition.x, anchoredPosition.y, localPositionValue.z); }
            set
            {
                anchoredPosition = value;
                localPositionValue.z = value.z;
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Vector2.Scale(ParentRect().size, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        private Rect ParentRect()
        {
            RectTransform parentRect = parentTransform as RectTransform;
            return parentRect == null ? new Rect(0f, 0f, 0f, 0f) : parentRect.rect;
        }

        /// <summary>Where anchoredPosition is measured from, in the parent's local space.</summary>
        private Vector2 AnchorReference()
        {
            Rect parentRect = ParentRect();
            Vector2 anchorRectMin = parentRect.min + Vector2.Scale(parentRect.size, anchorMin);
            Vector2 anchorRectSize = Vector2.Scale(parentRect.size, anchorMax - anchorMin);
            return anchorRectMin + Vector2.Scale(anchorRectSize, pivot);
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 xy = AnchorReference() + anchoredPosition;
            return new Vector3(xy.x, xy.y, localPositionValue.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            anchoredPosition = (Vector2)value - AnchorReference();
            localPositionValue.z = value.z;
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 delta = sizeDelta;
            delta[i] = size - ParentRect().size[i] * (anchorMax[i] - anchorMin[i]);
            sizeDelta = delta;
        }

        /// <summary>Corners of rect in local space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            // A null array, or one with fewer than four slots, throws here. Unity instead logs an
            // error and returns without writing any corner.
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            Matrix4x4 toWorld = localToWorldMatrix;
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = toWorld.MultiplyPoint3x4(fourCornersArray[i]);
            }
        }

        internal override void CopyLocalFrom(Transform original)
        {
            base.CopyLocalFrom(original);
            RectTransform source = original as RectTransform;
            if (source != null)
            {
                anchorMin = source.anchorMin;
                anchorMax = source.anchorMax;
                pivot = source.pivot;
                sizeDelta = source.sizeDelta;
                anchoredPosition = source.anchoredPosition;
            }
        }
    }
}
