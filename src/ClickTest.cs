/*
 * Logs the object's name and the current frame number whenever a tap reaches it.
 */
using Lorsavo.MagicLens.Core.InputController;
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickTest : TapBehaviour {
    public override void OnTap(PointerEventData eventData) {
        Log.Debug("OnTap: " + gameObject.name + " frame: " + Time.frameCount);
    }
}
