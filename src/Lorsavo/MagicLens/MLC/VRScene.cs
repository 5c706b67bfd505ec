/*
 * Holds a VR scene's camera setup: its start position, look-at point, allowed horizontal and
 * vertical ranges and default view. It links the scene to a VRSceneController. VRController must
 * be set before Initialize, which initializes the base scene and then the controller with this
 * scene.
 */
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.MLC.Session;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class VRScene : Scene
    {
        private static readonly Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass();

        private VRSceneController vrSceneController;

        public VRScene(string id, MagicLensApp magicLensApp, ISessionManager sessionManager)
            : base(id, magicLensApp, sessionManager)
        {
        }

        public Vector3 CameraPosition { get; set; }
        public Vector3 CameraLookAt { get; set; }
        public Vector2 HorizontalRange { get; set; }
        public Vector2 VerticalRange { get; set; }
        public View DefaultView { get; set; }

        public VRSceneController VRController
        {
            get
            {
                return vrSceneController;
            }
            set
            {
                // The setter also fills the base Controller, so the base scene and this class use
                // the same controller object.
                vrSceneController = value;
                Controller = vrSceneController;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            VRController.Initialize(this);
        }

        public void Show(View view, bool pushToHistory = true)
        {
            Log.Info("Show scene with id: " + Id);

            this.vrSceneController.Show(view, pushToHistory);
        }
    }
}
