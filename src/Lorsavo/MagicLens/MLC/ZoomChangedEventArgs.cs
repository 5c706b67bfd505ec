using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class ZoomChangedEventArgs : EventArgs
    {
        public ZoomChangedEventArgs()
        {
            this.TRSMatrix = Matrix4x4.identity;
        }

        /// <summary>
        /// The zoom as a matrix to apply in front of the projection matrix.
        /// </summary>
        public Matrix4x4 TRSMatrix { get; set; }
    }
}
