/*
 * A vertical list of pooled menu items built from a prototype. AddItem reuses an idle item when
 * one exists, or otherwise clones the prototype. It then stacks the items top to bottom at the
 * prototype's height and sizes the content and mask to fit. ResetItems hides every item and
 * rewinds the count without destroying any. MenuItems can hold idle items past ItemCount, so
 * callers index only below ItemCount.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public class HierarchicalMenuItems : MonoBehaviourWithLogger
    {
        [SerializeField]
        private RectTransform maskTransform = null;

        [SerializeField]
        private RectTransform contentTransform = null;
        
        [SerializeField]
        private HierarchicalMenuItem menuItemPrototype = null;

        /// <summary>
        /// Number of items in use; entries at this index and beyond in menuItems are idle.
        /// </summary>
        private int itemCount;     
        /// <summary>
        /// ItemCount times the prototype height, as last set by AddItem.
        /// </summary>
        private float contentHeight;
        private List<HierarchicalMenuItem> menuItems;

        public HierarchicalMenuItems()
        {
            menuItems = new List<HierarchicalMenuItem>();
            itemCount = 0;
        }

        public float ContentHeight
        {
            get
            {
                return contentHeight;
            }
        }

        public int ItemCount
        {
            get
            {
                return itemCount;
            }
        }

        public RectTransform MaskTransform
        {
            get
            {
                return maskTransform;
            }
        }

        public RectTransform ContentTransform
        {
            get
            {
                return contentTransform;
            }
        }

        public HierarchicalMenuItem MenuItemPrototype
        {
            get
            {
                return menuItemPrototype;
            }
        }

        public List<HierarchicalMenuItem> MenuItems
        {
            get
            {
                return menuItems;
            }
        }

        public void ResetItems()
        {
            foreach (HierarchicalMenuItem menuItem in MenuItems)
            {
                menuItem.ResetItem();
            }

            itemCount = 0;
        }

        public HierarchicalMenuItem AddItem()
        {   
            // The pool is exhausted. The prototype is deactivated first, so the clone starts
            // inactive and is only activated after ResetItem below.
            if (itemCount >= MenuItems.Count)
            {
                menuItemPrototype.gameObject.SetActive(false);
                GameObject itemObject = GameObject.Instantiate(menuItemPrototype.gameObject);
                HierarchicalMenuItem item = itemObject.GetComponent<HierarchicalMenuItem>();
                MenuItems.Add(item);
            }

            HierarchicalMenuItem menuItem = MenuItems[itemCount];
            itemCount++;
            menuItem.ResetItem();
            menuItem.gameObject.SetActive(true);
            // Passing false keeps the item's local layout values instead of preserving its world
            // position.
            menuItem.transform.SetParent(contentTransform, false);
            
            float itemHeight = menuItemPrototype.RectTransform.rect.height;
            Vector2 anchoredPosition = menuItem.RectTransform.anchoredPosition;
            // For example, with a prototype 50 high the third item (itemCount 3) goes to y = -100.
            anchoredPosition.y = -itemHeight * (itemCount - 1);
            menuItem.RectTransform.anchoredPosition = anchoredPosition;

            // Three items 50 high give 150; the mask is matched to the content height.
            contentHeight = itemHeight * itemCount;
            contentTransform.SetSizeDeltaY(contentHeight);
            maskTransform.SetSizeDeltaY(contentTransform.sizeDelta.y);

            return menuItem;
        }

        /// <summary>
        /// Gives every used item the same sprite and shows dividers on all items except the last.
        /// With a single item, that item is both first and last, so its divider ends up hidden. An
        /// empty list is left unchanged.
        /// </summary>
        public void SetBackgroundSprites(Sprite backgroundSprite)
        {
            if (itemCount == 0)
            {
                return;
            }
            
            MenuItems[0].DividerImage.gameObject.SetActive(true);
            MenuItems[0].BackgroundImage.sprite = backgroundSprite;

            if (itemCount > 0)
            {
                HierarchicalMenuItem item = MenuItems[itemCount - 1];
                item.DividerImage.gameObject.SetActive(false);
                item.BackgroundImage.sprite = backgroundSprite;
            }
            
            for (int i = 1; i < itemCount - 1; ++i)
            {
                MenuItems[i].DividerImage.gameObject.SetActive(true);
                MenuItems[i].BackgroundImage.sprite = backgroundSprite;
            }

            for (int i = 0; i < itemCount; ++i)
            {
                HierarchicalMenuItems subMenu = MenuItems[i].SubMenu;

                if (subMenu != null)
                {
                    // Each submenu is told whether its parent is the last used item.
                    bool isLastMenuItem = (i == itemCount - 1);
                    subMenu.SetSubMenuBackgroundSprites(isLastMenuItem, backgroundSprite);
                }
            }
        }

        public void SetSubMenuBackgroundSprites(bool isLastMenuItem, Sprite backgroundSprite)
        {
            if (isLastMenuItem)
            {
                SetBackgroundSprites(backgroundSprite);
            }
            else
            {
                SetBackgroundSprites(backgroundSprite);
            }
        }

        public void SetItemLabelPadding(float left, float right, float top, float bottom)
        {
            // Covers the idle pooled items too, not just those below itemCount.
            foreach (HierarchicalMenuItem menuItem in menuItems)
            {
                menuItem.SetItemLabelPadding(left, right, top, bottom);
            }
        }
    }
}
