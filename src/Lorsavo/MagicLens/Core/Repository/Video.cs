namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// A video resource: a video player plays it from its file.
    /// </summary>
    public class Video
    {
        public Video(string resourceId, string path)
        {
            ResourceId = resourceId;
            Path = path;
        }

        public string ResourceId { get; private set; }

        /// <summary>
        /// The local path of the video file, usable as a video player's url.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// A video holds no engine object, so there is nothing to free.
        /// </summary>
        public static void Destroy(Video video)
        {
        }
    }
}
