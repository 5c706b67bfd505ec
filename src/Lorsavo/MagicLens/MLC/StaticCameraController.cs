/*
 * A camera controller that is posed directly: SetPose assigns position and rotation together, then
 * calls OnCameraPose once.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC {

    public class StaticCameraController : CameraController {

        public StaticCameraController(): base() {
        }

        public void SetPose(Vector3 position, Quaternion rotation) {
            Position = position;
            Rotation = rotation;
            OnCameraPose();
        }


    }

}
