// Stand-in for the Unity engine (UnityEngine.UI.GraphicRaycaster): the raycaster of a canvas; its event camera is
// the canvas camera (none for an overlay canvas).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get { return UIGeometry.CanvasCamera(transform); }
        }
    }
}
