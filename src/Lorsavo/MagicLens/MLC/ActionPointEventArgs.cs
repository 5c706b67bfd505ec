/*
 * Event data carrying the ActionPoint an event concerns; its setter is internal to the assembly.
 */
using System;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionPointEventArgs : EventArgs
    {
        public ActionPointEventArgs(ActionPoint ap)
        {
            this.ActionPoint = ap;
        }

        public ActionPoint ActionPoint { get; internal set; }
    }
}
