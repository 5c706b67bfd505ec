/*
 * Drives a LerpCameraController from the transition's progress; start and end only update the
 * inherited fade state.
 */
using Lorsavo.MagicLens.MLC;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
	public class CameraControllerTransition: BaseMonoBehaviourTransition
	{
        #region Fields

		private LerpCameraController lerpCameraController;

		#endregion

        #region Constructors

        public CameraControllerTransition()
		{
		}

		#endregion

		#region Public members

		public void SetLerpCameraController(LerpCameraController controller)
        {
			lerpCameraController = controller;
        }

		public override void UpdateTransition(float normalizedTime, bool isFadingIn)
		{
			// SetLerpCameraController must be called before updates run; until then each update
			// logs a warning and moves nothing.
			if (lerpCameraController == null)
			{
				Log.Warn("There is no LerpCameraController set in CameraControllerTransition!");
				return;
			}

			lerpCameraController.UpdateLerp(normalizedTime, isFadingIn);
		}

		#endregion
	}
}
