/*
 * Logs each drag gesture on this object with its name, frame number and gesture state, so drag
 * phases can be followed frame by frame.
 */
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine.EventSystems;

public class DragTest : MonoBehaviourWithLogger, IDragGestureHandler {
    #region IDragGestureHandler implementation

    public void OnDrag (DragEventData eventData) {
        Log.Debug("OnDrag: " + gameObject.name + " frame: " + UnityEngine.Time.frameCount + " state: " + eventData.State);
    }

    #endregion
}
