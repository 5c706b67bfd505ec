/*
 * Logs every zoom gesture on this object with its name, the frame number and the gesture state.
 */
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine.EventSystems;

public class ZoomTest : MonoBehaviourWithLogger, IZoomGestureHandler {
    #region IZoomGestureHandler implementation
    public void OnZoom (ZoomEventData eventData) {
        Log.Debug("OnZoom: " + gameObject.name + " frame: " + UnityEngine.Time.frameCount + " state: " + eventData.State);
    }

    #endregion
}
