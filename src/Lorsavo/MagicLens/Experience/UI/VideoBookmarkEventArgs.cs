using System;

namespace Lorsavo.MagicLens.Experience.UI
{
    /// <summary>
    /// A video bookmark that was chosen.
    /// </summary>
    public class VideoBookmarkEventArgs : EventArgs
    {
        public int BookmarkIndex { get; set; }

        /// <summary>
        /// The bookmark's time in seconds.
        /// </summary>
        public float Time { get; set; }

        /// <summary>
        /// The bookmark's time as a part (0..1) of the video's duration.
        /// </summary>
        public float NormalizedTime { get; set; }
    }
}
