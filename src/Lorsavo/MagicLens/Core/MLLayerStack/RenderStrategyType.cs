/*
 * Names the three kinds of render strategy that can be chosen.
 */
namespace Lorsavo.MagicLens.Core.MLLayerStack
{
	public enum RenderStrategyType
	{
		StaticBackground,
		StaticBlurBackground,
		SimpleForward,
	}
}
