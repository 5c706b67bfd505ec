/*
 * Layer transition that exposes a fade state and is driven by start, normalized-progress update
 * and end calls, each told whether it is fading in.
 */
using Lorsavo.MagicLens.Experience.ObjectFader;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
	public interface IMLLayerTransition
	{
		FadeState TransitionState { get; }

		void TransitionStart(bool isFadingIn);

		void UpdateTransition(float normalizedTime, bool isFadingIn);

		void TransitionEnd(bool isFadingIn);
	}
}
