// Stand-in for the AR camera and tracking SDK behind MetaTracker: headless, its camera frame is a blank texture;
// a target is found, moved or lost only when the host says so (FindTarget, LoseTarget), and reported as such.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Tracker
{
    public class TrackingDevice
    {
        private const int FrameWidth = 640;
        private const int FrameHeight = 480;
        private const float FieldOfView = 60f;

        private readonly Dictionary<string, TrackerTargetUpdateArgs> foundTargets = new Dictionary<string, TrackerTargetUpdateArgs>();

        /// <summary>
        /// Raised with the camera pose in target space whenever the host finds or moves a target.
        /// </summary>
        public event EventHandler<TrackerTargetUpdateArgs> TargetUpdateEvent;

        /// <summary>
        /// Raised with the target's last pose when the host loses a found target.
        /// </summary>
        public event EventHandler<TrackerTargetUpdateArgs> TargetLostEvent;

        public string TrackingConfigId { get; private set; }

        public Texture2D CameraFrame { get; private set; }

        public Matrix4x4 ProjectionMatrix
        {
            get { return Matrix4x4.Perspective(FieldOfView, (float)FrameWidth / FrameHeight, 0.05f, 1000f); }
        }

        public void Open(string trackingConfigId)
        {
            TrackingConfigId = trackingConfigId;
            if (CameraFrame == null)
            {
                CameraFrame = new Texture2D(FrameWidth, FrameHeight);
            }
        }

        /// <summary>
        /// The targets in view, each with its last camera pose.
        /// </summary>
        public IEnumerable<TrackerTargetUpdateArgs> FoundTargets
        {
            get { return foundTargets.Values; }
        }

        public bool IsTargetFound(string targetName)
        {
            return foundTargets.ContainsKey(targetName);
        }

        /// <summary>
        /// Host input: the target is in view, the camera at the given pose in target space.
        /// </summary>
        public void FindTarget(string targetName, Vector3 cameraPosition, Quaternion cameraRotation)
        {
            TrackerTargetUpdateArgs pose = new TrackerTargetUpdateArgs(targetName, true, cameraPosition, cameraRotation);
            foundTargets[targetName] = pose;

            EventHandler<TrackerTargetUpdateArgs> handler = TargetUpdateEvent;
            if (handler != null)
            {
                handler(this, pose);
            }
        }

        /// <summary>
        /// Host input: the target is out of view.
        /// </summary>
        public void LoseTarget(string targetName)
        {
            TrackerTargetUpdateArgs pose;
            if (!foundTargets.TryGetValue(targetName, out pose))
            {
                return;
            }
            foundTargets.Remove(targetName);

            EventHandler<TrackerTargetUpdateArgs> handler = TargetLostEvent;
            if (handler != null)
            {
                handler(this, pose);
            }
        }
    }
}
