namespace Lorsavo.MagicLens.MLC
{
	using Core.Logger;
	using Core.UnityUtils;
	using UnityEngine;

	/// <summary>
	/// Drives a free-look camera for a PanoPoint. Radius, height, range and rotation come from the
	/// point itself or from its model.
	/// </summary>
	public class PanoPointController : IViewPointController
	{
		private static readonly Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass();
		private FreeLookCameraController freeLookCameraController;
		private PanoPoint panoPoint;
		private SceneManager sceneManager;
		private ViewPointControllerHelper controllerHelper;
		private IUnityProvider unityProvider;

		private float rotation;
		private float radius;
		private float height;
		private Vector2 horizontalRange;

		public PanoPointController(SceneManager sceneManager, IUnityProvider unityProvider)
		{
			this.sceneManager = sceneManager;
			this.unityProvider = unityProvider;

			freeLookCameraController = new FreeLookCameraController(unityProvider);

			// A zero vertical range is set here; only the horizontal range is set later, per view.
			freeLookCameraController.VerticalRange = new Vector2(0, 0);
		}

		public void Initialize(IViewPoint viewPoint)
		{
			panoPoint = viewPoint as PanoPoint;
			if (panoPoint == null)
			{
				Log.ErrorFormat("PanoPointController expected IViewPoint type PanoPoint, got {0}", viewPoint.GetType().Name);
				return;
			}

			// when created programatically
			if (panoPoint.Model == null)
			{
				radius = panoPoint.Radius;
				rotation = panoPoint.StartRotation;
				height = panoPoint.Height;
				horizontalRange = panoPoint.HorizontalRange;
			}

			// Camera setup happens on view ready. A projection reset rebuilds the projection, so
			// the FOV and range must be applied again.
			controllerHelper = new ViewPointControllerHelper(sceneManager, viewPoint, panoPoint.Model);
			controllerHelper.ViewReadyEvent += HandleViewReady;
			controllerHelper.ResetProjectionMatrixEvent += HandleResetProjectionMatrix;
		}


		#region Implementation of IViewPointController

		/// <summary>
		/// Show the PanoPoint and all its objects it holds.
		/// </summary>
		public void Show()
		{
			controllerHelper.PrepareView();
		}

		/// <summary>
		/// Hides the PanoPoint and all its objects it holds.
		/// </summary>
		public void Hide()
		{
			controllerHelper.Hide();
		}

		public CameraController CameraController
		{
			get { return freeLookCameraController; }
		}

		#endregion

		private void ShowFocusPoint()
		{
			controllerHelper.Show();
		}

		private void SetPositionAndRotation(Vector3 position, float rotation)
		{
			// The rotation goes into the x component of the angle vector.
			freeLookCameraController.SetPositionAndRotation(position, new Vector3(1f, 0) * rotation);
		}

		/// <summary>
		/// Update the PanoPoint with the model, its bounds and attached IPanoroam component.
		/// If it isn't present, use the settings of the PanoPoint
		/// </summary>
		private void UpdateFromModel()
		{
			var unityModel = panoPoint.Model.UnityModel;

			var bounds = unityModel.ObjectBounds.Bounds;
			// Inactive children are searched too, and the first IPanorama found is used.
			var behaviours = unityModel.GameObject.GetComponentsInChildren<MonoBehaviour>(true);
			IPanorama panorama = null;
			foreach (var mb in behaviours)
			{
				panorama = mb as IPanorama;
				if (panorama != null)
				{
					break;
				}
			}

			if (panorama != null)
			{
				radius = panorama.Radius;
				height = panorama.Height;
				horizontalRange = panorama.HorizontalRange;
				rotation = panorama.Rotation;
			}
			else
			{
				// With no IPanorama, half the bounds width becomes the radius. For example, bounds
				// 4 wide and 2 high give radius 2 and height 2.
				radius = bounds.extents.x;
				height = bounds.size.y;
				horizontalRange = panoPoint.HorizontalRange;
				rotation = panoPoint.StartRotation;
			}

			SetPositionAndRotation(bounds.center, rotation);
			UpdateCameraFovAndRange(radius, height, horizontalRange);
		}

		private void UpdateCameraFovAndRange(float radius, float height, Vector2 horizontalRange)
		{
			// updated the fov related to the height/radius
			float fov = CalculateFieldOfView(radius, height);
			// The near plane scales with the radius. For example, radius 2 puts it at 0.2.
			freeLookCameraController.SetPerspective(fov, freeLookCameraController.AspectRatio, 0.1f * radius, freeLookCameraController.FarClipPlane);

			// the fov, half degrees too narrow, since we uses half of the range as reference to the both sides.
			var range = new Vector2(Mathf.Min(horizontalRange.x, horizontalRange.y), Mathf.Max(horizontalRange.x, horizontalRange.y));

			// again, only check for < 360f to determine if it has a range
			if (range.y - range.x < 360f)
			{
				// full horizontal fov, half degress is 0.5
				var halfDegreeCamAdjust = 0.5f * freeLookCameraController.HorizontalFieldOfView;

				// add a 5% margin, so basically 0.5 * 1.05 equals 0.525
				halfDegreeCamAdjust *= 1.05f;

				// now add the adjust to both sides
				range.x += halfDegreeCamAdjust;
				range.y -= halfDegreeCamAdjust;
			}

			// For example, range (-90, 90) with a 60° horizontal FOV gives an adjustment of 31.5,
			// so the result is (-58.5, 58.5).
			freeLookCameraController.HorizontalRange = range;
		}

		private float CalculateFieldOfView(float radius, float height)
		{
			// fov = 2·atan(h / 2r), so height 2 and radius 1 give 2·atan(1) = 90°. The builder
			// keeps both values above zero on the config path.
			var verticalFov = 2f * Mathf.Atan(0.5f * (height / radius));
			return verticalFov * Mathf.Rad2Deg;
		}

		private void HandleViewReady(object sender, System.EventArgs e)
		{
			controllerHelper.Show();

			if (panoPoint.Model == null)
			{
				SetPositionAndRotation(panoPoint.Position, panoPoint.StartRotation);
				UpdateCameraFovAndRange(radius, height, horizontalRange);
			}
			else
			{
				UpdateFromModel();
			}
		}

		private void HandleResetProjectionMatrix(object sender, VRSceneController.ResetProjectionMatrixEventArgs e)
		{
			// Uses the first camera in the event, so Cameras must not be empty.
			freeLookCameraController.InitializeProjectionFromCamera(e.Cameras[0], Matrix4x4.identity);
			UpdateCameraFovAndRange(radius, height, horizontalRange);
		}
	}
}
