using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// This enum defines the different types of models, that can be used in a <see cref="ARScene"/>
    /// </summary>
    public enum ModelType
    {
        /// <summary>
        /// This type will draw a transparent model with its texture over the target's plane, based on the position of the back-camera.
        /// </summary>
        Virtual,

        /// <summary>
        /// This type will render the model visible during its normal rendering pipeline drawn in opaque.
        /// </summary>
        Real,

        /// <summary>
        /// This type will draw the model with its texture transparent over the target's plane, based on the position of the back-camera and overdrawn of its materials (only unlit and diffuse).
        /// </summary>
        RealOverDraw,

        /// <summary>
        /// This type will draw the model with the cubemap of the <see cref="ARScene"/> as its texture transparent over the target's plane, based on the position of the back-camera and overdrawn of its materials (only unlit and diffuse).
        /// </summary>
        Toon
    }
}
