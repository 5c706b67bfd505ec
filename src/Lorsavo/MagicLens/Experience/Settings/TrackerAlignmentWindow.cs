using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.Experience.Settings
{
    /// <summary>
    /// The window of the tracker alignment layer: it names the data set being aligned; the tracking configuration
    /// window opens from it.
    /// </summary>
    public class TrackerAlignmentWindow : WindowBehaviour
    {
        [SerializeField]
        private TrackingConfigWindow trackingConfigWindow;

        [SerializeField]
        private Text datasetLabel;

        public bool IsOpenTrackingConfigWindow
        {
            get { return trackingConfigWindow != null && trackingConfigWindow.IsOpen; }
        }

        /// <summary>
        /// Sets the data set to align: the tracker type, the target (id and name) and the data set file.
        /// </summary>
        public void SetDataset(string trackerType, string targetId, string targetName, string datasetFile)
        {
            datasetLabel.text = string.Format("{0} ({1}: {2}, {3})", targetName, targetId, trackerType, datasetFile);
        }
    }
}
