using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Moment at which a model is loaded, from start-up up to its own show. Integer values follow
    /// declaration order.
    /// </summary>
    public enum ModelLoadLevel
    {
        /// <summary>
        /// Initial 3D model load.
        /// </summary>
        StartUp,

        /// <summary>
        /// Load model after scene has been shown.
        /// </summary>
        SceneShow,

        /// <summary>
        /// Load model after a target has been found.
        /// </summary>
        TargetFound,

        /// <summary>
        /// Load model after the parent view has been shown.
        /// </summary>
        ViewShow,

        /// <summary>
        /// Load model after this model has been shown.
        /// </summary>
        ModelShow
    }
}
