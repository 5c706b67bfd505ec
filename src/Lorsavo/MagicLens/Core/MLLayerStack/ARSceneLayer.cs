using Lorsavo.MagicLens.MLC;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
    /// <summary>
    /// The layer of an AR scene: a scene layer over an <see cref="ARSceneBehaviour"/>, whose header offers the
    /// tracker button.
    /// </summary>
    public class ARSceneLayer : SceneLayer
    {
        protected override void SetupHeaderController()
        {
            base.SetupHeaderController();
            headerController.ShowTrackerButton();
        }
    }
}
