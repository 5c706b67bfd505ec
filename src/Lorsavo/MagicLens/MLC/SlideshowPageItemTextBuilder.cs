using Lorsavo.MagicLens.Experience.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Builds a slideshow text item: a centred UI text showing the item's value as a text id in the current
    /// language (the value itself where the text tables do not have it).
    /// </summary>
    public class SlideshowPageItemTextBuilder : ISlideshowPageItemBuilder
    {
        private readonly SlideshowPageItemText item;
        private Text text;
        private TextLocalization textLocalization;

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
            textLocalization = itemObject.AddComponent<TextLocalization>();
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
                textLocalization.SetTextId(item.Value);
            }
        }

        public void DestroyItem(Transform parent)
        {
            if (text != null)
            {
                Object.Destroy(text.gameObject);
            }
            text = null;
            textLocalization = null;
        }
    }
}
