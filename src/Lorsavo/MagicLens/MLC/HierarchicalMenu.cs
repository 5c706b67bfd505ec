/*
 * Drives a drop-down menu with one level of sub menus, built at runtime on top of a fader, an item
 * container and an alpha mask. Items are added through the AddMenuItem and AddSubMenu overloads,
 * which grow the mask, enable the owning menu button and raise MenuItemsChangedEvent; entries are
 * then added to a sub menu through AddSubMenuItem with its top-level item. Visibility is delegated
 * to HierarchicalMenuFader, whose shown and hidden events are re-raised with this menu as sender.
 * Width changes pick a narrow or wide mask sprite by comparing the menu width to the anchor width.
 * Until SetMenuButton attaches a button, enabling and disabling the button is skipped.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    public class HierarchicalMenu : MonoBehaviourWithLogger
    {
        [SerializeField] private Sprite backgroundSprite;
        [SerializeField] private Sprite narrowMask;
        [SerializeField] private Sprite wideMask;
        [SerializeField] private AlphaMask mask;
        [SerializeField] private RectTransform anchorTransform;
        [SerializeField] private HierarchicalMenuFader menuFader;
        [SerializeField] private HierarchicalMenuItems menuItems;
        [SerializeField] private List<Image> blurBackgroundImages;

        /// <summary>
        /// Set only by SetMenuButton; it stays null until then, and EnableMenuButton ignores calls
        /// while it is null.
        /// </summary>
        private Button menuButton;
        /// <summary>
        /// Item currently drawn highlighted, kept so the next HighlightMenuItem call can clear it.
        /// </summary>
        private HierarchicalMenuItem highlightedItem;

        public HierarchicalMenuItems MenuItems
        {
            get { return this.menuItems; }
        }

        public event EventHandler MenuVisibleEvent;
        public event EventHandler MenuHiddenEvent;
        public event EventHandler MenuItemsChangedEvent;

        public bool IsMenuVisible
        {
            get { return this.menuFader.IsMenuVisible; }
        }

        public void ToggleMenu()
        {
            this.menuFader.ToggleMenu();
        }

        public void ShowMenu()
        {
            this.menuFader.ShowMenu();
        }

        public void HideMenu()
        {
            this.menuFader.HideMenu();
        }

        public void ShowSubMenu(HierarchicalMenuItem menuItem)
        {
            // Only top-level items can open a sub menu; an item not in the list makes the call
            // return without effect.
            var menuIndex = this.MenuItems.MenuItems.IndexOf(menuItem);
            if (menuIndex == -1)
            {
                return;
            }

            // Any open sub menu is hidden first; the requested one is shown from the callback
            // handed to HideSubMenu.
            this.menuFader.HideSubMenu(() =>
            {
                this.menuFader.ShowSubMenu(menuIndex);
            });
        }

        public void HideSubMenu()
        {
            this.menuFader.HideSubMenu();
        }

        public void SetWidth(float width)
        {
            // Resizes only the horizontal size delta, then re-evaluates the mask because the
            // narrow or wide choice depends on this width.
            this.GetComponent<RectTransform>().SetSizeDeltaX(width);
            this.UpdateMask();
        }

        public void SetAnchorWidth(float width)
        {
            this.anchorTransform.SetSizeDeltaX(width);
            this.UpdateMask();
        }

        public void SetItemLabelPadding(float left, float right, float top, float bottom)
        {
            this.menuItems.SetItemLabelPadding(left, right, top, bottom);
        }

        /// <summary>
        /// Makes the menu a child of the button and wires the button's click to ToggleMenu. The
        /// button starts non-interactable and becomes interactable when an item is added.
        /// </summary>
        public void SetMenuButton(Button menuButton)
        {
            this.menuButton = menuButton;
            var transform = this.GetComponent<RectTransform>();
            var menuButtonTransform = menuButton.GetComponent<RectTransform>();
            // worldPositionStays is false, so the menu keeps its local layout values relative to
            // the new button parent.
            transform.SetParent(menuButtonTransform, false);
            // The anchor takes the button's current rect width, which also feeds the mask choice
            // in UpdateMask.
            this.SetAnchorWidth(menuButtonTransform.rect.width);
            menuButton.onClick.AddListener(this.ToggleMenu);
            this.EnableMenuButton(false);
        }

        public void ResetMenuItems()
        {
            this.MenuItems.ResetItems();
            this.menuFader.ResetFader();
            // With every item cleared there is nothing to open, so the button is made
            // non-interactable again.
            this.EnableMenuButton(false);
            this.OnMenuItemsChanged();
        }

        public void SetBackground(Texture background)
        {
            // The shader property id is looked up on each call, and the texture goes to the
            // material of every blur image in the list.
            var backgroundTexId = Shader.PropertyToID("_BackgroundTex");
            foreach (Image blurImage in this.blurBackgroundImages)
            {
                blurImage.material.SetTexture(backgroundTexId, background);
            }
        }

        public HierarchicalMenuItem AddMenuItem(Sprite sprite, UnityEngine.Events.UnityAction buttonAction)
        {
            var menuItem = AddMenuItem(buttonAction);
            menuItem.SetItemIcon(sprite);
            // The inner AddMenuItem already enabled the button and raised the changed event; it is
            // raised a second time here, after the icon is set.
            EnableMenuButton(true);
            this.OnMenuItemsChanged();
            return menuItem;
        }

        public HierarchicalMenuItem AddMenuItem(string label, UnityEngine.Events.UnityAction buttonAction)
        {
            var menuItem = this.AddMenuItem(buttonAction);
            menuItem.SetItemLabel(label, true);
            this.EnableMenuButton(true);
            this.OnMenuItemsChanged();
            return menuItem;
        }

        public HierarchicalMenuItem AddMenuItem(UnityEngine.Events.UnityAction buttonAction = null)
        {
            var menuItem = this.menuItems.AddItem();
            // Each item grows the mask height by 40 units; three items added to a mask of height 0
            // give 120.
            this.menuItems.MaskTransform.SetSizeDeltaY(this.menuItems.MaskTransform.sizeDelta.y + 40f);
            this.menuItems.SetBackgroundSprites(this.backgroundSprite);
            if (buttonAction != null)
            {
                menuItem.AddButtonAction(buttonAction);
            }

            this.EnableMenuButton(true);
            this.OnMenuItemsChanged();
            return menuItem;
        }

        public HierarchicalMenuItem AddSubMenu()
        {
            // Read before the item is added, so with two items already present the new sub menu
            // toggles fader index 2.
            var menuIndex = this.MenuItems.ItemCount;
            var menuItem = this.AddMenuItem(() =>
            {
                this.menuFader.ToggleSubMenu(menuIndex);
            });

            // The new item's sub menu starts empty and active so AddSubMenuItem can fill it.
            menuItem.SubMenu.ResetItems();
            menuItem.SubMenu.gameObject.SetActive(true);
            this.EnableMenuButton(true);
            this.OnMenuItemsChanged();
            return menuItem;
        }

        public HierarchicalMenuItem AddSubMenu(string label)
        {
            var menuItem = AddSubMenu();
            menuItem.SetItemLabel(label, true);
            return menuItem;
        }

        public HierarchicalMenuItem AddSubMenuItem(HierarchicalMenuItem menuItem, UnityEngine.Events.UnityAction buttonAction)
        {
            // The parent must be one of the top-level items; its index selects which sub menu
            // receives the new entry.
            var menuIndex = this.MenuItems.MenuItems.IndexOf(menuItem);
            if (menuIndex == -1)
            {
                this.Log.Error("The passed menuItem is not a sub-menu");
            }

            var subMenu = this.menuItems.MenuItems[menuIndex].SubMenu;
            var subMenuItem = subMenu.AddItem();
            // Scrolls the sub menu content by setting its anchored y to the content height after
            // the item is added.
            var contentPosition = subMenu.ContentTransform.anchoredPosition;
            contentPosition.y = subMenu.ContentTransform.rect.height;
            subMenu.ContentTransform.anchoredPosition = contentPosition;

            // Whether the parent is the last top-level item decides which background sprites the
            // sub menu uses; with four items, only index 3 counts as last.
            var isLast = (menuIndex == this.menuItems.ItemCount - 1);
            subMenu.SetSubMenuBackgroundSprites(isLast, this.backgroundSprite);
            if (buttonAction != null)
            {
                subMenuItem.AddButtonAction(buttonAction);
            }

            return subMenuItem;
        }

        public HierarchicalMenuItem AddSubMenuItem(HierarchicalMenuItem menuItem, string label, UnityEngine.Events.UnityAction buttonAction)
        {
            var subMenuItem = AddSubMenuItem(menuItem, buttonAction);
            subMenuItem.SetItemLabel(label, true);
            return subMenuItem;
        }

        public void HighlightMenuItem(HierarchicalMenuItem menuItem)
        {
            if (this.highlightedItem != null)
            {
                this.highlightedItem.HighlightItem(false);
            }

            this.highlightedItem = menuItem;
            this.highlightedItem.HighlightItem(true);
        }

        private void UpdateMask()
        {
            // A menu no wider than its anchor gets the narrow mask: with an anchor of 120, a width
            // of 120 is narrow and 121 is wide.
            var anchorWidth = this.anchorTransform.sizeDelta.x;
            var width = this.GetComponent<RectTransform>().sizeDelta.x;
            if (width <= anchorWidth)
            {
                this.mask.Sprite = this.narrowMask;
            }
            else
            {
                this.mask.Sprite = this.wideMask;
            }
        }

        private void EnableMenuButton(bool isEnable)
        {
            if (this.menuButton == null)
            {
                return;
            }

            this.menuButton.interactable = isEnable;
        }

        private void Awake()
        {
            // Forwards the fader's visibility events; OnDestroy removes the same handlers so the
            // fader holds no reference to a destroyed menu.
            menuFader.MenuVisibleEvent += HandleMenuVisible;
            menuFader.MenuHiddenEvent += HandleMenuHidden;
        }

        private void OnDestroy()
        {
            menuFader.MenuVisibleEvent -= HandleMenuVisible;
            menuFader.MenuHiddenEvent -= HandleMenuHidden;
        }

        private void HandleMenuVisible(object sender, EventArgs e)
        {
            // Re-raised with this menu as sender and empty arguments, whatever the fader sent.
            this.MenuVisibleEvent?.Invoke(this, EventArgs.Empty);
        }

        private void HandleMenuHidden(object sender, EventArgs e)
        {
            this.MenuHiddenEvent?.Invoke(this, EventArgs.Empty);
        }

        private void OnMenuItemsChanged()
        {
            this.MenuItemsChangedEvent?.Invoke(this, EventArgs.Empty);
        }
    }
}
