// Stand-in for the Unity engine (UnityEngine.UI.LayoutGroup): base of the layout groups, as Unity's: active
// RectTransform children (not ignoring layout) are placed with padding and child alignment when the layout is
// rebuilt (anchors top-left, then size and anchoredPosition per axis). It is marked for rebuild when enabled,
// when a setting changes, and (checked each frame) when its size or its active children change.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutController
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        private readonly List<RectTransform> children = new List<RectTransform>();
        private Vector2 totalMinSize;
        private Vector2 totalPreferredSize;
        private Vector2 totalFlexibleSize;
        private List<int> lastChildren;
        private Vector2 lastSize;

        public RectOffset padding
        {
            get { return m_Padding; }
            set { SetProperty(ref m_Padding, value); }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { SetProperty(ref m_ChildAlignment, value); }
        }

        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        protected List<RectTransform> rectChildren
        {
            get { return children; }
        }

        #region ILayoutElement

        /// <summary>
        /// Only a LayoutElement can take a child out of the layout here, where Unity asks every
        /// enabled ILayoutIgnorer on the child.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            children.Clear();
            foreach (Transform child in transform)
            {
                RectTransform rect = child as RectTransform;
                if (rect == null || !rect.gameObject.activeInHierarchy)
                {
                    continue;
                }
                LayoutElement element = rect.GetComponent<LayoutElement>();
                if (element == null || !element.isActiveAndEnabled || !element.ignoreLayout)
                {
                    children.Add(rect);
                }
            }
        }

        public abstract void CalculateLayoutInputVertical();

        public virtual float minWidth { get { return totalMinSize.x; } }
        public virtual float preferredWidth { get { return totalPreferredSize.x; } }
        public virtual float flexibleWidth { get { return totalFlexibleSize.x; } }
        public virtual float minHeight { get { return totalMinSize.y; } }
        public virtual float preferredHeight { get { return totalPreferredSize.y; } }
        public virtual float flexibleHeight { get { return totalFlexibleSize.y; } }

        public virtual int layoutPriority
        {
            get { return 0; }
        }

        #endregion

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        #region Helpers for the groups

        protected float GetTotalMinSize(int axis)
        {
            return totalMinSize[axis];
        }

        protected float GetTotalPreferredSize(int axis)
        {
            return totalPreferredSize[axis];
        }

        protected float GetTotalFlexibleSize(int axis)
        {
            return totalFlexibleSize[axis];
        }

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            totalMinSize[axis] = totalMin;
            totalPreferredSize[axis] = totalPreferred;
            totalFlexibleSize[axis] = totalFlexible;
        }

        protected float GetAlignmentOnAxis(int axis)
        {
            return axis == 0 ? ((int)m_ChildAlignment % 3) * 0.5f : ((int)m_ChildAlignment / 3) * 0.5f;
        }

        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            float requiredSpace = requiredSpaceWithoutPadding + (axis == 0 ? m_Padding.horizontal : m_Padding.vertical);
            float surplusSpace = rectTransform.rect.size[axis] - requiredSpace;
            return (axis == 0 ? m_Padding.left : m_Padding.top) + surplusSpace * GetAlignmentOnAxis(axis);
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos)
        {
            SetChildAlongAxis(rect, axis, pos, rect.sizeDelta[axis]);
        }

        /// <summary>
        /// Unity also registers the anchors, size and position as driven with a tracker; this stub
        /// marks nothing as driven.
        /// </summary>
        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size)
        {
            if (rect == null)
            {
                return;
            }
            rect.anchorMin = Vector2.up;
            rect.anchorMax = Vector2.up;
            Vector2 sizeDelta = rect.sizeDelta;
            sizeDelta[axis] = size;
            rect.sizeDelta = sizeDelta;
            Vector2 anchoredPosition = rect.anchoredPosition;
            anchoredPosition[axis] = axis == 0 ? pos + size * rect.pivot[axis] : -pos - size * (1f - rect.pivot[axis]);
            rect.anchoredPosition = anchoredPosition;
        }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if (Equals(currentValue, newValue))
            {
                return;
            }
            currentValue = newValue;
            SetDirty();
        }

        /// <summary>
        /// Marks the layout at once even during a layout rebuild, where Unity defers the mark to
        /// the next frame.
        /// </summary>
        protected void SetDirty()
        {
            if (IsActive())
            {
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            }
        }

        #endregion

        protected override void OnEnable()
        {
            base.OnEnable();
            LayoutRebuilder.groups.Add(this);
            lastChildren = null;
            SetDirty();
        }

        protected override void OnDisable()
        {
            LayoutRebuilder.groups.Remove(this);
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }

        /// <summary>Whether its size or its active children changed since the last check (Unity marks the layout
        /// dirty on these through its transform callbacks).</summary>
        internal bool InputsChanged()
        {
            List<int> active = new List<int>();
            foreach (Transform child in transform)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    active.Add(child.GetInstanceID());
                }
            }
            Vector2 size = rectTransform.rect.size;
            bool changed = lastChildren == null || size != lastSize || !active.SequenceEqual(lastChildren);
            lastChildren = active;
            lastSize = size;
            return changed;
        }
    }
}
