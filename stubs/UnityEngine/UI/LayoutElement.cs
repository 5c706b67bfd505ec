// Stand-in for the Unity engine (UnityEngine.UI.LayoutElement): sizes a layout group gives its object (-1: unset);
// a change marks the layout for rebuild.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement
    {
        [SerializeField] private bool m_IgnoreLayout;
        [SerializeField] private float m_MinWidth = -1f;
        [SerializeField] private float m_MinHeight = -1f;
        [SerializeField] private float m_PreferredWidth = -1f;
        [SerializeField] private float m_PreferredHeight = -1f;
        [SerializeField] private float m_FlexibleWidth = -1f;
        [SerializeField] private float m_FlexibleHeight = -1f;

        public bool ignoreLayout { get { return m_IgnoreLayout; } set { Set(ref m_IgnoreLayout, value); } }
        public float minWidth { get { return m_MinWidth; } set { Set(ref m_MinWidth, value); } }
        public float minHeight { get { return m_MinHeight; } set { Set(ref m_MinHeight, value); } }
        public float preferredWidth { get { return m_PreferredWidth; } set { Set(ref m_PreferredWidth, value); } }
        public float preferredHeight { get { return m_PreferredHeight; } set { Set(ref m_PreferredHeight, value); } }
        public float flexibleWidth { get { return m_FlexibleWidth; } set { Set(ref m_FlexibleWidth, value); } }
        public float flexibleHeight { get { return m_FlexibleHeight; } set { Set(ref m_FlexibleHeight, value); } }

        /// <summary>
        /// Fixed at 1 here, while Unity's element has a settable priority that defaults to 1.
        /// </summary>
        public int layoutPriority
        {
            get { return 1; }
        }

        public void CalculateLayoutInputHorizontal()
        {
        }

        public void CalculateLayoutInputVertical()
        {
        }

        private void Set<T>(ref T field, T value)
        {
            if (!Equals(field, value))
            {
                field = value;
                SetDirty();
            }
        }

        private void SetDirty()
        {
            if (IsActive())
            {
                LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetDirty();
        }

        protected override void OnDisable()
        {
            LayoutRebuilder.MarkLayoutForRebuild(transform as RectTransform);
            base.OnDisable();
        }
    }
}
