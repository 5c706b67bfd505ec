/*
 * Each time the window is enabled, the buttons of the last opening are destroyed and new ones are
 * built from the app as it is then. There is one button per target of every ARScene, cloned from a
 * template. Each button keeps its own argument set and raises ShowAlignmentLayerEvent with it when
 * clicked. Awake fills the injected setup, and it runs before the first OnEnable reads it.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.MLC;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.Experience.Settings
{
    /// <summary>
    /// The window that offers the tracker's targets (those of the app's AR scenes), a button each, named after the
    /// target; picking one raises ShowAlignmentLayerEvent with the scene's tracker, the target and the app's
    /// tracking data set.
    /// </summary>
    public class TrackableDatasetWindow : WindowBehaviour
    {
        /// <summary>
        /// One instance is made per button and captured by that button's click listener, so every
        /// click of a button hands on the same object; a handler that changes its fields changes
        /// what later clicks send.
        /// </summary>
        public class TrackerDataSetArgs : EventArgs
        {
            public string selectedTrackerType;
            public string targetId;
            public string targetName;
            public string selectedDatasetFile;
        }

        public event EventHandler<TrackerDataSetArgs> ShowAlignmentLayerEvent;

        [SerializeField]
        private Button targetButtonTemplate;

        [Inject]
        protected IMagicLensSetup magicLensSetup;

        /// <summary>
        /// Only the clones of the current opening, never the template, so OnEnable can destroy all
        /// of them before rebuilding.
        /// </summary>
        private readonly List<Button> targetButtons = new List<Button>();

        private void Awake()
        {
            // Fills the [Inject] fields, here magicLensSetup, which OnEnable needs.
            IoCContainer.Instance.BuildUp(this);
        }

        private void OnEnable()
        {
            foreach (Button button in targetButtons)
            {
                Destroy(button.gameObject);
            }
            targetButtons.Clear();

            MagicLensApp app = magicLensSetup.MagicLensApp;
            // With no app, the window stays empty, since the old buttons are already gone.
            if (app == null)
            {
                return;
            }

            foreach (MLC.Scene scene in app.Scenes)
            {
                // Scenes that are not ARScene have no targets and add no buttons.
                ARScene arScene = scene as ARScene;
                if (arScene == null)
                {
                    continue;
                }

                foreach (Target target in arScene.Targets)
                {
                    TrackerDataSetArgs args = new TrackerDataSetArgs();
                    args.selectedTrackerType = arScene.TrackerName;
                    args.targetId = target.Id;
                    args.targetName = target.Id;
                    args.selectedDatasetFile = app.TrackingConfigId;
                    AddTargetButton(args);
                }
            }
        }

        private void AddTargetButton(TrackerDataSetArgs args)
        {
            // The clone goes under the template's parent, so it sits in the same layout; it copies
            // the template's active state, hence the SetActive(true) below.
            Button button = Instantiate(targetButtonTemplate, targetButtonTemplate.transform.parent);
            button.name = args.targetName;
            button.gameObject.SetActive(true);
            button.GetComponentInChildren<Text>().text = args.targetName;
            button.onClick.AddListener(() => OnShowAlignmentLayer(args));
            targetButtons.Add(button);
        }

        private void OnShowAlignmentLayer(TrackerDataSetArgs args)
        {
            // Copied to a local so the null check and the call use the same delegate.
            EventHandler<TrackerDataSetArgs> handler = ShowAlignmentLayerEvent;
            if (handler != null)
            {
                handler(this, args);
            }
        }
    }
}
