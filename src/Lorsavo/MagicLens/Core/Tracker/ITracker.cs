using System;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Tracker
{
    /// <summary>
    /// The AR tracker: camera image, camera projection and the poses of the tracked targets.
    /// </summary>
    public interface ITracker
    {
        /// <summary>
        /// Raised when the camera projection is known or has changed.
        /// </summary>
        event EventHandler<TrackerProjectionMatrixArgs> ProjectionMatrixEvent;

        /// <summary>
        /// Raised when a tracked target has a new pose.
        /// </summary>
        event EventHandler<TrackerTargetUpdateArgs> TargetUpdateEvent;

        /// <summary>
        /// Raised when a tracked target is out of view (with its last pose).
        /// </summary>
        event EventHandler<TrackerTargetUpdateArgs> TargetLostEvent;

        TrackerStatus TrackerStatus { get; }

        /// <summary>
        /// The last known camera projection, null before the camera runs.
        /// </summary>
        Matrix4x4? ProjectionMatrix { get; }

        Texture CameraFrameTexture { get; }

        Vector2 FrameScale { get; }

        Vector2 FrameOffset { get; }

        void StartTracking();

        void PauseTracking();

        bool IsTargetFound(string targetId);

        /// <summary>
        /// Gives the tracker's own "target lost" image, if it has one.
        /// </summary>
        bool TryGetTargetLostImage(out Texture2D targetLostImage);
    }
}
