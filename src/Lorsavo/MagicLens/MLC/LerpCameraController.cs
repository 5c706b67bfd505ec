/*
 * Base for controllers that blend from a start controller to an end controller, with subclasses
 * supplying UpdateLerp.
 */
using Lorsavo.MagicLens.Core.UnityUtils;
using UI = Lorsavo.MagicLens.Core.UI;

namespace Lorsavo.MagicLens.MLC {

    public abstract class LerpCameraController : CameraController {

        protected CameraController startController;

        protected CameraController endController;

        public abstract void UpdateLerp(float normalizedTime, bool fadeIn = true);

        public LerpCameraController(IUnityProvider unityProvider)  : base() {
        }

        public void SetCameraControllers(CameraController startController, CameraController endController) {
            // Projection settings come from the start controller only. Both controllers are stored
            // before UpdateLerp(0) runs, so a subclass that reads them there finds them set.
            NearClipPlane = startController.NearClipPlane;
            FarClipPlane = startController.FarClipPlane;
            FieldOfView = startController.FieldOfView;
            AspectRatio = startController.AspectRatio;

            this.startController = startController;
            this.endController = endController;

            UpdateLerp(0, true);
        }
    }
}
