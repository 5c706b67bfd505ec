using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.Core.InputController
{
    /// <summary>
    /// A component that receives the two-finger pinches and pans that start on it or on its children.
    /// </summary>
    public interface IZoomGestureHandler : IEventSystemHandler
    {
        void OnZoom(ZoomEventData eventData);
    }
}
