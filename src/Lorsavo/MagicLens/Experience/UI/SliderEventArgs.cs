using System;

namespace Lorsavo.MagicLens.Experience.UI
{
    /// <summary>
    /// The value a <see cref="ProgressSlider"/> was moved to.
    /// </summary>
    public class SliderEventArgs : EventArgs
    {
        public SliderEventArgs(float value)
        {
            Value = value;
        }

        /// <summary>
        /// The progress, 0..1.
        /// </summary>
        public float Value { get; private set; }
    }
}
