/*
 * Event data wrapping one DragEventData from the input controller, fixed at construction since its
 * setter is private.
 */
using System;
using Lorsavo.MagicLens.Core.InputController;

namespace Lorsavo.MagicLens.MLC
{
    public class DragEventArgs : EventArgs
    {
        public DragEventArgs(DragEventData dragEventData)
        {
            this.DragEventData = dragEventData;
        }

        public DragEventData DragEventData { get; private set; }
    }
}
