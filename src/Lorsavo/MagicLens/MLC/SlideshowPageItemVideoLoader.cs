using Lorsavo.MagicLens.Core.Repository;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Loads the video resource (its local file) of a slideshow video.
    /// </summary>
    public class SlideshowPageItemVideoLoader : SlideshowPageItemLoader<Video>
    {
        public SlideshowPageItemVideoLoader(IResourceManager resourceManager)
            : base(resourceManager.GetResourceLoader<Video>())
        {
        }
    }
}
