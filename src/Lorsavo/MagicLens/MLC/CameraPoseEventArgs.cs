/*
 * Event data holding a camera pose: a position and a rotation, both set by the constructor and
 * still writable through public setters.
 */
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class CameraPoseEventArgs : EventArgs
    {
        public CameraPoseEventArgs(Vector3 position, Quaternion rotation)
        {
            this.Position = position;
            this.Rotation = rotation;
        }

        public Vector3 Position { get; set; }

        public Quaternion Rotation { get; set; }
    }
}
