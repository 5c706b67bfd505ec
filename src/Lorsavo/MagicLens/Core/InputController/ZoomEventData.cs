using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.Core.InputController
{
    /// <summary>
    /// One step of a two-finger gesture: a pinch (the fingers' distance changes) or a pan (both move the same way).
    /// </summary>
    public class ZoomEventData : BaseEventData
    {
        public ZoomEventData(EventSystem eventSystem, GestureState state, float zoomFactor, PointerEventData firstPoint, PointerEventData secondPoint)
            : base(eventSystem)
        {
            State = state;
            ZoomFactor = zoomFactor;
            FirstPoint = firstPoint;
            SecondPoint = secondPoint;
        }

        public GestureState State { get; private set; }

        /// <summary>
        /// The fingers' distance divided by their distance when the gesture started.
        /// </summary>
        public float ZoomFactor { get; private set; }

        public PointerEventData FirstPoint { get; private set; }

        public PointerEventData SecondPoint { get; private set; }

        /// <summary>
        /// True when both fingers moved the same way in the last frame.
        /// </summary>
        public bool IsPan
        {
            get { return Vector2.Dot(FirstPoint.delta, SecondPoint.delta) > 0f; }
        }
    }
}
