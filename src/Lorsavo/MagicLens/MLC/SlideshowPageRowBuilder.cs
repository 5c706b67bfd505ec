/*
 * Builds one slideshow row under a page transform as a horizontal layout group. Its children are
 * the row's items, each created by an item builder from the shared factory. The item builders are
 * kept in item order so that DestroyRow can remove each item before it destroys the row object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Builds a slideshow row: its items side by side, sharing the row's width.
    /// </summary>
    public class SlideshowPageRowBuilder : ISlideshowPageRowBuilder
    {
        private readonly SlideshowPageRow row;
        private readonly ISlideshowBuilderFactory builderFactory;
        private readonly List<ISlideshowPageItemBuilder> itemBuilders = new List<ISlideshowPageItemBuilder>();
        private GameObject rowObject;

        public SlideshowPageRowBuilder(SlideshowPageRow row, ISlideshowBuilderFactory builderFactory)
        {
            this.row = row;
            this.builderFactory = builderFactory;
        }

        public void CreateRow(Transform parent)
        {
            rowObject = new GameObject("Row", typeof(RectTransform));
            rowObject.transform.SetParent(parent, false);
            HorizontalLayoutGroup layout = rowObject.AddComponent<HorizontalLayoutGroup>();
            // The items are stretched to the row's height and spread across its width.
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = true;

            foreach (SlideshowPageItem item in row.SlideshowItems)
            {
                ISlideshowPageItemBuilder itemBuilder = builderFactory.CreateItemBuilder(item);
                itemBuilder.CreateItem(rowObject.transform);
                itemBuilders.Add(itemBuilder);
            }
        }

        public Transform GetChildTransform(Transform parent)
        {
            return rowObject == null ? null : rowObject.transform;
        }

        public void DestroyRow(Transform parent)
        {
            // Each item builder gets the row transform, which still exists because the row object
            // is destroyed after the loop.
            foreach (ISlideshowPageItemBuilder itemBuilder in itemBuilders)
            {
                itemBuilder.DestroyItem(GetChildTransform(parent));
            }
            itemBuilders.Clear();
            if (rowObject != null)
            {
                Object.Destroy(rowObject);
            }
            // Once this is null, GetChildTransform returns null, and a repeated DestroyRow finds
            // no builders and no object.
            rowObject = null;
        }
    }
}
