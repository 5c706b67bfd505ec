using System;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// The screen's orientation and resolution after a change.
    /// </summary>
    public class ScreenEventArgs : EventArgs
    {
        public ScreenEventArgs(ScreenOrientation orientation, Vector2 resolution)
        {
            Orientation = orientation;
            Resolution = resolution;
        }

        public ScreenOrientation Orientation { get; private set; }

        /// <summary>
        /// Width and height in pixels.
        /// </summary>
        public Vector2 Resolution { get; private set; }
    }
}
