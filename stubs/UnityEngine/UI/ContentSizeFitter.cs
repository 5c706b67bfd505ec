// Stand-in for the Unity engine (UnityEngine.UI.ContentSizeFitter): sizes its own RectTransform to the minimum or
// preferred size of its layout (e.g. a layout group on the same object) when the layout is rebuilt.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's fitter, it has no OnRectTransformDimensionsChange override to mark the layout
    /// dirty when its own rect resizes.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {
        public enum FitMode
        {
            Unconstrained = 0,
            MinSize = 1,
            PreferredSize = 2
        }

        [SerializeField] private FitMode m_HorizontalFit = FitMode.Unconstrained;
        [SerializeField] private FitMode m_VerticalFit = FitMode.Unconstrained;

        public FitMode horizontalFit
        {
            get { return m_HorizontalFit; }
            set { m_HorizontalFit = value; SetDirty(); }
        }

        public FitMode verticalFit
        {
            get { return m_VerticalFit; }
            set { m_VerticalFit = value; SetDirty(); }
        }

        public void SetLayoutHorizontal()
        {
            Fit(0, m_HorizontalFit);
        }

        public void SetLayoutVertical()
        {
            Fit(1, m_VerticalFit);
        }

        private void Fit(int axis, FitMode fit)
        {
            if (fit == FitMode.Unconstrained)
            {
                return;
            }
            RectTransform rect = (RectTransform)transform;
            float size = fit == FitMode.MinSize ? LayoutRebuilder.GetMinSize(rect, axis) : LayoutRebuilder.GetPreferredSize(rect, axis);
            rect.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
        }

        private void SetDirty()
        {
            if (IsActive())
            {
                LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            LayoutRebuilder.MarkLayoutForRebuild((RectTransform)transform);
            base.OnDisable();
        }
    }
}
