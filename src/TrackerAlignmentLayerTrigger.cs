/*
 * Opens the tracker alignment layer whenever the trackable dataset window raises its show event.
 * It injects the layer stack manager, acquires the layer on first use and reuses it, then passes
 * the selected tracker type, target and dataset file to the alignment window before showing the
 * layer.
 */
using UnityEngine;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Tracker;
using Lorsavo.MagicLens.MLC;
using Lorsavo.MagicLens.Experience.Settings;

public class TrackerAlignmentLayerTrigger : MonoBehaviour
{
    [SerializeField]
    private TrackableDatasetWindow trackableWindow;

    [Inject]
    protected LayerStackManager layerStackManager;

    private TrackerAlignmentLayer layer;

    public void Awake()
    {
        // Injection has to finish before the handler can run, since the handler uses
        // layerStackManager.
        IoCContainer.Instance.BuildUp(this);

        trackableWindow.ShowAlignmentLayerEvent += HandleShowAlignmentLayerEvent;
    }

    void HandleShowAlignmentLayerEvent (object sender, TrackableDatasetWindow.TrackerDataSetArgs e)
    {
        // Acquired once and kept, so later events reuse the same layer.
        if (layer == null)
        {
            layer = layerStackManager.AcquireLayer<TrackerAlignmentLayer>();
        }

        layer.settingsBehaviour.trackerAlignmentWindow.SetDataset(e.selectedTrackerType, e.targetId, e.targetName, e.selectedDatasetFile);

        layer.Show();
    }
}
