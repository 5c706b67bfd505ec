/*
 * Builds a PanoPoint from its config in two steps: Create makes the point and copies its settings,
 * then Link looks up the referenced model in the view and attaches it. Link reads panoPoint, so
 * Create must run first.
 */
namespace Lorsavo.MagicLens.MLC
{
	using Core.Logger;
	using DataFormat;
	using Session;

	public class PanoPointBuilder : IBuilder<IViewPoint>
	{
		private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

		private PanoPoint panoPoint;

		private MLCConfigV2PanoPoint config;

		private View view;
		private ISessionManager sessionManager;

		public PanoPointBuilder(MLCConfigV2PanoPoint config, View view, ISessionManager sessionManager)
		{
			this.config = config;
			this.view = view;
			this.sessionManager = sessionManager;
		}

		public IViewPoint Create()
		{
			panoPoint = new PanoPoint(config.Id, config.Name, view, sessionManager);
			panoPoint.HorizontalRange = config.HorizontalRange;
			panoPoint.StartRotation = config.StartRotation;

			// Without a model reference, the cylinder size and position come from the config; with
			// one, they keep their defaults.
			if (string.IsNullOrEmpty(config.ModelRef))
			{
				if (config.Radius <= 0f)
				{
					Log.Warn("pano point radius is less or equal zero! It will be set to 1.0");
					// The clamp is also written back to the config, so a radius of -2 becomes 1 in
					// both places.
					config.Radius = 1f;
				}

				if (config.Height <= 0f)
				{
					Log.Warn("pano point cylinder height is less or equal zero! It will be set to 1.0");
					config.Height = 1f;
				}

				panoPoint.Radius = config.Radius;
				panoPoint.Height = config.Height;

				panoPoint.Position = config.Pos;
			}

			return panoPoint;
		}

		public void Link(MagicLensApp app, LateBinding binding)
		{
			// A pano point doesn't necessarily have a model, so just return when none is referenced
			if (config.ModelRef == null)
			{
				return;
			}

			var model = panoPoint.View.Models[config.ModelRef];
			if (model == null)
			{
				// A missing model is logged and the point keeps a null Model.
				Log.ErrorFormat("Can not find the model: '{0}'. Model is not added to the focus-point: '{1}'", config.ModelRef, config.Id);
				return;
			}

			panoPoint.SetPanoramaModel(model);
		}

		public IViewPoint Instance
		{
			get { return panoPoint; }
		}


	}
}
