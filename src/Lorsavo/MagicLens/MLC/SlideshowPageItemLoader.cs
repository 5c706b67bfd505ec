using System;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Loads the asset of a loadable slideshow item through a shared resource loader and holds it until
    /// <see cref="Unload"/>, which releases it.
    /// </summary>
    public abstract class SlideshowPageItemLoader<T> : ISlideshowPageItemLoader
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private readonly IResourceLoader<T> resourceLoader;
        private string resourceId;
        private int request;
        private bool loaded;

        protected SlideshowPageItemLoader(IResourceLoader<T> resourceLoader)
        {
            this.resourceLoader = resourceLoader;
        }

        /// <summary>
        /// The loaded asset, default until loaded.
        /// </summary>
        public T Asset { get; private set; }

        /// <summary>
        /// Loads the item's asset and calls back when it has loaded, unless it was unloaded meanwhile.
        /// </summary>
        public void Load(SlideshowPageItemLoadable loadableItem, Action<SlideshowPageItemLoadable> cbLoaded, int page)
        {
            Unload();
            string id = loadableItem.Src;
            int current = request;
            resourceId = id;
            resourceLoader.LoadResource(id)
                .Catch(e => Log.Error("Could not load slideshow item " + id + " of page " + page, e))
                .OnResolved(asset =>
                {
                    if (current == request)
                    {
                        Asset = asset;
                        loaded = true;
                        cbLoaded(loadableItem);
                    }
                });
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Unload()
        {
            if (resourceId != null)
            {
                resourceLoader.ReleaseResource(resourceId);
                resourceId = null;
            }
            request++;
            loaded = false;
            Asset = default(T);
        }
    }
}
