using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.Core.InputController
{
    /// <summary>
    /// A component that receives the one-finger drags that start on it or on its children.
    /// </summary>
    public interface IDragGestureHandler : IEventSystemHandler
    {
        void OnDrag(DragEventData eventData);
    }
}
