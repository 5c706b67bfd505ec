/*
 * Executable that hides only the current level of a tree renderer layer by calling
 * HideCurrentLevel. The behaviour is readonly and fixed at construction.
 */
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.MLC.Graphs;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionHideTreeLevel : IExecutable
    {

        private readonly TreeRendererLayerBehaviour treeRendererBehaviour;

        public ActionHideTreeLevel(TreeRendererLayerBehaviour treeRendererBehaviour)
        {
            this.treeRendererBehaviour = treeRendererBehaviour;
        }

        public void Execute()
        {
            treeRendererBehaviour.HideCurrentLevel();
        }
    }
}
