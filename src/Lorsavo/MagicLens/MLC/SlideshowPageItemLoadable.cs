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

        /// <summary>
        /// Set by the model factory when it creates the item (ISlideshowPageItemLoaderFactory.CreateImageLoader /
        /// CreateVideoLoader), so the item can load before it is built.
        /// </summary>
        public ISlideshowPageItemLoader Loader { get; set; }

        /// <summary>
        /// The builder of the item's built object, set when the builder is created (ISlideshowBuilderFactory).
        /// </summary>
        public ISlideshowPageItemBuilder Builder { get; set; }
    }
}
