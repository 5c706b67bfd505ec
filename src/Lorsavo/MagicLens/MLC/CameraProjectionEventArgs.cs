/*
 * Event data carrying one camera projection matrix, set by the constructor and still writable
 * through its public setter.
 */
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class CameraProjectionEventArgs : EventArgs
    {
        public CameraProjectionEventArgs(Matrix4x4 projectionMatrix)
        {
            this.ProjectionMatrix = projectionMatrix;
        }

        public Matrix4x4 ProjectionMatrix { get; set; }
    }
}
