/*
 * Lets a layer treat several transitions as one: start and end first update the container's own
 * fade state, then pass the same arguments to each child in list order, and updates go straight to
 * each child in the same order.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Experience.ObjectFader;

/// <summary>
/// Basic class implementation which has a list of ILayerTransitions, and executes all of them.
/// </summary>
namespace Lorsavo.MagicLens.Core.MLLayerStack
{
	public class ContainerTransition: BaseTransition
	{
        /// <summary>
        /// Public and editable by callers; an empty list leaves only the container's own fade state
        /// changing. Adding or removing entries from inside a child's hook would make the running
        /// foreach throw.
        /// </summary>
        public List<IMLLayerTransition> transitions = new List<IMLLayerTransition>();

        public ContainerTransition()
		{

		}

        public override void TransitionStart(bool isFadingIn)
        {
            base.TransitionStart(isFadingIn);

            foreach (IMLLayerTransition transition in transitions)
            {
                transition.TransitionStart(isFadingIn);
            }
        }

        public override void UpdateTransition(float normalizedTime, bool isFadingIn)
        {
            foreach (IMLLayerTransition transition in transitions)
            {
                transition.UpdateTransition(normalizedTime, isFadingIn);
            }
        }

        public override void TransitionEnd(bool isFadingIn)
        {
            base.TransitionEnd(isFadingIn);

            foreach (IMLLayerTransition transition in transitions)
            {
                transition.TransitionEnd(isFadingIn);
            }
        }
    }
}
