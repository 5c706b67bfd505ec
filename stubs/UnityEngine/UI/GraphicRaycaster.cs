// Stand-in for the Unity engine (UnityEngine.UI.GraphicRaycaster): the raycaster of a canvas.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
    }
}
