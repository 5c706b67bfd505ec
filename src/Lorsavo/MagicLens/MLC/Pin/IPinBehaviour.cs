using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Pin
{
    /// <summary>
    /// SetPin supplies both the pin and the camera it is placed with. PinDragEvent is raised when
    /// the pin is dragged out of its slot.
    /// </summary>
    public interface IPinBehaviour
    {
        /// <summary>
        /// Gets the pin.
        /// </summary>
        Pin Pin { get; }

        /// <summary>
        /// Gets the game object of this pin.
        /// </summary>
        GameObject GameObject { get; }

        /// <summary>
        /// The drag event is invoked if the player has dragged the pin out of the slot.
        /// </summary>
        event EventHandler<PinDragEventArgs> PinDragEvent;

        /// <summary>
        /// Initializes the pin. (Sets its positions and rotation to the defined slot.)
        /// </summary>
        /// <param name="pointer">The pin to set.</param>
        /// <param name="camera">The camera to set.</param>
        void SetPin(Pin pointer, Camera camera);
    }
}
