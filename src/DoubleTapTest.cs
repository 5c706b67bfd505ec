/*
 * Logs the name and frame for each tap that the multi-tap base class reports on this object.
 */
using Lorsavo.MagicLens.Core.InputController;
using UnityEngine;
using UnityEngine.EventSystems;

public class DoubleTapTest : MultiTapBehaviour {
    public override void OnTap (PointerEventData eventData) {
        Log.Debug("OnTap: " + gameObject.name + " frame: " + Time.frameCount);
    }
}
