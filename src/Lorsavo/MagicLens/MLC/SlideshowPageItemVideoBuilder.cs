using System;
using Lorsavo.MagicLens.Core.UI.VideoPlayer;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Builds a slideshow video item: a raw image showing the video's picture under the video mask, and, once
    /// the video has loaded, a video player for it.
    /// </summary>
    public class SlideshowPageItemVideoBuilder : ISlideshowPageItemBuilder
    {
        private readonly SlideshowPageItemVideo item;
        private readonly IVideoPlayerFactory videoPlayerFactory;
        private GameObject itemObject;
        private GameObject playerObject;
        private string videoPath;

        public SlideshowPageItemVideoBuilder(SlideshowPageItemVideo item, IVideoPlayerFactory videoPlayerFactory)
        {
            this.item = item;
            this.videoPlayerFactory = videoPlayerFactory;
        }

        /// <summary>
        /// The sprite laid over every video (the slideshow layer's video mask).
        /// </summary>
        public static Sprite VideoMask { private get; set; }

        /// <summary>
        /// Raised when a video player has been created for the built item.
        /// </summary>
        public event EventHandler VideoPlayerAvailableEvent;

        /// <summary>
        /// The player of the built item, null until the video has loaded.
        /// </summary>
        public IVideoPlayer VideoPlayer { get; private set; }

        /// <summary>
        /// The raw image showing the video, null when not built.
        /// </summary>
        public RawImage RawImage { get; private set; }

        public void CreateItem(Transform parent)
        {
            itemObject = new GameObject("Video", typeof(RectTransform));
            itemObject.transform.SetParent(parent, false);
            RawImage = itemObject.AddComponent<RawImage>();

            GameObject maskObject = new GameObject("Mask", typeof(RectTransform));
            maskObject.transform.SetParent(itemObject.transform, false);
            RectTransform maskTransform = (RectTransform)maskObject.transform;
            maskTransform.anchorMin = Vector2.zero;
            maskTransform.anchorMax = Vector2.one;
            maskTransform.sizeDelta = Vector2.zero;
            Image mask = maskObject.AddComponent<Image>();
            mask.sprite = VideoMask;
            mask.raycastTarget = false;

            UpdateItem();
        }

        public Transform GetChildTransform(Transform parent)
        {
            return itemObject == null ? null : itemObject.transform;
        }

        /// <summary>
        /// Creates the player for the loaded video (again when the loaded file changed).
        /// </summary>
        public void UpdateItem()
        {
            SlideshowPageItemVideoLoader loader = item.Loader as SlideshowPageItemVideoLoader;
            if (itemObject == null || loader == null || !loader.IsLoaded() || (VideoPlayer != null && videoPath == loader.Asset.Path))
            {
                return;
            }
            if (playerObject != null)
            {
                Object.Destroy(playerObject);
            }
            videoPath = loader.Asset.Path;
            playerObject = new GameObject("VideoPlayer");
            playerObject.transform.SetParent(itemObject.transform, false);
            VideoPlayer = videoPlayerFactory.CreateVideoPlayer(playerObject, videoPath, item.Loop);
            VideoPlayer.StatusChangedEvent += HandleStatusChanged;

            EventHandler handler = VideoPlayerAvailableEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void DestroyItem(Transform parent)
        {
            if (itemObject != null)
            {
                Object.Destroy(itemObject);
            }
            itemObject = null;
            playerObject = null;
            videoPath = null;
            VideoPlayer = null;
            RawImage = null;
        }

        private void HandleStatusChanged(object sender, EventArgs e)
        {
            IVideoPlayer player = (IVideoPlayer)sender;
            if (player == VideoPlayer && RawImage != null)
            {
                RawImage.texture = player.Texture;
            }
        }
    }
}
