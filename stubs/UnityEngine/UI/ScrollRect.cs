// Stand-in for the Unity engine (UnityEngine.UI.ScrollRect): moves its content under a drag, with Unity's movement
// types (clamped, elastic return, unrestricted), inertia and normalized positions that move the content; reports
// onValueChanged when the content moved, and keeps its scrollbars' value and size in step.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 pointerStartLocalCursor;
        private Vector2 contentStartPosition;
        private Vector2 m_Velocity;
        private bool dragging;
        private Rect viewBounds;
        private Rect contentBounds;
        private Rect prevViewBounds;
        private Rect prevContentBounds;
        private Vector2 prevPosition;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
        public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public Scrollbar horizontalScrollbar { get { return m_HorizontalScrollbar; } set { m_HorizontalScrollbar = value; } }
        public Scrollbar verticalScrollbar { get { return m_VerticalScrollbar; } set { m_VerticalScrollbar = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        protected RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; }
        }

        #region Normalized position

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get { return GetNormalizedPosition(0); }
            set { SetNormalizedPosition(value, 0); }
        }

        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        private float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            if (contentBounds.size[axis] <= viewBounds.size[axis])
            {
                return viewBounds.min[axis] > contentBounds.min[axis] ? 1f : 0f;
            }
            return (viewBounds.min[axis] - contentBounds.min[axis]) / (contentBounds.size[axis] - viewBounds.size[axis]);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null)
            {
                return;
            }
            UpdateBounds();
            float hiddenLength = contentBounds.size[axis] - viewBounds.size[axis];
            float contentBoundsMinPosition = viewBounds.min[axis] - value * hiddenLength;
            Vector3 localPosition = m_Content.localPosition;
            float newLocalPosition = localPosition[axis] + contentBoundsMinPosition - contentBounds.min[axis];
            if (Mathf.Abs(localPosition[axis] - newLocalPosition) > 0.01f)
            {
                localPosition[axis] = newLocalPosition;
                m_Content.localPosition = localPosition;
                m_Velocity[axis] = 0f;
                UpdateBounds();
            }
        }

        #endregion

        #region Dragging

        /// <summary>
        /// Unlike Unity, which clears the velocity when a potential drag starts, nothing here
        /// zeroes m_Velocity before a drag, so leftover inertia speed is carried into the drag and
        /// LateUpdate blends it toward the drag speed.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null)
            {
                return;
            }
            UpdateBounds();
            pointerStartLocalCursor = LocalPoint(eventData.position);
            contentStartPosition = m_Content.anchoredPosition;
            dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            UpdateBounds();
            Vector2 position = contentStartPosition + LocalPoint(eventData.position) - pointerStartLocalCursor;
            Vector2 offset = CalculateOffset(position - m_Content.anchoredPosition);
            position += offset;
            if (m_MovementType == MovementType.Elastic)
            {
                for (int axis = 0; axis < 2; axis++)
                {
                    if (offset[axis] != 0f)
                    {
                        position[axis] -= RubberDelta(offset[axis], viewBounds.size[axis]);
                    }
                }
            }
            SetContentAnchoredPosition(position);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                dragging = false;
            }
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null)
            {
                return;
            }
            UpdateBounds();
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal && Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                delta.y = delta.x;
            }
            if (m_Horizontal && !m_Vertical && Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
            {
                delta.x = delta.y;
            }
            Vector2 position = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped)
            {
                position += CalculateOffset(position - m_Content.anchoredPosition);
            }
            SetContentAnchoredPosition(position);
            UpdateBounds();
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        private Vector2 LocalPoint(Vector2 screenPosition)
        {
            Vector2 local;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, screenPosition, UIGeometry.CanvasCamera(viewRect), out local);
            return local;
        }

        private static float RubberDelta(float overStretching, float viewSize)
        {
            return (1f - 1f / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1f)) * viewSize * Mathf.Sign(overStretching);
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal)
            {
                position.x = m_Content.anchoredPosition.x;
            }
            if (!m_Vertical)
            {
                position.y = m_Content.anchoredPosition.y;
            }
            if (position != m_Content.anchoredPosition)
            {
                m_Content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        #endregion

        #region Per frame

        /// <summary>
        /// Unlike Unity, no pending layout rebuild is forced before the bounds are read, so content
        /// resized in this frame is measured as it stands.
        /// </summary>
        protected virtual void LateUpdate()
        {
            if (m_Content == null)
            {
                return;
            }
            UpdateBounds();
            float deltaTime = Time.unscaledDeltaTime;
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (!dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero))
            {
                Vector2 position = m_Content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (m_MovementType == MovementType.Elastic && offset[axis] != 0f)
                    {
                        float speed = m_Velocity[axis];
                        position[axis] = Mathf.SmoothDamp(m_Content.anchoredPosition[axis], m_Content.anchoredPosition[axis] + offset[axis], ref speed, m_Elasticity, float.PositiveInfinity, deltaTime);
                        m_Velocity[axis] = Mathf.Abs(speed) < 1f ? 0f : speed;
                    }
                    else if (m_Inertia)
                    {
                        m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, deltaTime);
                        if (Mathf.Abs(m_Velocity[axis]) < 1f)
                        {
                            m_Velocity[axis] = 0f;
                        }
                        position[axis] += m_Velocity[axis] * deltaTime;
                    }
                    else
                    {
                        m_Velocity[axis] = 0f;
                    }
                }
                if (m_MovementType == MovementType.Clamped)
                {
                    offset = CalculateOffset(position - m_Content.anchoredPosition);
                    position += offset;
                }
                SetContentAnchoredPosition(position);
            }
            if (dragging && m_Inertia && deltaTime > 0f)
            {
                Vector2 newVelocity = (m_Content.anchoredPosition - prevPosition) / deltaTime;
                m_Velocity = Vector2.Lerp(m_Velocity, newVelocity, deltaTime * 10f);
            }
            if (viewBounds != prevViewBounds || contentBounds != prevContentBounds || m_Content.anchoredPosition != prevPosition)
            {
                UpdateScrollbars();
                m_OnValueChanged.Invoke(normalizedPosition);
                prevPosition = m_Content.anchoredPosition;
                prevViewBounds = viewBounds;
                prevContentBounds = contentBounds;
            }
        }

        /// <summary>
        /// Scrollbars are only written to here: unlike Unity, moving a scrollbar does not scroll
        /// the content. Also unlike Unity, which shrinks the handle by any elastic overshoot, the
        /// size here is the plain view-to-content ratio.
        /// </summary>
        private void UpdateScrollbars()
        {
            if (m_HorizontalScrollbar != null)
            {
                m_HorizontalScrollbar.size = contentBounds.size.x > 0f ? Mathf.Clamp01(viewBounds.size.x / contentBounds.size.x) : 1f;
                m_HorizontalScrollbar.value = horizontalNormalizedPosition;
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.size = contentBounds.size.y > 0f ? Mathf.Clamp01(viewBounds.size.y / contentBounds.size.y) : 1f;
                m_VerticalScrollbar.value = verticalNormalizedPosition;
            }
        }

        #endregion

        #region Bounds

        /// <summary>View and content rectangles in the view's space; content at least as large as the view.</summary>
        protected void UpdateBounds()
        {
            viewBounds = viewRect.rect;
            if (m_Content == null)
            {
                contentBounds = new Rect();
                return;
            }
            Vector3[] corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector2 min = viewRect.InverseTransformPoint(corners[0]);
            Vector2 max = min;
            for (int i = 1; i < 4; i++)
            {
                Vector2 corner = viewRect.InverseTransformPoint(corners[i]);
                min = new Vector2(Mathf.Min(min.x, corner.x), Mathf.Min(min.y, corner.y));
                max = new Vector2(Mathf.Max(max.x, corner.x), Mathf.Max(max.y, corner.y));
            }
            Vector2 size = max - min;
            Vector2 center = (min + max) / 2f;
            Vector2 excess = viewBounds.size - size;
            for (int axis = 0; axis < 2; axis++)
            {
                if (excess[axis] > 0f)
                {
                    center[axis] -= excess[axis] * (m_Content.pivot[axis] - 0.5f);
                    size[axis] = viewBounds.size[axis];
                }
            }
            contentBounds = new Rect(center - size / 2f, size);
        }

        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted)
            {
                return offset;
            }
            Vector2 min = contentBounds.min + delta;
            Vector2 max = contentBounds.max + delta;
            if (m_Horizontal)
            {
                if (min.x > viewBounds.xMin)
                {
                    offset.x = viewBounds.xMin - min.x;
                }
                else if (max.x < viewBounds.xMax)
                {
                    offset.x = viewBounds.xMax - max.x;
                }
            }
            if (m_Vertical)
            {
                if (max.y < viewBounds.yMax)
                {
                    offset.y = viewBounds.yMax - max.y;
                }
                else if (min.y > viewBounds.yMin)
                {
                    offset.y = viewBounds.yMin - min.y;
                }
            }
            return offset;
        }

        #endregion
    }
}
