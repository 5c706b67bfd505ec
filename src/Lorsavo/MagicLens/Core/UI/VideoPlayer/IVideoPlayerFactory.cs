using UnityEngine;

namespace Lorsavo.MagicLens.Core.UI.VideoPlayer
{
    /// <summary>
    /// Creates video players.
    /// </summary>
    public interface IVideoPlayerFactory
    {
        /// <summary>
        /// Creates a player on the given object for the video at url (a local path or http URL) and starts
        /// preparing it; it does not play until asked.
        /// </summary>
        IVideoPlayer CreateVideoPlayer(GameObject target, string url, bool loop);
    }
}
