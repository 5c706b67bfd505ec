/*
 * Adapts an engine video player to IVideoPlayer by turning its callbacks into the two interface
 * events. The constructor hooks the engine's prepare, start and loop-point callbacks to the status
 * and end events, and its error callback to the log. Pause and Stop raise the status event
 * themselves right after calling the engine, while Play leaves it to the engine's started
 * callback.
 */
using System;
using Lorsavo.MagicLens.Core.Logger;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UI.VideoPlayer
{
    /// <summary>
    /// An <see cref="IVideoPlayer"/> over the engine's <see cref="UnityEngine.Video.VideoPlayer"/>.
    /// </summary>
    public class UnityVideoPlayer : IVideoPlayer
    {
        private static readonly Logger.ILogger Log = LoggerFactory.GetLoggerForClass();

        private readonly UnityEngine.Video.VideoPlayer player;

        public UnityVideoPlayer(UnityEngine.Video.VideoPlayer player)
        {
            this.player = player;
            player.prepareCompleted += source => OnStatusChanged();
            player.started += source => OnStatusChanged();
            player.loopPointReached += source => OnVideoPlayedToEnd();
            // Errors are only logged; no interface event reports them.
            player.errorReceived += (source, message) => Log.Error("Video " + source.url + ": " + message);
        }

        public event EventHandler VideoPlayedToEndEvent;

        public event EventHandler StatusChangedEvent;

        public float Duration
        {
            get { return (float)player.length; }
        }

        public float Position
        {
            get { return (float)player.time; }
        }

        public bool IsPlaying
        {
            get { return player.isPlaying; }
        }

        public bool IsLooping
        {
            get { return player.isLooping; }
        }

        public Texture Texture
        {
            get { return player.texture; }
        }

        public void Play()
        {
            // No status event is raised here; it arrives through the started callback once
            // playback begins.
            player.Play();
        }

        public void Pause()
        {
            player.Pause();
            OnStatusChanged();
        }

        public void Stop()
        {
            player.Stop();
            OnStatusChanged();
        }

        public void PlayOrPause()
        {
            // Decides by the engine's isPlaying, so a paused, stopped or not yet started video
            // goes to Play.
            if (IsPlaying)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        public void SeekTo(float seconds)
        {
            // The time is handed to the engine as given, with no clamping to Duration.
            player.time = seconds;
        }

        private void OnStatusChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null call.
            var handler = StatusChangedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnVideoPlayedToEnd()
        {
            var handler = VideoPlayedToEndEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
