/*
 * Tints the assigned Graphic from StartColor to EndColor by normalized time, ignoring direction;
 * Color.Lerp clamps time to 0..1, so t = 0.5 gives the midpoint color.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
    public class GraphicColorTransition: BaseMonoBehaviourTransition
    {
		#region Fields

		[SerializeField]
		private Color StartColor;

		[SerializeField]
		private Color EndColor;

		[SerializeField]
		private Graphic graphic;

		#endregion

		#region Implement BaseTransition methods

		public override void UpdateTransition(float normalizedTime, bool isFadingIn)
		{
			graphic.color = Color.Lerp(StartColor, EndColor, normalizedTime);
		}

		#endregion
	}
}
