// Stand-in for the Unity engine (UnityEngine.UI.Graphic): headless base of UI graphics (colour, raycast target,
// its canvas, material); it draws nothing, and marks its layout dirty when enabled or disabled.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        [SerializeField] protected Material m_Material;

        private static Material defaultMaterialValue;

        /// <summary>The material graphics use when none is set (one shared "UI/Default" material, as Unity's).</summary>
        public static Material defaultGraphicMaterial
        {
            get
            {
                if (defaultMaterialValue == null)
                {
                    defaultMaterialValue = new Material(Shader.Find("UI/Default"));
                }
                return defaultMaterialValue;
            }
        }

        public virtual Material defaultMaterial
        {
            get { return defaultGraphicMaterial; }
        }

        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material != value)
                {
                    m_Material = value;
                    SetMaterialDirty();
                }
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>(); }
        }

        /// <summary>
        /// Marks only the layout dirty, while Unity also marks the vertices and material dirty; in
        /// this stub those two calls do nothing anyway.
        /// </summary>
        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
        }

        public virtual void SetLayoutDirty()
        {
            if (IsActive())
            {
                LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            }
        }

        /// <summary>
        /// Empty here, where Unity registers the graphic for a mesh rebuild; SetMaterialDirty below
        /// is empty too, where Unity queues a material update.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnDisable()
        {
            LayoutRebuilder.MarkLayoutForRebuild(rectTransform);
            base.OnDisable();
        }
    }
}
