using System;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Tracker
{
    /// <summary>
    /// The pose of a tracked target: the camera pose in target space when IsCameraPose is set,
    /// else the target pose in camera space.
    /// </summary>
    public class TrackerTargetUpdateArgs : EventArgs
    {
        public TrackerTargetUpdateArgs(string targetName, bool isCameraPose, Vector3 position, Quaternion rotation)
        {
            TargetName = targetName;
            IsCameraPose = isCameraPose;
            Position = position;
            Rotation = rotation;
        }

        public string TargetName { get; private set; }

        public bool IsCameraPose { get; private set; }

        public Vector3 Position { get; private set; }

        public Quaternion Rotation { get; private set; }
    }
}
