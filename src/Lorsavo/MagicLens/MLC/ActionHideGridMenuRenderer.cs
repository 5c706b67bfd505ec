/*
 * Executable wrapper around a grid menu renderer fixed at construction. Execute only calls Hide on
 * it, so hiding the menu can be stored, queued or triggered like any other IExecutable.
 */
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.MLC.Graphs;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;

namespace Lorsavo.MagicLens.MLC
{ 
    public class ActionHideGridMenuRenderer : IExecutable
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();
        private readonly GridMenuRenderer gridMenuRenderer;

        public ActionHideGridMenuRenderer(GridMenuRenderer gridMenuRenderer)
        {
            this.gridMenuRenderer = gridMenuRenderer;
        }

        public void Execute()
        {
            gridMenuRenderer.Hide();
        }
    }
}
