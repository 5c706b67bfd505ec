/*
 * Base component for transitions that tracks a fade state: it starts at FadedOut, TransitionStart
 * moves it to FadingIn or FadingOut, and TransitionEnd moves it to FadedIn or FadedOut. Subclasses
 * override the hooks, call the base versions and supply UpdateTransition for the per-frame work.
 */
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.ObjectFader;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
    public abstract class BaseMonoBehaviourTransition : MonoBehaviourWithLogger, IMLLayerTransition
    {
		#region Fields

		private FadeState transitionState = FadeState.FadedOut;

		#endregion

		#region Constructors

		protected BaseMonoBehaviourTransition()
		{
		}

		#endregion

		#region Public members

		/// <summary>
		/// Read-only; only the start and end hooks change it.
		/// </summary>
		public FadeState TransitionState
		{
			get { return transitionState; }
		}

		public virtual void TransitionStart(bool isFadingIn)
		{
			if (isFadingIn)
			{
				transitionState = FadeState.FadingIn;
			}
			else
			{
				transitionState = FadeState.FadingOut;
			}
		}

		public virtual void TransitionEnd(bool isFadingIn)
		{
			if (isFadingIn)
			{
				transitionState = FadeState.FadedIn;
			}
			else
			{
				transitionState = FadeState.FadedOut;
			}
		}

        public abstract void UpdateTransition(float normalizedTime, bool isFadingIn);

        #endregion
    }
}
