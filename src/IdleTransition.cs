/*
 * Keeps only the base fade-state bookkeeping; its updates change nothing visible.
 */
using Lorsavo.MagicLens.Core.MLLayerStack;

public class IdleTransition : BaseTransition
{
	public override void UpdateTransition(float normalizedTime, bool isFadingIn)
	{
		// NOP
	}
}
