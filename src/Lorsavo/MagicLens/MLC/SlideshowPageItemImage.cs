/*
 * A loadable slideshow item whose asset is an image sprite.
 */
namespace Lorsavo.MagicLens.MLC
{
    public class SlideshowPageItemImage : SlideshowPageItemLoadable
    {
    }
}
