using System;

namespace Lorsavo.MagicLens.Experience.ObjectFader
{
    /// <summary>
    /// One step of a fade: the fader's value and state after the step.
    /// </summary>
    public class FadeEventArgs : EventArgs
    {
        public FadeEventArgs(FadeState fadeState, float fadeValue)
        {
            FadeState = fadeState;
            FadeValue = fadeValue;
        }

        public FadeState FadeState { get; private set; }

        public float FadeValue { get; private set; }
    }
}
