// Stand-in for the Unity engine (UnityEngine.EventSystems.EventSystem, with its touch input module): while enabled
// and current, each Update turns the frame's touches (Input.touches) into pointer events as Unity's input module
// does: raycast, down/up/click (click only when released on the pressed handler), begin-drag/drag/end-drag past the
// drag threshold, bubbling up the parents to the first handler. Headless raycast: a touch hits the object the host
// named for that finger (EngineHost gestures), unless a CanvasGroup above it blocks raycasts.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Enabled systems form a static list whose first entry is current. Only that system turns
    /// touches into events, and it keeps one PointerEventData per finger across frames.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        [SerializeField] private int m_DragThreshold = 10;

        private readonly Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();
        private GameObject selected;

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            set
            {
                int index = systems.IndexOf(value);
                if (index > 0)
                {
                    systems.RemoveAt(index);
                    systems.Insert(0, value);
                }
                else if (index < 0)
                {
                    Debug.LogError("Failed setting EventSystem.current to unknown EventSystem " + value);
                }
            }
        }

        public int pixelDragThreshold
        {
            get { return m_DragThreshold; }
            set { m_DragThreshold = value; }
        }

        public GameObject currentSelectedGameObject
        {
            get { return selected; }
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, null);
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // Only stores the object, unlike Unity, which sends deselect to the old selection and
            // select to the new one; the pointer argument is ignored.
            this.selected = selected;
        }

        public bool IsPointerOverGameObject()
        {
            return IsPointerOverGameObject(-1);
        }

        public bool IsPointerOverGameObject(int pointerId)
        {
            PointerEventData pointer;
            return pointers.TryGetValue(pointerId, out pointer) && pointer.pointerEnter != null;
        }

        /// <summary>The hit for the pointer: the object the host's gesture aims that finger at, if it is active and
        /// no CanvasGroup above it blocks raycasts.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            GameObject target = EngineHost.TouchTarget(eventData.pointerId);
            if (target != null && target.activeInHierarchy && CanvasGroup.AllowsRaycast(target))
            {
                // Distance, index, depth and sortingOrder stay 0 here, where Unity's raycasters
                // fill them in.
                RaycastResult hit = new RaycastResult();
                hit.gameObject = target;
                hit.module = target.GetComponentInParent<BaseRaycaster>();
                if (hit.module == null && target.GetComponentInParent<Canvas>() == null)
                {
                    Camera camera = UIGeometry.SeeingCamera(target);
                    hit.module = camera == null ? null : camera.GetComponent<PhysicsRaycaster>();
                }
                hit.screenPosition = eventData.position;
                hit.worldPosition = target.transform.position;
                raycastResults.Add(hit);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        #region Input module

        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            List<RaycastResult> hits = new List<RaycastResult>();
            foreach (Touch touch in Input.touches)
            {
                PointerEventData pointer;
                if (!pointers.TryGetValue(touch.fingerId, out pointer))
                {
                    pointer = new PointerEventData(this);
                    pointer.pointerId = touch.fingerId;
                    pointers[touch.fingerId] = pointer;
                }
                bool pressed = touch.phase == TouchPhase.Began;
                bool released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
                pointer.Reset();
                pointer.delta = pressed ? Vector2.zero : touch.position - pointer.position;
                pointer.position = touch.position;
                pointer.button = PointerEventData.InputButton.Left;
                RaycastAll(pointer, hits);
                pointer.pointerCurrentRaycast = hits.Count > 0 ? hits[0] : new RaycastResult();
                ProcessPress(pointer, pressed, released);
                if (!released)
                {
                    // Unlike Unity's input module, no pointer enter or exit events are sent;
                    // pointerEnter is only assigned.
                    pointer.pointerEnter = pointer.pointerCurrentRaycast.gameObject;
                    ProcessDrag(pointer);
                }
            }
            GameObject scrollTarget;
            Vector2 scrollDelta;
            if (EngineHost.TakeScroll(out scrollTarget, out scrollDelta) && scrollTarget.activeInHierarchy)
            {
                PointerEventData scroll = new PointerEventData(this);
                scroll.position = EngineHost.ScreenPoint(scrollTarget);
                scroll.scrollDelta = scrollDelta;
                ExecuteEvents.ExecuteHierarchy(ExecuteEvents.GetEventHandler<IScrollHandler>(scrollTarget), scroll, ExecuteEvents.scrollHandler);
            }
        }

        private void ProcessPress(PointerEventData pointer, bool pressed, bool released)
        {
            GameObject currentOverGo = pointer.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                pointer.eligibleForClick = true;
                pointer.dragging = false;
                pointer.useDragThreshold = true;
                pointer.pressPosition = pointer.position;
                pointer.pointerPressRaycast = pointer.pointerCurrentRaycast;
                if (selected != null && selected != currentOverGo)
                {
                    SetSelectedGameObject(null, pointer);
                }
                pointer.pointerEnter = currentOverGo;
                GameObject newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, pointer, ExecuteEvents.pointerDownHandler)
                    ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                float time = Time.unscaledTime;
                if (newPressed == pointer.lastPress && time - pointer.clickTime < 0.3f)
                {
                    pointer.clickCount++;
                }
                else
                {
                    pointer.clickCount = 1;
                }
                pointer.pointerPress = newPressed;
                pointer.rawPointerPress = currentOverGo;
                pointer.clickTime = time;
                // Unity also sends initializePotentialDrag to this handler at press; this stub
                // does not.
                pointer.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
            }
            if (released)
            {
                ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                if (pointer.pointerPress == clickHandler && pointer.eligibleForClick)
                {
                    ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerClickHandler);
                }
                pointer.eligibleForClick = false;
                pointer.pointerPress = null;
                pointer.rawPointerPress = null;
                // Unity sends a drop event up from the object under the finger before ending the
                // drag; this stub sends none.
                if (pointer.pointerDrag != null && pointer.dragging)
                {
                    ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.endDragHandler);
                }
                pointer.dragging = false;
                pointer.pointerDrag = null;
                pointer.pointerEnter = null;
            }
        }

        private void ProcessDrag(PointerEventData pointer)
        {
            if (!pointer.IsPointerMoving() || pointer.pointerDrag == null)
            {
                return;
            }
            if (!pointer.dragging && (!pointer.useDragThreshold
                || (pointer.pressPosition - pointer.position).sqrMagnitude >= m_DragThreshold * m_DragThreshold))
            {
                ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.beginDragHandler);
                pointer.dragging = true;
            }
            if (pointer.dragging)
            {
                if (pointer.pointerPress != pointer.pointerDrag)
                {
                    ExecuteEvents.Execute(pointer.pointerPress, pointer, ExecuteEvents.pointerUpHandler);
                    pointer.eligibleForClick = false;
                    pointer.pointerPress = null;
                    pointer.rawPointerPress = null;
                }
                ExecuteEvents.Execute(pointer.pointerDrag, pointer, ExecuteEvents.dragHandler);
            }
        }

        #endregion
    }
}
