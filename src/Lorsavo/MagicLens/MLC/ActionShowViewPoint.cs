/*
 * Runs as an action that shows a view point, either one handed in directly or one resolved by id
 * from the app the first time it executes.
 */
using System;
using Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionShowViewPoint : IExecutable
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private MagicLensApp app;
        private String viewPointId;

        /// <summary>
        /// With this constructor app and viewPointId stay unset, so Execute relies entirely on the
        /// supplied view point.
        /// </summary>
        public ActionShowViewPoint(IViewPoint viewPoint)
        {
            ViewPoint = viewPoint;
        }

        public ActionShowViewPoint(MagicLensApp app, String viewPointId)
        {
            this.app = app;
            this.viewPointId = viewPointId;
        }

        public IViewPoint ViewPoint { get; private set; }

        public void Execute()
        {
            if (ViewPoint == null)
            {
                // A found view point is kept in ViewPoint and later executions skip the lookup; a
                // null result is not kept, so the next Execute looks it up again.
                ViewPoint = app.ViewPoints[viewPointId];
                if (ViewPoint == null)
                {
                    Log.Error("Could not show focuspoint with id: " + viewPointId);
                    return;
                }
            }

            ViewPoint.Show();
        }
    }
}
