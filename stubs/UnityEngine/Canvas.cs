// Stand-in for the Unity engine (UnityEngine.Canvas): headless. A root canvas (not world space) takes the screen:
// its RectTransform is sized to the screen (or its camera's pixel rectangle) divided by the scale factor (from its
// CanvasScaler) and placed as Unity places it: an overlay canvas so that world units are screen pixels, a camera
// canvas planeDistance in front of its camera, filling the view.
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
        [SerializeField] private Camera m_Camera;

        public Camera worldCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        private bool HasCamera
        {
            get { return m_RenderMode == RenderMode.ScreenSpaceCamera && m_Camera != null; }
        }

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
            get { return rootCanvas == this; }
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
            get
            {
                Canvas root = rootCanvas;
                return root.HasCamera ? root.m_Camera.pixelRect : new Rect(0f, 0f, Screen.width, Screen.height);
            }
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
                m_ScaleFactor = scaler.ScaleFactorFor(pixelRect.size);
            }
            Rect pixels = pixelRect;
            Vector2 size = pixels.size / m_ScaleFactor;
            RectTransform rect = (RectTransform)transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = size;
            if (!HasCamera)
            {
                rect.localScale = new Vector3(m_ScaleFactor, m_ScaleFactor, m_ScaleFactor);
                rect.rotation = Quaternion.identity;
                rect.position = new Vector3(pixels.center.x, pixels.center.y, 0f);
                return;
            }
            Transform view = m_Camera.transform;
            float viewHeight = m_Camera.orthographic ? 2f * m_Camera.orthographicSize
                : 2f * m_PlaneDistance * Mathf.Tan(m_Camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
            float scale = viewHeight / size.y;
            rect.localScale = new Vector3(scale, scale, scale);
            rect.rotation = view.rotation;
            rect.position = view.position + view.forward * m_PlaneDistance;
        }
    }
}
