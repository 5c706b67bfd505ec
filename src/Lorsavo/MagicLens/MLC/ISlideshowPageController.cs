/*
 * Page controller for slideshows with optional video. It exposes the player, the texture and a raw
 * image for a given parent, and accepts slider changes and seek positions. It also returns
 * bookmark times, tracks page completion and raises an event when a video player becomes
 * available.
 */
using Lorsavo.MagicLens.Core.UI.VideoPlayer;
using Lorsavo.MagicLens.Experience.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    public interface ISlideshowPageController
    {
        bool HasVideoItem();

        IVideoPlayer GetVideoPlayer();

        Texture GetVideoTexture();

        RawImage GetVideoRawImage(Transform parent);

        void HandleVideoSliderChanged(SliderEventArgs sliderArgs);

        void SetVideoPosition(float seekPosition);

        List<float> GetVideoBookmarks();

        void UpdatePageCompleteStatus();

        bool GetCompleteStatus();

        event EventHandler OnVideoPlayerAvailableEvent;
    }
}
