using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Builds a slideshow text item: a centred UI text.
    /// </summary>
    public class SlideshowPageItemTextBuilder : ISlideshowPageItemBuilder
    {
        private readonly SlideshowPageItemText item;
        private Text text;

        public SlideshowPageItemTextBuilder(SlideshowPageItemText item)
        {
            this.item = item;
        }

        public void CreateItem(Transform parent)
        {
            GameObject itemObject = new GameObject("Text", typeof(RectTransform));
            itemObject.transform.SetParent(parent, false);
            text = itemObject.AddComponent<Text>();
            text.alignment = TextAnchor.MiddleCenter;
            UpdateItem();
        }

        public Transform GetChildTransform(Transform parent)
        {
            return text == null ? null : text.transform;
        }

        public void UpdateItem()
        {
            if (text != null)
            {
                text.text = item.Value;
            }
        }

        public void DestroyItem(Transform parent)
        {
            if (text != null)
            {
                Object.Destroy(text.gameObject);
            }
            text = null;
        }
    }
}
