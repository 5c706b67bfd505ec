/*
 * Carries the camera projection matrix sent with ProjectionMatrixEvent; it is fixed at
 * construction.
 */
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Tracker
{
    public class TrackerProjectionMatrixArgs : EventArgs
    {
        public TrackerProjectionMatrixArgs(Matrix4x4 projectionMatrix)
        {
            ProjectionMatrix = projectionMatrix;
        }

        public Matrix4x4 ProjectionMatrix { get; private set; }
    }
}
