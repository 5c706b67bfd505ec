using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.Core.InputController
{
    /// <summary>
    /// One step of a one-finger drag.
    /// </summary>
    public class DragEventData : BaseEventData
    {
        public DragEventData(EventSystem eventSystem, GestureState state, PointerEventData pointerEvent, Vector2 localDelta)
            : base(eventSystem)
        {
            State = state;
            PointerEvent = pointerEvent;
            LocalDelta = localDelta;
        }

        public GestureState State { get; private set; }

        /// <summary>
        /// The finger: screen position and its movement since the last frame.
        /// </summary>
        public PointerEventData PointerEvent { get; private set; }

        /// <summary>
        /// The finger's movement since the last frame in the space the handler's object is placed in (its parent's
        /// space for UI objects), in screen pixels otherwise.
        /// </summary>
        public Vector2 LocalDelta { get; private set; }
    }
}
