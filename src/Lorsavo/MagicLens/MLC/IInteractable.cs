using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Defines an entity as being interactable.
    /// </summary>
    public interface IInteractable
    {
        /// <summary>
        /// Notifies the entity that it can react to user input.
        /// </summary>
        void StartInteraction();

        /// <summary>
        /// Notifies the entity that it shouldn't react to user input.
        /// </summary>
        /// <remarks>Overridden method must reset any pending interactions.</remarks>
        void StopInteraction();

        /// <summary>
        /// Handle the normalized movement along the x and y axes of the currently performed input gesture by the inheriting entity.
        /// </summary>
        /// <param name="normalizedDelta">Normalized delta of the input movement. Upper left corner is (0, 0), lower right corner is (1, 1).</param>
        void ProcessDrag(Vector2 normalizedDelta);
    }
}
