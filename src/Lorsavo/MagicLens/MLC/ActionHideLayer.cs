/*
 * Executable that pops the layer stack of the given LayerStackManager each time it runs, removing
 * the top layer.
 */
namespace Lorsavo.MagicLens.MLC
{
    public class ActionHideLayer : IExecutable
    {
        private LayerStackManager layerStackManager;

        public ActionHideLayer(LayerStackManager layerStackManager)
        {
            this.layerStackManager = layerStackManager;
        }

        public void Execute()
        {
            layerStackManager.LayerStack.Pop();
        }
    }
}
