using Lorsavo.MagicLens.Experience.UI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.UI
{
    /// <summary>
    /// API-interface.
    /// Defines an interface for the <see cref="MLFooterBar"/> behaviour class.
    /// </summary>
    public interface IFooterBarController
    {
        /// <summary>
        /// Defines an event handler that is invoked when a footer bar's icon was clicked.
        /// </summary>
        event EventHandler<IconEventArgs> IconClickedEvent;

        /// <summary>
        /// Defines an event handler that is invoked when a first page button was clicked.
        /// </summary>
        event EventHandler FirstPageClickedEvent;

        /// <summary>
        /// Defines an event handler that is invoked when a last page button was clicked.
        /// </summary>
        event EventHandler LastPageClickedEvent;

        /// <summary>
        /// Defines an event handler that is invoked when a playbutton (in the video bar) was clicked.
        /// </summary>
        event EventHandler PlayVideoClickedEvent;

        /// <summary>
        /// Defines an event handler that is invoked when a fullscreen button (in the video bar) was clicked.
        /// </summary>
        event EventHandler FullscreenClickedEvent;

        /// <summary>
        /// Defines an event handler that is invoked when the video slider value was changed.
        /// </summary>
        event EventHandler<Experience.UI.SliderEventArgs> VideoSliderChangedEvent;

        /// <summary>
        /// Defines an event handler that is invoked when the video bookmarks were clicked
        /// </summary>
        event EventHandler<VideoBookmarkEventArgs> VideoBookmarkEvent;
        
        /// <summary>
        /// Show the footer bar.
        /// </summary>
        void Show();

        /// <summary>
        /// Hide the footer bar.
        /// </summary>
        void Hide();

        /// <summary>
        /// Initializes the pager icons in the footerbar.
        /// </summary>
        void Initialize(int indexCount);

        /// <summary>
        /// Sets an icon on the current selected index.
        /// </summary>
        void SetIcon(int index);

        /// <summary>
        /// The index refers to one of the pager icons created by Initialize(indexCount). Unlike
        /// SetIcon, the name points to scrolling the pager to that icon rather than changing the
        /// selection.
        /// </summary>
        void ScrollToIcon(int index);

        /// <summary>
        /// Set the play/pause icon in the video bar.
        /// </summary>
        /// <param name="isPlaying">if false the play icon will be shown, otherwise the puase icon will be used.</param>
        void SetVideoPlayIcon(bool isPlaying);

        /// <summary>
        /// Sets the fill amount on the video slider.
        /// </summary>
        /// <param name="progress">The progress value expected in a range of 0...1.</param>
        void SetVideoSlider(float progress);

        /// <summary>
        /// Bookmarks are given as times together with the total video duration, unlike
        /// SetVideoSlider, which takes a 0..1 progress value. The duration and the bookmark times
        /// must use the same unit, so each bookmark maps onto the bar as time divided by duration.
        /// For example, a bookmark at 30 in a video of 120 sits one quarter along the slider.
        /// </summary>
        void SetVideoBookmarks(float videoDuration, List<float> bookmarkTimes);

        /// <summary>
        /// Shows the video bar gameobject.
        /// </summary>
        void ShowVideoBar();

        /// <summary>
        /// Hides the video bar gameobject.
        /// </summary>
        void HideVideoBar();
    }
}
