/*
 * Creates one builder for each slideshow page, row or item and links pages, image items and video
 * items back to the builder made for them. Page and row builders get the factory itself, and video
 * builders get the video player factory passed to the constructor. Only CreateItemBuilder picks a
 * builder by the item's runtime type; the typed Create methods build one kind directly.
 */
using Lorsavo.MagicLens.Core.UI.VideoPlayer;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Creates the builders of slideshow pages, rows and items. A page's builder is also its controller, and a
    /// loadable item's builder becomes the item's <see cref="SlideshowPageItemLoadable.Builder"/>.
    /// </summary>
    public class DefaultSlideshowBuilderFactory : ISlideshowBuilderFactory
    {
        private readonly IVideoPlayerFactory videoPlayerFactory;

        public DefaultSlideshowBuilderFactory(IVideoPlayerFactory videoPlayerFactory)
        {
            this.videoPlayerFactory = videoPlayerFactory;
        }

        public ISlideshowPageBuilder CreatePageBuilder(SlideshowPage page)
        {
            SlideshowPageBuilder builder = new SlideshowPageBuilder(page, this);
            page.Controller = builder;
            return builder;
        }

        public ISlideshowPageRowBuilder CreateRowBuilder(SlideshowPageRow row)
        {
            return new SlideshowPageRowBuilder(row, this);
        }

        public ISlideshowPageItemBuilder CreateItemBuilder(SlideshowPageItem item)
        {
            // Image and video items are tested first; anything else is cast to
            // SlideshowPageItemText without a check, so only those three item kinds are expected
            // here.
            if (item is SlideshowPageItemImage)
            {
                return CreateImageBuilder((SlideshowPageItemImage)item);
            }
            if (item is SlideshowPageItemVideo)
            {
                return CreateVideoBuilder((SlideshowPageItemVideo)item);
            }
            return CreateTextBuilder((SlideshowPageItemText)item);
        }

        public SlideshowPageItemImageBuilder CreateImageBuilder(SlideshowPageItemImage imageItem)
        {
            SlideshowPageItemImageBuilder builder = new SlideshowPageItemImageBuilder(imageItem);
            imageItem.Builder = builder;
            return builder;
        }

        public SlideshowPageItemVideoBuilder CreateVideoBuilder(SlideshowPageItemVideo videoItem)
        {
            // Only video builders need the player factory; the image and text builders are built
            // from the item alone.
            SlideshowPageItemVideoBuilder builder = new SlideshowPageItemVideoBuilder(videoItem, videoPlayerFactory);
            videoItem.Builder = builder;
            return builder;
        }

        public SlideshowPageItemTextBuilder CreateTextBuilder(SlideshowPageItemText textItem)
        {
            // Unlike the image and video builders, this one is not stored on the item, so a text
            // item's Builder is not set here.
            return new SlideshowPageItemTextBuilder(textItem);
        }
    }
}
