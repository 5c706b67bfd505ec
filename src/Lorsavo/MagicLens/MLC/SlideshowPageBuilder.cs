/*
 * Builds one slideshow page under a parent transform, then acts as the controller for that built
 * page. CreatePage stacks the page's rows in a vertical layout group. It asks the builder factory
 * for one row builder per row and keeps each, so that DestroyPage can tear them down later. A copy
 * of the "page incomplete" template sits over the rows, outside the layout. It is active only
 * while the page is incomplete and the loading animation is enabled. Every video query goes to the
 * first video item found by scanning the rows in order. That item builder's player-available event
 * is passed on with this object as the sender.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.UI.VideoPlayer;
using Lorsavo.MagicLens.Experience.UI;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Builds a slideshow page (its rows one below the other, and the "page incomplete" overlay shown while
    /// its assets load) and, as the page's controller, answers for the built page: whether all its assets have
    /// loaded and its video (the first video item of the page).
    /// </summary>
    public class SlideshowPageBuilder : ISlideshowPageBuilder, ISlideshowPageController
    {
        private readonly SlideshowPage page;
        private readonly ISlideshowBuilderFactory builderFactory;
        private readonly List<ISlideshowPageRowBuilder> rowBuilders = new List<ISlideshowPageRowBuilder>();
        private GameObject pageObject;
        private GameObject incompleteObject;
        /// <summary>
        /// complete and loadingAnimation together decide whether the overlay shows;
        /// UpdateIncompleteOverlay reads both.
        /// </summary>
        private bool complete;
        private bool loadingAnimation;

        public SlideshowPageBuilder(SlideshowPage page, ISlideshowBuilderFactory builderFactory)
        {
            this.page = page;
            this.builderFactory = builderFactory;
        }

        /// <summary>
        /// Raised when the player of the page's video has been created; the sender is this controller.
        /// </summary>
        public event EventHandler OnVideoPlayerAvailableEvent;

        #region ISlideshowPageBuilder

        public void CreatePage(Transform parent, Vector2 pageSize, GameObject pageIncompleteTemplate)
        {
            pageObject = new GameObject(page.Id, typeof(RectTransform));
            pageObject.transform.SetParent(parent, false);
            ((RectTransform)pageObject.transform).sizeDelta = pageSize;
            // Setting minWidth to the page width keeps a parent layout from squeezing the page
            // below its size.
            pageObject.AddComponent<LayoutElement>().minWidth = pageSize.x;
            VerticalLayoutGroup layout = pageObject.AddComponent<VerticalLayoutGroup>();
            // The rows are stretched to the page's width and fill its height between them.
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = true;

            // The row builders are kept in row order because DestroyPage needs them and nothing
            // else holds them.
            foreach (SlideshowPageRow row in page.SlideshowRows)
            {
                ISlideshowPageRowBuilder rowBuilder = builderFactory.CreateRowBuilder(row);
                rowBuilder.CreateRow(pageObject.transform);
                rowBuilders.Add(rowBuilder);
            }

            // The overlay is created after the rows, so it is the last child and is drawn above
            // them.
            incompleteObject = Object.Instantiate(pageIncompleteTemplate);
            incompleteObject.transform.SetParent(pageObject.transform, false);
            LayoutElement incompleteLayout = incompleteObject.GetComponent<LayoutElement>();
            if (incompleteLayout == null)
            {
                incompleteLayout = incompleteObject.AddComponent<LayoutElement>();
            }
            // With ignoreLayout the overlay takes no share of the page's height and does not shift
            // the rows.
            incompleteLayout.ignoreLayout = true;

            SlideshowPageItemVideoBuilder videoBuilder = VideoBuilder;
            if (videoBuilder != null)
            {
                // Removing the handler before adding it leaves one subscription if CreatePage runs
                // again with the same item builder.
                videoBuilder.VideoPlayerAvailableEvent -= HandleVideoPlayerAvailable;
                videoBuilder.VideoPlayerAvailableEvent += HandleVideoPlayerAvailable;
            }
            // Sets complete from the loaders' current state, so a page whose assets have already
            // loaded shows no overlay.
            UpdatePageCompleteStatus();
        }

        public Transform GetChildTransform(Transform parent)
        {
            // The parent argument is not used; the result is null before CreatePage and after
            // DestroyPage.
            return pageObject == null ? null : pageObject.transform;
        }

        public void DestroyPage(Transform parent)
        {
            // Each row builder gets the page transform, which still exists because the page object
            // is destroyed only afterwards.
            foreach (ISlideshowPageRowBuilder rowBuilder in rowBuilders)
            {
                rowBuilder.DestroyRow(GetChildTransform(parent));
            }
            rowBuilders.Clear();
            if (pageObject != null)
            {
                Object.Destroy(pageObject);
            }
            // With these cleared, GetChildTransform returns null and UpdateIncompleteOverlay does
            // nothing until the page is built again.
            pageObject = null;
            incompleteObject = null;
        }

        public void SetPageComplete(bool complete)
        {
            this.complete = complete;
            UpdateIncompleteOverlay();
        }

        /// <summary>
        /// The loading overlay of an incomplete page runs only while the page is visible.
        /// </summary>
        public void EnableLoadingAnimation(bool isEnable)
        {
            loadingAnimation = isEnable;
            UpdateIncompleteOverlay();
        }

        #endregion

        #region ISlideshowPageController

        public bool HasVideoItem()
        {
            // This checks only the model, so it is true even before the page is built or its video
            // has loaded.
            return VideoItem != null;
        }

        public IVideoPlayer GetVideoPlayer()
        {
            SlideshowPageItemVideoBuilder videoBuilder = VideoBuilder;
            // This is null until the item builder has created a player, and also when the item's
            // builder is not a SlideshowPageItemVideoBuilder.
            return videoBuilder == null ? null : videoBuilder.VideoPlayer;
        }

        public Texture GetVideoTexture()
        {
            IVideoPlayer player = GetVideoPlayer();
            return player == null ? null : player.Texture;
        }

        public RawImage GetVideoRawImage(Transform parent)
        {
            SlideshowPageItemVideoBuilder videoBuilder = VideoBuilder;
            return videoBuilder == null ? null : videoBuilder.RawImage;
        }

        /// <summary>
        /// Seeks the video to the slider's position (0 = start, 1 = end).
        /// </summary>
        public void HandleVideoSliderChanged(SliderEventArgs sliderArgs)
        {
            IVideoPlayer player = GetVideoPlayer();
            if (player != null)
            {
                // The slider fraction is scaled by the duration; for example, 0.25 with a Duration
                // of 120 seeks to 30.
                player.SeekTo(sliderArgs.Value * player.Duration);
            }
        }

        public void SetVideoPosition(float seekPosition)
        {
            IVideoPlayer player = GetVideoPlayer();
            if (player != null)
            {
                // seekPosition is passed unchanged, in the player's own time units, not as a
                // fraction.
                player.SeekTo(seekPosition);
            }
        }

        public List<float> GetVideoBookmarks()
        {
            SlideshowPageItemVideo videoItem = VideoItem;
            // This returns the item's own list, not a copy, so the caller's changes reach the
            // item.
            return videoItem == null ? new List<float>() : videoItem.Bookmarks;
        }

        /// <summary>
        /// The page is complete when the assets of all its loadable items have loaded.
        /// </summary>
        public void UpdatePageCompleteStatus()
        {
            bool allLoaded = true;
            foreach (SlideshowPageRow row in page.SlideshowRows)
            {
                foreach (SlideshowPageItem item in row.SlideshowItems)
                {
                    SlideshowPageItemLoadable loadable = item as SlideshowPageItemLoadable;
                    // A loadable item with no loader counts as not loaded; items that are not
                    // loadable, such as text, are ignored.
                    if (loadable != null && (loadable.Loader == null || !loadable.Loader.IsLoaded()))
                    {
                        allLoaded = false;
                    }
                }
            }
            SetPageComplete(allLoaded);
        }

        public bool GetCompleteStatus()
        {
            return complete;
        }

        #endregion

        private SlideshowPageItemVideo VideoItem
        {
            get
            {
                foreach (SlideshowPageRow row in page.SlideshowRows)
                {
                    // Find gives the first video in a row, and rows are scanned top to bottom; the
                    // cast holds because the predicate checks the type.
                    SlideshowPageItemVideo video = (SlideshowPageItemVideo)row.SlideshowItems.Find(item => item is SlideshowPageItemVideo);
                    if (video != null)
                    {
                        return video;
                    }
                }
                return null;
            }
        }

        private SlideshowPageItemVideoBuilder VideoBuilder
        {
            get
            {
                SlideshowPageItemVideo videoItem = VideoItem;
                return videoItem == null ? null : videoItem.Builder as SlideshowPageItemVideoBuilder;
            }
        }

        private void UpdateIncompleteOverlay()
        {
            if (incompleteObject != null)
            {
                // For example, the overlay shows when complete is false and loadingAnimation is
                // true; any other combination hides it.
                incompleteObject.SetActive(!complete && loadingAnimation);
            }
        }

        private void HandleVideoPlayerAvailable(object sender, EventArgs e)
        {
            EventHandler handler = OnVideoPlayerAvailableEvent;
            if (handler != null)
            {
                // The event is raised again with this controller as the sender and empty
                // arguments.
                handler(this, EventArgs.Empty);
            }
        }
    }
}
