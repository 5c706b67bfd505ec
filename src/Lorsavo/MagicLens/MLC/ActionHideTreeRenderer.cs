/*
 * Executable that calls Hide on the readonly TreeRenderer given at construction, so hiding the
 * tree can be run like any other action.
 */
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionHideTreeRenderer : IExecutable
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();
        private readonly TreeRenderer treeRenderer;


        public ActionHideTreeRenderer(TreeRenderer treeRenderer)
        {
            this.treeRenderer = treeRenderer;
        }

        public void Execute()
        {
            treeRenderer.Hide();
        }
    }
}
