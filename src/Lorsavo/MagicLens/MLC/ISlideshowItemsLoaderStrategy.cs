namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// A strategy deciding which slideshow items SlideshowManager keeps loaded; it works through the events it
    /// subscribes to when created.
    /// </summary>
    public interface ISlideshowItemsLoaderStrategy
    {
    }
}
