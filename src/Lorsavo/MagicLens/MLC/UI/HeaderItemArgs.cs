/*
 * Event arguments carrying the header item that an event concerns.
 */
using System;

namespace Lorsavo.MagicLens.MLC.UI
{
    public class HeaderItemArgs : EventArgs
    {
        public HeaderItemArgs(HeaderItem headerItem)
        {
            this.HeaderItem = headerItem;
        }

        public HeaderItem HeaderItem { get; internal set; }
    }
}
