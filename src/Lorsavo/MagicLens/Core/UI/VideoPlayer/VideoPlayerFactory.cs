using UnityEngine;
using UnityEngine.Video;

namespace Lorsavo.MagicLens.Core.UI.VideoPlayer
{
    /// <summary>
    /// Creates players over the engine's <see cref="UnityEngine.Video.VideoPlayer"/>, decoding to a texture
    /// read through <see cref="IVideoPlayer.Texture"/>.
    /// </summary>
    public class VideoPlayerFactory : IVideoPlayerFactory
    {
        public IVideoPlayer CreateVideoPlayer(GameObject target, string url, bool loop)
        {
            var player = target.AddComponent<UnityEngine.Video.VideoPlayer>();
            player.playOnAwake = false;
            player.isLooping = loop;
            player.renderMode = VideoRenderMode.APIOnly;
            player.url = url;
            player.Prepare();

            return new UnityVideoPlayer(player);
        }
    }
}
