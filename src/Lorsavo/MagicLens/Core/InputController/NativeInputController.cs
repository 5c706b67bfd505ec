/*
 * Keeps one PointerEventData per finger, created and raycast when the finger goes down and updated
 * every frame, and runs a small state machine over those pointers. HandleUpdate sorts the frame's
 * touches into held and released, then takes exactly one branch: continue a zoom, start a zoom,
 * step a one-finger drag, or end a drag whose finger lifted. Released fingers are forgotten only
 * after that branch has run. StartZoom ends any running drag before it takes over, and
 * waitForRelease, set when a pinch starts, blocks every new gesture until a frame in which no
 * finger is held.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.Core.InputController
{
    /// <summary>
    /// Turns the screen's touches into gestures, each frame: one finger is a drag (<see cref="IDragGestureHandler"/>)
    /// that starts where it goes down and moves once it has passed the drag threshold, two fingers are a pinch or pan
    /// (<see cref="IZoomGestureHandler"/>).
    /// A gesture goes to the nearest handler up from the object the EventSystem's raycast hits where the finger
    /// went down, from Start through Move to End. After a pinch, the remaining finger is ignored until all are up.
    /// </summary>
    public class NativeInputController
    {
        /// <summary>
        /// Casts the BaseEventData back to the type SendDrag built, so ExecuteEvents can hand it to
        /// each drag handler on the target.
        /// </summary>
        private static readonly ExecuteEvents.EventFunction<IDragGestureHandler> DragFunction =
            (handler, data) => handler.OnDrag((DragEventData)data);

        private static readonly ExecuteEvents.EventFunction<IZoomGestureHandler> ZoomFunction =
            (handler, data) => handler.OnZoom((ZoomEventData)data);

        /// <summary>
        /// Keyed by fingerId; an entry lives from the finger's Began frame through the frame in
        /// which it ends or is canceled.
        /// </summary>
        private readonly Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();
        private readonly List<RaycastResult> raycastResults = new List<RaycastResult>();

        private PointerEventData dragPointer;
        private GameObject dragTarget;
        private bool isDragging;

        private PointerEventData zoomFirst;
        private PointerEventData zoomSecond;
        private GameObject zoomTarget;
        private float zoomStartDistance;
        private bool isZooming;

        /// <summary>
        /// Cleared only when no finger is held, so the finger left after a pinch can neither drag
        /// nor start a new zoom.
        /// </summary>
        private bool waitForRelease;

        public NativeInputController(IUnityProvider unityProvider)
        {
            // Every update event of the provider drives HandleUpdate.
            unityProvider.UpdateEvent += HandleUpdate;
        }

        private void HandleUpdate()
        {
            int touchCount = Input.touchCount;
            List<PointerEventData> down = new List<PointerEventData>();
            List<int> released = new List<int>();

            for (int i = 0; i < touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                // Runs for released touches too, so a lifted finger's last position and delta are
                // recorded before its gesture is ended.
                PointerEventData pointer = UpdatePointer(touch);
                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    released.Add(touch.fingerId);
                }
                else
                {
                    down.Add(pointer);
                }
            }

            if (isZooming)
            {
                UpdateZoom(down);
            }
            else if (!waitForRelease && down.Count >= 2)
            {
                StartZoom(down[0], down[1]);
            }
            else if (!waitForRelease && touchCount == 1)
            {
                // With a single touch, down is empty only when that touch ended this frame, which
                // tells UpdateDrag to send End.
                UpdateDrag(Input.GetTouch(0), down.Count == 0);
            }
            else if (!waitForRelease && dragPointer != null && released.Contains(dragPointer.pointerId))
            {
                isDragging = false;
                SendDrag(GestureState.End, dragPointer);
                dragPointer = null;
            }

            // Removal comes after the branches because UpdateDrag and UpdateZoom still read the
            // pointers of fingers that ended this frame.
            foreach (int fingerId in released)
            {
                pointers.Remove(fingerId);
            }

            if (down.Count == 0)
            {
                waitForRelease = false;
                dragPointer = null;
                isDragging = false;
            }
        }

        private PointerEventData UpdatePointer(Touch touch)
        {
            PointerEventData pointer;
            // A finger with no entry (its Began frame was not seen) is treated as new, so its
            // delta stays zero for that frame.
            if (touch.phase == TouchPhase.Began || !pointers.TryGetValue(touch.fingerId, out pointer))
            {
                pointer = new PointerEventData(EventSystem.current);
                pointer.pointerId = touch.fingerId;
                pointer.position = touch.position;
                pointer.pressPosition = touch.position;
                // The press raycast is taken once; it decides the gesture target for the whole
                // gesture.
                pointer.pointerPressRaycast = Raycast(pointer);
                pointer.pointerCurrentRaycast = pointer.pointerPressRaycast;
                pointers[touch.fingerId] = pointer;
                return pointer;
            }

            pointer.delta = touch.position - pointer.position;
            pointer.position = touch.position;
            return pointer;
        }

        private RaycastResult Raycast(PointerEventData pointer)
        {
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem == null)
            {
                return new RaycastResult();
            }

            eventSystem.RaycastAll(pointer, raycastResults);
            // Takes the first hit; with no EventSystem or no hit the result has no gameObject, so
            // no handler is found and the sends below are skipped.
            return raycastResults.Count > 0 ? raycastResults[0] : new RaycastResult();
        }

        #region Drag

        private void UpdateDrag(Touch touch, bool isReleased)
        {
            PointerEventData pointer = pointers[touch.fingerId];

            if (touch.phase == TouchPhase.Began)
            {
                dragPointer = pointer;
                dragTarget = ExecuteEvents.GetEventHandler<IDragGestureHandler>(pointer.pointerPressRaycast.gameObject);
                isDragging = false;
                SendDrag(GestureState.Start, pointer);
            }

            // A finger whose drag did not start here gets no events.
            if (pointer != dragPointer)
            {
                return;
            }

            if (isReleased)
            {
                isDragging = false;
                SendDrag(GestureState.End, pointer);
            }
            else if (!isDragging)
            {
                float threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 0f;
                // Move needs both distance from the press point and motion this frame; with a
                // threshold of 10, a press at (100,100) reaching (106,108) gives 36+64=100, which
                // meets 100 and starts the drag.
                if ((pointer.position - pointer.pressPosition).sqrMagnitude >= threshold * threshold && pointer.IsPointerMoving())
                {
                    isDragging = true;
                    SendDrag(GestureState.Move, pointer);
                }
            }
            else if (isDragging && pointer.IsPointerMoving())
            {
                SendDrag(GestureState.Move, pointer);
            }
        }

        private void SendDrag(GestureState state, PointerEventData pointer)
        {
            if (dragTarget == null)
            {
                return;
            }

            Vector2 localDelta = LocalDelta(dragTarget, pointer);
            ExecuteEvents.Execute(dragTarget, new DragEventData(EventSystem.current, state, pointer, localDelta), DragFunction);
        }

        /// <summary>
        /// The finger's last move in the space a UI object is placed in (its parent rectangle, seen through its
        /// canvas's camera); other objects get it in screen pixels.
        /// </summary>
        private static Vector2 LocalDelta(GameObject target, PointerEventData pointer)
        {
            // Both endpoints of the move are mapped into the parent, the space the target's own
            // position lives in.
            RectTransform parent = target.transform.parent as RectTransform;
            Canvas canvas = target.GetComponentInParent<Canvas>();
            if (!(target.transform is RectTransform) || parent == null || canvas == null)
            {
                return pointer.delta;
            }

            canvas = canvas.rootCanvas;
            // An overlay canvas maps screen points without a camera.
            Camera camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            Vector2 from, to;
            // The previous screen point is rebuilt as position minus delta, so the result is the
            // mapped difference of this frame's move.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, pointer.position - pointer.delta, camera, out from);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, pointer.position, camera, out to);
            return to - from;
        }

        #endregion

        #region Zoom

        private void StartZoom(PointerEventData first, PointerEventData second)
        {
            // The drag finger may be one of the pinch fingers; its drag is ended first so its
            // handler never sees a drag and a pinch at once.
            if (dragPointer != null)
            {
                isDragging = false;
                SendDrag(GestureState.End, dragPointer);
            }
            dragPointer = null;

            zoomFirst = first;
            zoomSecond = second;
            // The first finger's handler wins; the second finger's is used only when the first
            // finger hit none.
            zoomTarget = ExecuteEvents.GetEventHandler<IZoomGestureHandler>(first.pointerPressRaycast.gameObject)
                ?? ExecuteEvents.GetEventHandler<IZoomGestureHandler>(second.pointerPressRaycast.gameObject);
            zoomStartDistance = Vector2.Distance(first.position, second.position);
            isZooming = true;
            waitForRelease = true;

            SendZoom(GestureState.Start);
        }

        private void UpdateZoom(List<PointerEventData> down)
        {
            // Contains compares the pointer objects, so a finger that lifted, or whose pointer was
            // replaced by a new press, ends the zoom; a third finger changes nothing.
            if (!down.Contains(zoomFirst) || !down.Contains(zoomSecond))
            {
                isZooming = false;
                SendZoom(GestureState.End);
            }
            else if (zoomFirst.IsPointerMoving() || zoomSecond.IsPointerMoving())
            {
                SendZoom(GestureState.Move);
            }
        }

        private void SendZoom(GestureState state)
        {
            if (zoomTarget == null)
            {
                return;
            }

            float distance = Vector2.Distance(zoomFirst.position, zoomSecond.position);
            // Fingers 200 pixels apart at the start and 300 now give 1.5; a start distance of 0
            // (both on one pixel) gives 1 instead of dividing by zero.
            float zoomFactor = zoomStartDistance > 0f ? distance / zoomStartDistance : 1f;
            ExecuteEvents.Execute(zoomTarget, new ZoomEventData(EventSystem.current, state, zoomFactor, zoomFirst, zoomSecond), ZoomFunction);
        }

        #endregion
    }
}
