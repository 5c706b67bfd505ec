using System;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.UnityUtils;

namespace Lorsavo.MagicLens.Core.Tracker
{
    /// <summary>
    /// Scene component that brings up the tracker for the app's tracking configuration.
    /// </summary>
    public class TrackerManager : MonoBehaviourWithLogger
    {
        [Inject]
        protected ITracker tracker;

        public event EventHandler TrackerInitializedEvent;

        /// <summary>
        /// Initializes the tracker with the given tracking configuration and starts tracking unless
        /// <paramref name="startPaused"/> is set; raises TrackerInitializedEvent when done.
        /// </summary>
        public void InitializeTracker(string trackingConfigId, bool startPaused)
        {
            IoCContainer.Instance.BuildUp(this);

            MetaTracker metaTracker = (MetaTracker)tracker;
            metaTracker.Initialize(trackingConfigId);

            if (startPaused)
            {
                metaTracker.PauseTracking();
            }
            else
            {
                metaTracker.StartTracking();
            }

            OnTrackerInitialized();
        }

        private void OnTrackerInitialized()
        {
            EventHandler handler = TrackerInitializedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
