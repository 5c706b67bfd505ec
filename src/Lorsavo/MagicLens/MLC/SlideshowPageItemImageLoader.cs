using Lorsavo.MagicLens.Core.Repository;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Loads the sprite of a slideshow image.
    /// </summary>
    public class SlideshowPageItemImageLoader : SlideshowPageItemLoader<Sprite>
    {
        public SlideshowPageItemImageLoader(IResourceManager resourceManager)
            : base(resourceManager.GetResourceLoader<Sprite>())
        {
        }
    }
}
