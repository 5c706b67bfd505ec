using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.Core.InputController
{
    /// <summary>
    /// Reacts to a multi-tap (by default a double tap) on its object: a tap that is the tapCount-th in a row (a triple tap is one double tap).
    /// </summary>
    public class MultiTapBehaviour : TapBehaviour
    {
        [SerializeField]
        private int tapCount = 2;

        protected override bool IsTap(PointerEventData eventData)
        {
            return eventData.clickCount == tapCount && base.IsTap(eventData);
        }
    }
}
