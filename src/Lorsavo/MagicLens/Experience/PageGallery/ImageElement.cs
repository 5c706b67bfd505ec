namespace Lorsavo.MagicLens.Experience.PageGallery
{
    /// <summary>
    /// An image of a page config: the repository resource it shows.
    /// </summary>
    public class ImageElement
    {
        public string ResourceId;
    }
}
