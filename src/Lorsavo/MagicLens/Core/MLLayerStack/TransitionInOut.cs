/// <summary>
/// Transition that uses one ILayerTransition for fading in and another one for fading out.
/// </summary>
namespace Lorsavo.MagicLens.Core.MLLayerStack
{
    public class TransitionInOut: BaseTransition
	{
		private IMLLayerTransition transitionIn;
		private IMLLayerTransition transitionOut;
		private bool stickWithTransitionOutWhenFadedIn;

		/// <summary>
		/// Set from the stick flag when a fade-out starts and cleared when a fade-out ends; while
		/// it is set, updates go to transitionOut even when they report fading in.
		/// </summary>
		private bool useTransitionOut;

		public TransitionInOut(IMLLayerTransition transitionIn, IMLLayerTransition transitionOut, bool stickWithTransitionOutWhenFadedIn = false)
		{
			this.transitionIn = transitionIn;
			this.transitionOut = transitionOut;
			this.stickWithTransitionOutWhenFadedIn = stickWithTransitionOutWhenFadedIn;

			useTransitionOut = false;
		}

		public override void TransitionStart(bool isFadingIn)
		{
			base.TransitionStart(isFadingIn);

			if (isFadingIn)
			{
				transitionIn.TransitionStart(isFadingIn);
			}
			else
			{
				// With the stick flag, updates of a fade-in that begins before this fade-out has
				// ended keep going to transitionOut.
				useTransitionOut = stickWithTransitionOutWhenFadedIn;
				transitionOut.TransitionStart(isFadingIn);
			}
		}

        public override void TransitionEnd(bool isFadingIn)
		{
			if (isFadingIn)
			{
				transitionIn.TransitionEnd(isFadingIn);
			}
			else
			{
				useTransitionOut = false;
				transitionOut.TransitionEnd(isFadingIn);
			}

			// The own state changes after the child has ended, unlike TransitionStart, which sets
			// it before starting the child.
			base.TransitionEnd(isFadingIn);
		}

		public override void UpdateTransition(float normalizedTime, bool isFadingIn)
		{
			if (isFadingIn && !useTransitionOut)
			{
				transitionIn.UpdateTransition(normalizedTime, isFadingIn);
			}
			else
			{
				transitionOut.UpdateTransition(normalizedTime, isFadingIn);
			}
		}
	}
}
