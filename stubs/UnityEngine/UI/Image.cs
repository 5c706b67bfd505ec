// Stand-in for the Unity engine (UnityEngine.UI.Image): headless; keeps its sprite and fill settings; its preferred
// layout size is the sprite's size in canvas units, as Unity's.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3
        }

        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite != value)
                {
                    m_Sprite = value;
                    SetAllDirty();
                }
            }
        }

        public float minWidth { get { return 0f; } }
        public float minHeight { get { return 0f; } }
        public float preferredWidth { get { return PreferredSize(0); } }
        public float preferredHeight { get { return PreferredSize(1); } }
        public float flexibleWidth { get { return -1f; } }
        public float flexibleHeight { get { return -1f; } }
        public int layoutPriority { get { return 0; } }

        public void CalculateLayoutInputHorizontal()
        {
        }

        public void CalculateLayoutInputVertical()
        {
        }

        /// <summary>
        /// Uses the whole sprite rect for every image type, while Unity's Sliced and Tiled images
        /// take their preferred size from the sprite's borders.
        /// </summary>
        private float PreferredSize(int axis)
        {
            if (m_Sprite == null || m_Sprite.pixelsPerUnit <= 0f)
            {
                return 0f;
            }
            Canvas canvas = this.canvas;
            CanvasScaler scaler = canvas == null ? null : canvas.rootCanvas.GetComponent<CanvasScaler>();
            float referencePixelsPerUnit = scaler == null ? 100f : scaler.referencePixelsPerUnit;
            return m_Sprite.rect.size[axis] * referencePixelsPerUnit / m_Sprite.pixelsPerUnit;
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { m_PreserveAspect = value; }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }
}
