using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.Core.InputController
{
    /// <summary>
    /// Reacts to a tap on its object (a press and release on it without dragging): calls <see cref="OnTap"/>, then
    /// raises <see cref="OnTapEvent"/>.
    /// </summary>
    public class TapBehaviour : MonoBehaviourWithLogger, IPointerClickHandler
    {
        private readonly UnityEvent<PointerEventData> onTapEvent = new UnityEvent<PointerEventData>();

        public UnityEvent<PointerEventData> OnTapEvent
        {
            get { return onTapEvent; }
        }

        public virtual void OnTap(PointerEventData eventData)
        {
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!IsTap(eventData))
            {
                return;
            }

            OnTap(eventData);
            onTapEvent.Invoke(eventData);
        }

        /// <summary>
        /// A click is a tap when the finger stayed within the drag threshold.
        /// </summary>
        protected virtual bool IsTap(PointerEventData eventData)
        {
            float threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 0f;
            return (eventData.position - eventData.pressPosition).sqrMagnitude < threshold * threshold;
        }
    }
}
