/*
 * Starts disabled, and for each drag event passes the drag's pointer delta to the
 * inspector-assigned camera zoom's ZoomPan.
 */
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.MLC
{
    public class ZoomPanBehaviour : MonoBehaviourWithLogger,  IDragGestureHandler
	{
		#region Inspector references
		[SerializeField]
		private CameraZoomBehaviour cameraZoom;
		#endregion

		void Awake ()
		{
			enabled = false;	
		}

        public void OnDrag(DragEventData eventData)
        {
            cameraZoom.ZoomPan(eventData.PointerEvent.delta);
        }
    }
}
