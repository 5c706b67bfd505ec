using System.Collections.Generic;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// A row of a slideshow page: items side by side.
    /// </summary>
    public class SlideshowPageRow
    {
        public SlideshowPageRow()
        {
            SlideshowItems = new List<SlideshowPageItem>();
        }

        public List<SlideshowPageItem> SlideshowItems { get; private set; }
    }
}
