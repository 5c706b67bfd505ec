using System.Collections.Generic;

namespace Lorsavo.MagicLens.MLC
{
    public class SlideshowPageItemVideo : SlideshowPageItemLoadable
    {
        public SlideshowPageItemVideo()
        {
            Bookmarks = new List<float>();
        }

        /// <summary>
        /// Whether the video starts again at its end.
        /// </summary>
        public bool Loop { get; set; }

        /// <summary>
        /// Times in the video, in seconds, offered as bookmarks.
        /// </summary>
        public List<float> Bookmarks { get; private set; }
    }
}
