/*
 * Maps each app entity to a controller of the matching type, resolved from the IoC container
 * singleton through the private Create helper, so the container builds the controller and supplies
 * its constructor services. The entity passed in is not used to build the controller. The one
 * exception is view points, whose runtime type picks the controller class. Linking the controller
 * to its entity is left to the caller; InitializeControllerVisitor does this by assigning each
 * result to the entity's controller property.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.MLC.Browser;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;
using Lorsavo.MagicLens.MLC.Localization;
using Lorsavo.MagicLens.MLC.Session;
using Lorsavo.MagicLens.MLC.Settings;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Creates a new controller per entity; the IoC container constructs it with the services its constructor takes.
    /// </summary>
    public class DefaultControllerFactory : IControllerFactory
    {
        /// <summary>
        /// Class-scoped logger, used here to report view points whose type has no controller.
        /// </summary>
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        public MagicLensAppController CreateMagicLensAppController(MagicLensApp magicLensApp)
        {
            return Create<MagicLensAppController>();
        }

        public MainMenuSceneController CreateMainMenuSceneController(MainMenuScene mainMenuScene)
        {
            return Create<MainMenuSceneController>();
        }

        public TreeRendererController CreateTreeRendererController(TreeRenderer treeRenderer)
        {
            return Create<TreeRendererController>();
        }

        public GridMenuRendererController CreateGridMenuRendererController(GridMenuRenderer gridMenuRenderer)
        {
            return Create<GridMenuRendererController>();
        }

        public ARSceneController CreateARSceneController(ARScene scene)
        {
            return Create<ARSceneController>();
        }

        public VRSceneController CreateVRSceneController(VRScene scene)
        {
            return Create<VRSceneController>();
        }

        public ViewController CreateViewController(View view)
        {
            return Create<ViewController>();
        }

        public ModelController CreateModelController(Model model)
        {
            return Create<ModelController>();
        }

        /// <summary>
        /// A <see cref="FocusPointController"/> for a focus point, a <see cref="PanoPointController"/> for a pano point.
        /// </summary>
        public IViewPointController CreateViewPointController(IViewPoint viewPoint)
        {
            // The is-checks run in order, so a subclass of FocusPoint takes this branch. Any type
            // matching neither check is logged and yields null, which InitializeControllerVisitor
            // stores as the view point's controller.
            if (viewPoint is FocusPoint)
            {
                return Create<FocusPointController>();
            }

            if (viewPoint is PanoPoint)
            {
                return Create<PanoPointController>();
            }

            // A null viewPoint matches neither is-check, so it reaches this line and GetType
            // throws a NullReferenceException before anything is logged.
            Log.ErrorFormat("No view point controller for view point type {0}", viewPoint.GetType().Name);
            return null;
        }

        public FileBrowserController CreateFileBrowserController(FileBrowser fileBrowser)
        {
            return Create<FileBrowserController>();
        }

        public SlideshowController CreateSlideshowController(Slideshow slideshow)
        {
            return Create<SlideshowController>();
        }

        public LanguageSelectorPopupController CreateLanguageSelectorController(LanguageSelectorPopup languageSelectorPopup)
        {
            return Create<LanguageSelectorPopupController>();
        }

        public MeetingNotesController CreateMeetingNotesController(MeetingNotes meetingNotes)
        {
            return Create<MeetingNotesController>();
        }

        public SettingsScreenController CreateSettingsScreenController(SettingsScreen settingsScreen)
        {
            return Create<SettingsScreenController>();
        }

        /// <summary>
        /// Every public factory method except the view point fallback returns through here, so how
        /// controllers are obtained from the container singleton is decided in this one call.
        /// </summary>
        private static T Create<T>() where T : class
        {
            return IoCContainer.Instance.Resolve<T>();
        }
    }
}
