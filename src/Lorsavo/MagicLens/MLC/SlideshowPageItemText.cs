/*
 * A slideshow item that shows a single text value.
 */
namespace Lorsavo.MagicLens.MLC
{
    public class SlideshowPageItemText : SlideshowPageItem
    {
        public string Value { get; set; }
    }
}
