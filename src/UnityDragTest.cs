/*
 * Logs the object's name on each drag reported through Unity's EventSystems IDragHandler.
 */
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine.EventSystems;

public class UnityDragTest : MonoBehaviourWithLogger, IDragHandler {
    #region IDragHandler implementation
    public void OnDrag (PointerEventData eventData) {
        Log.Debug("OnDrag: " + gameObject.name);
    }

    #endregion
}
