/*
 * Forwards the device's found and lost events only while the status is Tracking, and keeps in
 * reportedTargets what listeners were last told about each target. Initialize must run first: it
 * opens the device and publishes its projection, and StartTracking does nothing without it.
 * Pausing only changes the status, so device events during a pause are dropped and made up for on
 * the next start.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using UnityEngine;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.Core.Tracker
{
    /// <summary>
    /// The app's tracker: runs the tracking device with the configured tracking data and reports its camera
    /// projection and target poses (found, moved, lost) while tracking is not paused; resumed, it reports what
    /// changed meanwhile.
    /// </summary>
    public class MetaTracker : ITracker
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        /// <summary>
        /// Holds the last pose reported to listeners, per target name. Updates add or replace
        /// entries and lost events remove them, but only while tracking.
        /// </summary>
        private readonly Dictionary<string, TrackerTargetUpdateArgs> reportedTargets = new Dictionary<string, TrackerTargetUpdateArgs>();

        public event EventHandler<TrackerProjectionMatrixArgs> ProjectionMatrixEvent;

        public event EventHandler<TrackerTargetUpdateArgs> TargetUpdateEvent;

        public event EventHandler<TrackerTargetUpdateArgs> TargetLostEvent;

        public MetaTracker()
        {
            Device = new TrackingDevice();
            Device.TargetUpdateEvent += HandleDeviceTargetUpdate;
            Device.TargetLostEvent += HandleDeviceTargetLost;
            // A new tracker starts paused, so no target events reach listeners until StartTracking
            // runs after Initialize.
            TrackerStatus = TrackerStatus.Paused;
        }

        public TrackingDevice Device { get; private set; }

        public bool IsInitialized
        {
            // Device.Open sets TrackingConfigId, so this is true only after Initialize has run
            // with a non-null id.
            get { return Device.TrackingConfigId != null; }
        }

        public TrackerStatus TrackerStatus { get; private set; }

        public Matrix4x4? ProjectionMatrix { get; private set; }

        public Texture CameraFrameTexture
        {
            get { return Device.CameraFrame; }
        }

        public Vector2 FrameScale
        {
            get { return Vector2.one; }
        }

        public Vector2 FrameOffset
        {
            get { return Vector2.zero; }
        }

        public void Initialize(string trackingConfigId)
        {
            Log.Info("Initialize tracker with tracking config: " + trackingConfigId);
            Device.Open(trackingConfigId);

            ProjectionMatrix = Device.ProjectionMatrix;
            EventHandler<TrackerProjectionMatrixArgs> handler = ProjectionMatrixEvent;
            if (handler != null)
            {
                // The value just assigned comes from the device's non-nullable matrix, so Value is
                // always present here.
                handler(this, new TrackerProjectionMatrixArgs(ProjectionMatrix.Value));
            }
        }

        public void StartTracking()
        {
            if (!IsInitialized)
            {
                Log.Warn("StartTracking: the tracker is not initialized");
                return;
            }

            // The status is set before the catch-up loops because both handlers ignore calls
            // unless the status is Tracking.
            TrackerStatus = TrackerStatus.Tracking;
            Log.Info("Tracking started");

            // the device's state now: the targets lost while paused, then those in view
            foreach (TrackerTargetUpdateArgs reported in new List<TrackerTargetUpdateArgs>(reportedTargets.Values))
            {
                // The loop runs over a copied list because HandleDeviceTargetLost removes entries
                // from reportedTargets during it. A target that is still found keeps its entry and
                // is refreshed by the next loop.
                if (!Device.IsTargetFound(reported.TargetName))
                {
                    HandleDeviceTargetLost(Device, reported);
                }
            }
            // Every target the device currently sees is reported again, even if its pose did not
            // change during the pause.
            foreach (TrackerTargetUpdateArgs found in new List<TrackerTargetUpdateArgs>(Device.FoundTargets))
            {
                HandleDeviceTargetUpdate(Device, found);
            }
        }

        public void PauseTracking()
        {
            // reportedTargets is kept as it is, so the next StartTracking can compare it with the
            // device.
            TrackerStatus = TrackerStatus.Paused;
            Log.Info("Tracking paused");
        }

        public bool IsTargetFound(string targetId)
        {
            // A paused tracker reports no target as found, even when the device still sees it.
            return TrackerStatus == TrackerStatus.Tracking && Device.IsTargetFound(targetId);
        }

        public bool TryGetTargetLostImage(out Texture2D targetLostImage)
        {
            // the tracking device brings no target lost image of its own
            targetLostImage = null;
            return false;
        }

        private void HandleDeviceTargetUpdate(object sender, TrackerTargetUpdateArgs e)
        {
            if (TrackerStatus == TrackerStatus.Tracking)
            {
                reportedTargets[e.TargetName] = e;
                Report(TargetUpdateEvent, e);
            }
        }

        private void HandleDeviceTargetLost(object sender, TrackerTargetUpdateArgs e)
        {
            if (TrackerStatus == TrackerStatus.Tracking)
            {
                reportedTargets.Remove(e.TargetName);
                Report(TargetLostEvent, e);
            }
        }

        private void Report(EventHandler<TrackerTargetUpdateArgs> handler, TrackerTargetUpdateArgs e)
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
