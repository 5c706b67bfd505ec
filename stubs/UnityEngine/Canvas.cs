// Stand-in for the Unity engine (UnityEngine.Canvas): headless. A root canvas (not world space) takes the screen:
// its RectTransform is sized to the screen divided by the scale factor (from its CanvasScaler) and placed so that
// world units are screen pixels, as Unity places an overlay canvas.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        internal static readonly List<Canvas> enabledCanvases = new List<Canvas>();

        [SerializeField] private RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        [SerializeField] private int m_SortingOrder;
        [SerializeField] private float m_PlaneDistance = 100f;
        [SerializeField] private float m_ScaleFactor = 1f;

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; }
        }

        public int sortingOrder
        {
            get { return m_SortingOrder; }
            set { m_SortingOrder = value; }
        }

        public float planeDistance
        {
            get { return m_PlaneDistance; }
            set { m_PlaneDistance = value; }
        }

        public float scaleFactor
        {
            get { return isRootCanvas ? m_ScaleFactor : rootCanvas.scaleFactor; }
            set { m_ScaleFactor = value; }
        }

        public bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas canvas = t.GetComponent<Canvas>();
                    if (canvas != null && canvas.isActiveAndEnabled)
                    {
                        root = canvas;
                    }
                }
                return root;
            }
        }

        /// <summary>The screen rectangle the canvas covers, in pixels.</summary>
        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        internal override void EngineEnable()
        {
            enabledCanvases.Add(this);
            CanvasUpdate.EnsureHooked();
            if (isRootCanvas)
            {
                PlaceRoot();
            }
        }

        internal override void EngineDisable()
        {
            enabledCanvases.Remove(this);
        }

        /// <summary>Sizes and places a root canvas on the screen (Unity drives these values).</summary>
        internal void PlaceRoot()
        {
            if (m_RenderMode == RenderMode.WorldSpace)
            {
                return;
            }
            CanvasScaler scaler = GetComponent<CanvasScaler>();
            if (scaler != null && scaler.enabled)
            {
                m_ScaleFactor = scaler.ScaleFactorFor(new Vector2(Screen.width, Screen.height));
            }
            float scale = m_ScaleFactor;
            RectTransform rect = (RectTransform)transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
            rect.localScale = new Vector3(scale, scale, scale);
            rect.rotation = Quaternion.identity;
            rect.position = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        }
    }
}
