/*
 * Receives both drag and zoom gestures on one object: a zoom logs the object's name, and a drag
 * logs the local delta of that drag step.
 */
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine.EventSystems;

public class DragZoomTest : MonoBehaviourWithLogger, IDragGestureHandler, IZoomGestureHandler {
    #region IZoomGestureHandler implementation

    public void OnZoom (ZoomEventData eventData) {
        Log.Debug("Zoom: " + gameObject.name);
    }

    #endregion

    #region IDragGestureHandler implementation
    public void OnDrag (DragEventData eventData) {
        Log.Debug("OnDrag: " + eventData.LocalDelta);
    }
    #endregion
}
