/*
 * Runs as an action that finds a view point by id in the app when executed and hides it; if the
 * lookup yields null, it logs an error instead.
 */
using System;
using Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionHideViewPoint : IExecutable
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private MagicLensApp app;
        private String viewPointId;

        public ActionHideViewPoint(MagicLensApp app, String viewPointId)
        {
            this.app = app;
            this.viewPointId = viewPointId;
        }

        public void Execute()
        {
            // The lookup runs on every Execute rather than in the constructor, so a view point
            // registered after this action was built is still found.
            IViewPoint viewPoint = app.ViewPoints[viewPointId];
            if (viewPoint != null)
            {
                viewPoint.Hide();
            }
            else
            {
                Log.Error("Could not show focuspoint with id: " + viewPointId);
            }
        }
    }
}
