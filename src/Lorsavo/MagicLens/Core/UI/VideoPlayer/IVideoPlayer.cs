using System;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UI.VideoPlayer
{
    /// <summary>
    /// A video that can be played, paused, stopped and sought; times are in seconds.
    /// </summary>
    public interface IVideoPlayer
    {
        /// <summary>
        /// Raised when the video reaches its end (also when it loops); the sender is the player.
        /// </summary>
        event EventHandler VideoPlayedToEndEvent;

        /// <summary>
        /// Raised when the video is prepared, starts, pauses or stops; the sender is the player.
        /// </summary>
        event EventHandler StatusChangedEvent;

        /// <summary>
        /// Length of the video, 0 until it is prepared.
        /// </summary>
        float Duration { get; }

        float Position { get; }

        bool IsPlaying { get; }

        bool IsLooping { get; }

        /// <summary>
        /// The current picture, null until the video is prepared.
        /// </summary>
        Texture Texture { get; }

        void Play();

        void Pause();

        void Stop();

        void PlayOrPause();

        void SeekTo(float seconds);
    }
}
