namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// A slideshow item whose asset (resource <see cref="Src"/>) is loaded by its <see cref="Loader"/> and shown
    /// by its <see cref="Builder"/> once loaded.
    /// </summary>
    public abstract class SlideshowPageItemLoadable : SlideshowPageItem
    {
        /// <summary>
        /// The repository id of the asset.
        /// </summary>
        public string Src { get; set; }

        public ISlideshowPageItemLoader Loader { get; set; }

        /// <summary>
        /// The builder of the item's built object, set when the item is built.
        /// </summary>
        public ISlideshowPageItemBuilder Builder { get; set; }
    }
}
