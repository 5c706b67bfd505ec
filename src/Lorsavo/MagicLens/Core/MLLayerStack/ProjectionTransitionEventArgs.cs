using System;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
    /// <summary>
    /// The transform a <see cref="ProjectionTransition"/> applies in clip space at its current step.
    /// </summary>
    public class ProjectionTransitionEventArgs : EventArgs
    {
        public Matrix4x4 TRSMatrix { get; set; }
    }
}
