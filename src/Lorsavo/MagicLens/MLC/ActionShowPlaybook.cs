/*
 * Shows a graph in a grid menu renderer, with both named by a single constructor parameter of the
 * form "rendererId:graphId", looked up in the app's renderer and graph collections.
 */
using System;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionShowPlaybook : IExecutable
    {
        
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();
        private MagicLensApp magicLensApp;
        private string graphRendererId;
        private string graphId;

        public ActionShowPlaybook(MagicLensApp magicLensApp, string actionParameter)
        {
            this.magicLensApp = magicLensApp;
            
            // Splits at the first colon: "menu:main" gives renderer "menu" and graph "main". With
            // no colon, or a colon in first position, both ids stay null.
            var separatorIndex = actionParameter.IndexOf(':');
            if (separatorIndex > 0)
            {
                graphRendererId = actionParameter.Substring(0, separatorIndex);
                graphId = actionParameter.Substring(separatorIndex + 1);
            }
        }

        public void Execute()
        {
            // A renderer that isn't a GridMenuRenderer becomes null through the as cast and is
            // reported the same way as a missing one.
            var gridMenuRenderer = magicLensApp.GraphRenderers[graphRendererId] as GridMenuRenderer;
            var graph = magicLensApp.Graphs[graphId];

            if (gridMenuRenderer == null)
            {
                Log.Error("Can not find a graph-renderer with the id: " + graphRendererId);
                return;
            }
            if (graph == null)
            {
                Log.Error("Can not find a graph with the id: " + graphId);
                return;
            }
            gridMenuRenderer.Show(graph);
        }
    }
}
