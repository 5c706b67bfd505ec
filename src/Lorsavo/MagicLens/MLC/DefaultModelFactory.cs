/*
 * Builds the app's entities from ids and parents, handing each the services it depends on. Scenes,
 * views, models, action points, slideshows and view point builders get the session manager; AR
 * targets get the tracker. Slideshow pages and image and video items get a builder or loader from
 * the matching sub-factory right after construction, so each entity leaves here with its helper
 * attached. View points are not built directly; the factory returns a builder chosen by the
 * config's runtime type.
 */
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Tracker;
using Lorsavo.MagicLens.MLC.DataFormat;
using Lorsavo.MagicLens.MLC.Session;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Creates the app's entities with the services they need.
    /// </summary>
    public class DefaultModelFactory : IModelFactory
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private ISessionManager sessionManager;
        private ITracker tracker;
        private ISlideshowBuilderFactory slideshowBuilderFactory;
        private ISlideshowPageItemLoaderFactory slideshowPageItemLoaderFactory;

        /// <summary>
        /// The four services are stored as given. A null slideshow builder factory or loader
        /// factory fails at the first page or item created; a null session manager or tracker is
        /// passed on to the entities unchecked.
        /// </summary>
        public DefaultModelFactory(ISessionManager sessionManager, ITracker tracker,
            ISlideshowBuilderFactory slideshowBuilderFactory, ISlideshowPageItemLoaderFactory slideshowPageItemLoaderFactory)
        {
            this.sessionManager = sessionManager;
            this.tracker = tracker;
            this.slideshowBuilderFactory = slideshowBuilderFactory;
            this.slideshowPageItemLoaderFactory = slideshowPageItemLoaderFactory;
        }

        public ViewMenu CreateMenu(string id)
        {
            return new ViewMenu(id);
        }

        public ViewMenuActionEntry CreateUserMenuActionEntry(string label)
        {
            return new ViewMenuActionEntry(label);
        }

        public ViewMenuSubMenuEntry CreateUserMenuSubMenuEntry(string label)
        {
            return new ViewMenuSubMenuEntry(label);
        }

        public ActionPoint CreateActionPoint(string id)
        {
            return new ActionPoint(id, sessionManager);
        }

        public ARScene CreateARScene(string id, MagicLensApp magicLensApp)
        {
            return new ARScene(id, magicLensApp, sessionManager);
        }

        public VRScene CreateVRScene(string id, MagicLensApp magicLensApp)
        {
            return new VRScene(id, magicLensApp, sessionManager);
        }

        /// <summary>
        /// Creates the builder for the kind of view point the config describes (its runtime type).
        /// </summary>
        public IBuilder<IViewPoint> CreateViewPoint<T>(View view, T config)
        {
            // The as-casts give null for a null config or one of another type, so each branch runs
            // for its own config type only.
            MLCConfigV2Focuspoint focusPointConfig = config as MLCConfigV2Focuspoint;
            if (focusPointConfig != null)
            {
                return new FocusPointBuilder(focusPointConfig, view, sessionManager);
            }

            MLCConfigV2PanoPoint panoPointConfig = config as MLCConfigV2PanoPoint;
            if (panoPointConfig != null)
            {
                return new PanoPointBuilder(panoPointConfig, view, sessionManager);
            }

            // A null config is reported as "null" rather than through GetType, which would throw;
            // either way the method returns null as the builder.
            Log.ErrorFormat("No view point builder for config type {0}", config == null ? "null" : config.GetType().Name);
            return null;
        }

        public Model CreateModel(string id, View view)
        {
            return new Model(id, view, sessionManager);
        }

        public Slideshow CreateSlideshow(string id, string name, MagicLensApp magicLensApp)
        {
            return new Slideshow(id, name, magicLensApp, sessionManager);
        }

        public SlideshowPage CreateSlideshowPage(string id, Slideshow slideshow)
        {
            // The page is constructed before its builder because the builder factory receives the
            // page it will build.
            SlideshowPage page = new SlideshowPage(id);
            page.Builder = slideshowBuilderFactory.CreatePageBuilder(page);
            return page;
        }

        public SlideshowPageRow CreateSlideshowPageRow(SlideshowPage page)
        {
            return new SlideshowPageRow();
        }

        public SlideshowPageItemText CreateSlideshowPageItemText(SlideshowPageRow row)
        {
            return new SlideshowPageItemText();
        }

        public SlideshowPageItemImage CreateSlideshowPageItemImage(SlideshowPageRow row)
        {
            // The loader is attached right after construction; the loader factory receives the
            // item it is created for.
            SlideshowPageItemImage image = new SlideshowPageItemImage();
            image.Loader = slideshowPageItemLoaderFactory.CreateImageLoader(image);
            return image;
        }

        public SlideshowPageItemVideo CreateSlideshowPageItemVideo(SlideshowPageRow row)
        {
            // Same pattern as images: the item exists first, then its video loader is created for
            // it and attached.
            SlideshowPageItemVideo video = new SlideshowPageItemVideo();
            video.Loader = slideshowPageItemLoaderFactory.CreateVideoLoader(video);
            return video;
        }

        public Target CreateTarget(string id, ARScene scene)
        {
            // Targets are the one entity built here with the tracker instead of the session
            // manager.
            return new Target(id, scene, tracker);
        }

        public View CreateView(string id, string name, Scene scene)
        {
            return new View(id, name, scene, sessionManager);
        }
    }
}
