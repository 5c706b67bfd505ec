namespace Lorsavo.MagicLens.Experience.ObjectFader
{
    /// <summary>
    /// The state of a <see cref="Fader"/> or a layer transition. The files spell each state several ways; spellings
    /// of the same state share a value.
    /// </summary>
    public enum FadeState
    {
        /// <summary>At rest at value 0 (the end of a fade-out).</summary>
        FadedOut = 0,
        FADED_OUT = FadedOut,
        IDLE_OUT = FadedOut,
        Pause = FadedOut,
        Out = FadedOut,
        FadeOut = FadedOut,
        OUT = FadedOut,
        Closed = FadedOut,
        HIDDEN = FadedOut,

        /// <summary>Running towards value 1.</summary>
        FadingIn = 1,
        FADING_IN = FadingIn,

        /// <summary>At rest at value 1 (the end of a fade-in).</summary>
        FadedIn = 2,
        FADED_IN = FadedIn,
        IDLE_IN = FadedIn,
        Visible = FadedIn,
        In = FadedIn,
        FadeIn = FadedIn,
        NONE = FadedIn,

        /// <summary>Running towards value 0.</summary>
        FadingOut = 3,
        FADING_OUT = FadingOut,
        HIDING = FadingOut,

        /// <summary>Not set by the fader itself (only tested by BasicLerpCameraController).</summary>
        Idle = 4,

        /// <summary>Set at a value chosen by a gesture before fading in from there.</summary>
        CUSTOMIN = 5,

        /// <summary>Set at a value chosen by a gesture before fading out from there.</summary>
        CUSTOMOUT = 6
    }
}
