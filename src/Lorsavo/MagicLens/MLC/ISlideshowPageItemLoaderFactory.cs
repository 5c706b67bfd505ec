/*
 * Creates the typed loaders for image and video slideshow items.
 */
namespace Lorsavo.MagicLens.MLC
{
    public interface ISlideshowPageItemLoaderFactory
    {
        SlideshowPageItemImageLoader CreateImageLoader(SlideshowPageItemImage imageItem);

        SlideshowPageItemVideoLoader CreateVideoLoader(SlideshowPageItemVideo videoItem);
    }
}
