/*
 * Creates builders for slideshow pages, rows and items. Generic items get an interface-typed
 * builder, while image, video and text items each get their own typed builder.
 */
namespace Lorsavo.MagicLens.MLC
{
    public interface ISlideshowBuilderFactory
    {
        ISlideshowPageBuilder CreatePageBuilder(SlideshowPage page);

        ISlideshowPageRowBuilder CreateRowBuilder(SlideshowPageRow row);

        ISlideshowPageItemBuilder CreateItemBuilder(SlideshowPageItem item);

        SlideshowPageItemImageBuilder CreateImageBuilder(SlideshowPageItemImage imageItem);

        SlideshowPageItemVideoBuilder CreateVideoBuilder(SlideshowPageItemVideo videoItem);

        SlideshowPageItemTextBuilder CreateTextBuilder(SlideshowPageItemText textItem);
    }
}
