/*
 * Event data carrying an action name as a string; its setter is internal to the assembly.
 */
using System;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionSetEventArgs : EventArgs
    {
        public ActionSetEventArgs(string actionName)
        {
            ActionName = actionName;
        }

        public string ActionName { get; internal set; }
    }
}
