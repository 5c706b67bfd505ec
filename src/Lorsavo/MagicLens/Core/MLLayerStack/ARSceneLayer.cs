using Lorsavo.MagicLens.MLC;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
    /// <summary>
    /// The layer of an AR scene: a scene layer over an <see cref="ARSceneBehaviour"/>.
    /// </summary>
    public class ARSceneLayer : SceneLayer
    {
    }
}
