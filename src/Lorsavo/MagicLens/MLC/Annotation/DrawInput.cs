/*
 * Forwards every drag gesture, whatever its state, as an InputEvent carrying that state and the
 * pointer's screen position. Listeners get raw input and decide what each state means.
 */
using System;
using Lorsavo.MagicLens.Core.InputController;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.MLC.Annotation
{
    /// <summary>
    /// This is managing the drawing input state.
    /// </summary>
    public class DrawInput : MonoBehaviour, IDragGestureHandler
    {
        public event EventHandler<InputEventArgs> InputEvent;

        void OnInputEvent(GestureState state, Vector2 position)
        {
            // Copying the delegate before the null check means a listener removed between the
            // check and the call cannot cause a null invocation.
            EventHandler<InputEventArgs> handler = InputEvent;
            if (handler != null) handler(this, new InputEventArgs(state, position));
        }

        /// <summary>
        /// Immutable payload with one gesture state and one screen position per event.
        /// </summary>
        public class InputEventArgs : EventArgs
        {
            public readonly GestureState state;
            public readonly Vector2 position;

            public InputEventArgs(GestureState state, Vector2 position)
            {
                this.state = state;
                this.position = position;
            }
        }

        public void OnDrag(DragEventData eventData)
        {
            OnInputEvent(eventData.State, eventData.PointerEvent.position);
        }
    }
}
