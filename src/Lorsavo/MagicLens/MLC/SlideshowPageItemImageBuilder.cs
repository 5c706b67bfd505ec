using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Builds a slideshow image item: a UI image keeping its aspect, showing the loaded sprite.
    /// </summary>
    public class SlideshowPageItemImageBuilder : ISlideshowPageItemBuilder
    {
        private readonly SlideshowPageItemImage item;
        private Image image;

        public SlideshowPageItemImageBuilder(SlideshowPageItemImage item)
        {
            this.item = item;
        }

        public void CreateItem(Transform parent)
        {
            GameObject itemObject = new GameObject("Image", typeof(RectTransform));
            itemObject.transform.SetParent(parent, false);
            image = itemObject.AddComponent<Image>();
            image.preserveAspect = true;
            UpdateItem();
        }

        public Transform GetChildTransform(Transform parent)
        {
            return image == null ? null : image.transform;
        }

        /// <summary>
        /// Shows the loaded sprite; the image stays hidden until there is one.
        /// </summary>
        public void UpdateItem()
        {
            if (image == null)
            {
                return;
            }
            SlideshowPageItemImageLoader loader = item.Loader as SlideshowPageItemImageLoader;
            image.sprite = loader != null && loader.IsLoaded() ? loader.Asset : null;
            image.enabled = image.sprite != null;
        }

        public void DestroyItem(Transform parent)
        {
            if (image != null)
            {
                Object.Destroy(image.gameObject);
            }
            image = null;
        }
    }
}
