using UnityEngine;

namespace Lorsavo.MagicLens.Experience.Settings
{
    /// <summary>
    /// The window of the tracker alignment layer; the tracking configuration window opens from it.
    /// </summary>
    public class TrackerAlignmentWindow : WindowBehaviour
    {
        [SerializeField]
        private TrackingConfigWindow trackingConfigWindow;

        public bool IsOpenTrackingConfigWindow
        {
            get { return trackingConfigWindow != null && trackingConfigWindow.IsOpen; }
        }
    }
}
