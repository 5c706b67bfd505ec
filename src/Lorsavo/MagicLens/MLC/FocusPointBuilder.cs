using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.MLC.DataFormat;
using Lorsavo.MagicLens.MLC.Session;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Class represents the Builder for ViewPoint2 with type ViewPoint.Focus.
    /// </summary>
    public class FocusPointBuilder : IBuilder<IViewPoint>
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private FocusPoint focusPoint;

        private MLCConfigV2Focuspoint config;

        private View view;

        private ISessionManager sessionManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="FocusPointBuilder"/> class.
        /// </summary>
        /// <param name="config">MLC V2 configuration data.</param>
        /// <param name="view">Scene root object.</param>
        /// <param name="sessionManager">The session manager.</param>
        public FocusPointBuilder(MLCConfigV2Focuspoint config, View view, ISessionManager sessionManager)
        {
            this.config = config;
            this.view = view;
            this.sessionManager = sessionManager;
        }

        /// <summary>
        /// Creates the focus point instance using the configuration.
        /// </summary>
        public IViewPoint Create()
        {
            // Every focus point starts as a position focus; Link may later switch it to a model.
            // Create must run before Link, which reads focusPoint.
            focusPoint = new FocusPoint(config.Id, config.Name, view, sessionManager);
            focusPoint.SetFocusToPosition(config.Pos, config.Rot);
            focusPoint.ScreenCoverage = config.ScreenCoverage;
            focusPoint.ScreenDistance = config.ScreenDistance;
            focusPoint.HorizontalRange = config.HorizontalRange;
            focusPoint.VerticalRange = config.VerticalRange;
            return focusPoint;
        }

        /// <summary>
        /// Links the dependencies using the late binding.
        /// The presentation has already been built, however, some of the objects
        /// have dependency on the objects which weren't created yet, so the dependency
        /// cannot be satisfied. For example, regions belong to the view, but the view must exist first,
        /// so that regions can be created and added to the instance of the view.
        /// Examples: FocusPoint without a reference to a specific model, hotspot without a linked app.
        /// </summary>
        /// <param name="app">The application.</param>
        /// <param name="binding">Late binding information.</param>
        public void Link(MagicLensApp app, LateBinding binding)
        {
            // Without a model reference the focus point stays on the configured position and
            // rotation.
            if (config.ModelRef == null)
            {
                return;
            }

            // A null result leaves the position focus from Create in place, so a bad reference
            // still yields a usable focus point.
            var model = focusPoint.View.Models[config.ModelRef];
            if (model == null)
            {
                Log.ErrorFormat("Can not find the model: '{0}'. Model is not added to the focus-point: '{1}'", config.ModelRef, config.Id);
                return;
            }

            // Coverage is only checked on the model path, where it divides the view plane in the
            // distance calculation; zero would make that distance infinite. The fallback 0.6 makes
            // the model fill 60% of the view.
            if (focusPoint.ScreenCoverage <= 0)
            {
                Log.ErrorFormat("Screen coverage for the focus-point '{0}' should be greater than zero.", config.Id);
                focusPoint.ScreenCoverage = 0.6f;
            } 

            // Switched last, so every failed check above returns with the focus point still a
            // position focus.
            focusPoint.SetFocusToModel(model);
        }

        /// <summary>
        /// Gets the instance of the built object.
        /// </summary>
        /// <value>
        /// The instance of the built object.
        /// </value>
        public IViewPoint Instance
        {
            get { return focusPoint; }
        }
    }
}
