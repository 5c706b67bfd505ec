namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// An item of a slideshow page row: a text, an image or a video.
    /// </summary>
    public abstract class SlideshowPageItem
    {
    }
}
