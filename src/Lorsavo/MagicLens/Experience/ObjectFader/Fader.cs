using System;
using System.Collections;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;

namespace Lorsavo.MagicLens.Experience.ObjectFader
{
    /// <summary>
    /// A timer on the frame loop: FadeIn moves the value from where it is to 1, FadeOut to 0, at the speed of
    /// a full run in the given duration, shaped by the curve when one is given. Every frame of a run raises
    /// FadeInEvent or FadeOutEvent with state FadingIn/FadingOut; the last frame carries the rest state at the
    /// value it reached (also when the value was already there), then the run's callback is called. The rest
    /// states are FadedOut at 0 and FadedIn at 1, unless SetFaderValue named them the other way round (FadedIn
    /// at 0 or FadedOut at 1): then a fade-in ends FadedOut and a fade-out ends FadedIn.
    /// </summary>
    public class Fader
    {
        #region Fields

        private readonly AnimationCurve curve;
        private readonly Func<IEnumerator, Coroutine> startCoroutine;
        private readonly Action<Coroutine> stopCoroutine;

        private float progress;
        private Coroutine running;
        private int runCount;
        private bool restStatesSwapped;

        #endregion

        #region Create

        private Fader(AnimationCurve curve, Func<IEnumerator, Coroutine> startCoroutine, Action<Coroutine> stopCoroutine)
        {
            this.curve = curve;
            this.startCoroutine = startCoroutine;
            this.stopCoroutine = stopCoroutine;
            FadeState = FadeState.FadedOut;
        }

        public static Fader Create(IUnityProvider unityProvider)
        {
            return Create(null, unityProvider);
        }

        public static Fader Create(AnimationCurve curve, IUnityProvider unityProvider)
        {
            return new Fader(curve, unityProvider.StartCoroutine, unityProvider.StopCoroutine);
        }

        public static Fader Create(MonoBehaviour behaviour)
        {
            return Create(null, behaviour);
        }

        public static Fader Create(AnimationCurve curve, MonoBehaviour behaviour)
        {
            return new Fader(curve, behaviour.StartCoroutine, behaviour.StopCoroutine);
        }

        #endregion

        #region Properties and events

        public event EventHandler<FadeEventArgs> FadeInEvent;

        public event EventHandler<FadeEventArgs> FadeOutEvent;

        public FadeState FadeState { get; private set; }

        /// <summary>
        /// The progress of the fade (0 faded out, 1 faded in), through the curve when the fader has one.
        /// </summary>
        public float FadeValue
        {
            get { return curve != null ? curve.Evaluate(progress) : progress; }
        }

        #endregion

        #region Control

        /// <summary>
        /// Stops a running fade and sets the state; the value becomes 1 for the faded-in state, 0 for the
        /// faded-out one, and stays otherwise.
        /// </summary>
        public void SetFaderValue(FadeState state)
        {
            SetFaderValue(state, state == FadeState.FadedIn ? 1f : state == FadeState.FadedOut ? 0f : progress);
        }

        /// <summary>
        /// Stops a running fade and sets state and value (0..1) without raising events; a rest state names
        /// the end it is set at.
        /// </summary>
        public void SetFaderValue(FadeState state, float value)
        {
            Stop();
            FadeState = state;
            progress = Mathf.Clamp01(value);
            if (state == FadeState.FadedIn || state == FadeState.FadedOut)
            {
                restStatesSwapped = state == FadeState.FadedIn ? progress == 0f : progress == 1f;
            }
        }

        /// <summary>A fade in over one second.</summary>
        public void FadeIn()
        {
            FadeIn(1f);
        }

        public void FadeIn(float duration)
        {
            FadeIn(duration, null);
        }

        public void FadeIn(float duration, Action onDone)
        {
            Run(true, duration, onDone);
        }

        /// <summary>A fade out over one second.</summary>
        public void FadeOut()
        {
            FadeOut(1f);
        }

        public void FadeOut(float duration)
        {
            FadeOut(duration, null);
        }

        public void FadeOut(float duration, Action onDone)
        {
            Run(false, duration, onDone);
        }

        #endregion

        #region Run

        private void Run(bool fadeIn, float duration, Action onDone)
        {
            Stop();
            FadeState = fadeIn ? FadeState.FadingIn : FadeState.FadingOut;
            running = startCoroutine(Fade(++runCount, fadeIn, duration, onDone));
        }

        private void Stop()
        {
            runCount++;
            if (running != null)
            {
                stopCoroutine(running);
                running = null;
            }
        }

        private IEnumerator Fade(int run, bool fadeIn, float duration, Action onDone)
        {
            float target = fadeIn ? 1f : 0f;
            bool done = false;

            while (!done)
            {
                yield return null;

                if (run != runCount)
                {
                    yield break;
                }

                // the run ends on the frame nearest to its end: float steps do not add up to the distance exactly
                float step = duration > 0f ? Time.deltaTime / duration : 1f;
                progress = Math.Abs(target - progress) <= 1.5f * step ? target : progress + Math.Sign(target - progress) * step;
                done = progress == target;
                if (done)
                {
                    FadeState = fadeIn != restStatesSwapped ? FadeState.FadedIn : FadeState.FadedOut;
                    running = null;
                }

                EventHandler<FadeEventArgs> handler = fadeIn ? FadeInEvent : FadeOutEvent;
                if (handler != null)
                {
                    handler(this, new FadeEventArgs(FadeState, FadeValue));
                }

                if (!done && run != runCount)
                {
                    yield break;
                }
            }

            if (onDone != null)
            {
                onDone();
            }
        }

        #endregion
    }
}
