using System;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    public class ApplicationPauseEventArgs : EventArgs
    {
        public ApplicationPauseEventArgs(bool isPaused)
        {
            IsPaused = isPaused;
        }

        /// <summary>
        /// True when the application goes to the background, false when it comes back.
        /// </summary>
        public bool IsPaused { get; private set; }
    }
}
