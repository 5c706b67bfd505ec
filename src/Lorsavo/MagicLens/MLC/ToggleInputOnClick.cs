using System;
using Lorsavo.MagicLens.Core.InputController;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Reports a tap on its object (e.g. a slideshow's canvas) so the owner can toggle its header and footer.
    /// </summary>
    public class ToggleInputOnClick : TapBehaviour
    {
        public event EventHandler EventClicked;

        public override void OnTap(PointerEventData eventData)
        {
            EventHandler handler = EventClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
