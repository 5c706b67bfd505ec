using System;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// Receives the operating system's low-memory warning, sent to this behaviour's object as the message
    /// "ReceivedMemoryWarning", and raises <see cref="LowMemoryEvent"/>.
    /// </summary>
    public class LowMemoryWarningReceiverBehaviour : MonoBehaviour
    {
        public static event EventHandler LowMemoryEvent;

        public void ReceivedMemoryWarning(string message)
        {
            EventHandler handler = LowMemoryEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
