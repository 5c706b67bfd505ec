/*
 * A breadcrumb path entry pairing a fixed label with an optional callback; InvokeAction passes the
 * item itself to that callback and does nothing when none was given.
 */
using System;

namespace Lorsavo.MagicLens.MLC
{
    public class HeaderItem
    {
        private Action<HeaderItem> itemAction;

        public HeaderItem(string label, Action<HeaderItem> itemAction)
        {
            this.Label = label;
            this.itemAction = itemAction;
        }

        public string Label { get; private set; }

        public void InvokeAction()
        {
            if (this.itemAction != null)
            {
                this.itemAction.Invoke(this);
            }
        }
    }
}
