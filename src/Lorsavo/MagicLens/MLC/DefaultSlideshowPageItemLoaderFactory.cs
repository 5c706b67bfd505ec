/*
 * Creates image and video loaders for slideshow page items. Each call returns a fresh loader
 * sharing the single resource manager given at construction. The item argument is not passed to
 * the loader; DefaultModelFactory assigns the result to the item's Loader.
 */
using Lorsavo.MagicLens.Core.Repository;

namespace Lorsavo.MagicLens.MLC
{
    public class DefaultSlideshowPageItemLoaderFactory : ISlideshowPageItemLoaderFactory
    {
        private readonly IResourceManager resourceManager;

        public DefaultSlideshowPageItemLoaderFactory(IResourceManager resourceManager)
        {
            this.resourceManager = resourceManager;
        }

        public SlideshowPageItemImageLoader CreateImageLoader(SlideshowPageItemImage imageItem)
        {
            return new SlideshowPageItemImageLoader(resourceManager);
        }

        public SlideshowPageItemVideoLoader CreateVideoLoader(SlideshowPageItemVideo videoItem)
        {
            return new SlideshowPageItemVideoLoader(resourceManager);
        }
    }
}
