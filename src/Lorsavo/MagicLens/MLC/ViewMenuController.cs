/*
 * Builds items of the shared hierarchical menu from a ViewMenu's entries and remembers which item
 * shows which view, so the item for the current view can be highlighted and its submenu opened.
 * Each method that touches the menu first checks that this controller is MLViewMenu's current one.
 * A non-current controller only stores the view and menu, which RestoreState re-applies once it is
 * on top again. If the menu is visible, rebuilding waits until it has hidden, and then reopens it
 * when auto-show is enabled.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    public class ViewMenuController : IViewMenuController
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        /// <summary>
        /// Links a view to the item that shows it and, for nested items, to the submenu that must
        /// be opened first.
        /// </summary>
        private class ViewActionItem
        {
            public View View { get; set; }
            public HierarchicalMenuItem ViewItem { get; set; }
            public HierarchicalMenuItem SubMenuItem { get; set; }
        }

        private View view;
        /// <summary>
        /// Kept even while this controller is not current, so RestoreState can apply them later.
        /// </summary>
        private ViewMenu menu;

        private MLViewMenu magicLensViewMenu;
        private HierarchicalMenu hierarchicalUserMenu;
        /// <summary>
        /// Holds one item per view; the first item built for a view wins.
        /// </summary>
        private Dictionary<View, ViewActionItem> viewActionItems;
        /// <summary>
        /// The initializer is always replaced by the constructor argument.
        /// </summary>
        private bool enableAutoShowViewMenu = true;

        public ViewMenuController(MLViewMenu magicLensViewMenu, HierarchicalMenu hierarchicalUserMenu, bool _enableAutoShowViewMenu)
        {
            this.magicLensViewMenu = magicLensViewMenu;
            this.hierarchicalUserMenu = hierarchicalUserMenu;
            this.viewActionItems = new Dictionary<View, ViewActionItem>();
            this.enableAutoShowViewMenu = _enableAutoShowViewMenu;
        }

        public bool EnableAutoShowViewMenu
        {
            get
            {
                return this.enableAutoShowViewMenu;
            }
            set
            {
                this.enableAutoShowViewMenu = value;
            }
        }

        public void RestoreState()
        {
            SetViewMenu(view, menu);
        }

        public void SetMenu(View view, ViewMenu menu)
        {
            this.view = view;
            this.menu = menu;

            if (!IsControllerValid)
            {
                return;
            }

            SetViewMenu(view, menu);
        }

        public void Show()
        {
            Log.Debug("ViewMenuController: Show()");

            if (!IsControllerValid)
            {
                return;
            }

            ShowViewMenu();
        }

        /// <summary>
        /// The remembered view and menu are cleared before the validity check, so a later
        /// RestoreState rebuilds with a null menu and leaves the menu without items.
        /// </summary>
        public void Hide()
        {
            Log.Debug("ViewMenuController: Hide()");
            view = null;
            menu = null;

            if (!IsControllerValid)
            {
                return;
            }

            HideViewMenu();
        }

        private bool IsControllerValid
        {
            get
            {
                // Reference comparison: exactly one controller, the top of MLViewMenu's stack,
                // counts as valid.
                return this == magicLensViewMenu.CurrentController;
            }
        }

        private void SetViewMenu(View view, ViewMenu viewMenu)
        {
            // don't build menu new if it is the same menu as before
            if (viewMenu == this.magicLensViewMenu.CurrentViewMenu)
            {
                HighlightItemForView(view);
                return;
            }

            // set menu to new menu
            this.magicLensViewMenu.CurrentViewMenu = viewMenu;

            // if menu is visible, hide it and re-initialize after hiding
            if (this.hierarchicalUserMenu.IsMenuVisible)
            {
                // The rebuild is deferred to HandleInitializeAfterMenuHidden, which builds from
                // the menu field rather than from this parameter.
                hierarchicalUserMenu.MenuHiddenEvent += HandleInitializeAfterMenuHidden;
                this.hierarchicalUserMenu.HideMenu();
            }
            else
            {
                // initialize new menu building
                InitializeViewMenu(viewMenu);
            }
        }

        private void ShowViewMenu()
        {
            hierarchicalUserMenu.ShowMenu();
        }

        private void HideViewMenu()
        {
            hierarchicalUserMenu.HideMenu();
        }

        private void InitializeViewMenu(ViewMenu menu)
        {
            // Old items and mappings are cleared first so that no stale entry from the previous
            // menu can be highlighted.
            hierarchicalUserMenu.ResetMenuItems();
            viewActionItems.Clear();

            // A null menu leaves the menu empty with no items.
            if (menu != null)
            {
                // dynamically generate the menu items according to the entries in the menu
                foreach (var entry in menu.Entries)
                {
                    // Entries of any ViewMenuEntry type other than submenu or action entries
                    // produce no item.
                    if (entry is ViewMenuSubMenuEntry)
                    {
                        var viewMenuSubMenuEntry = entry as ViewMenuSubMenuEntry;
                        // add submenu
                        HierarchicalMenuItem subMenu = hierarchicalUserMenu.AddSubMenu();
                        SetIconLabel(viewMenuSubMenuEntry, subMenu);

                        foreach (ViewMenuActionEntry actionEntry in viewMenuSubMenuEntry.Entries)
                        {
                            // The entry's Trigger runs the action; the extra button action below
                            // only updates the highlight and closes the menu when auto-show is
                            // off.
                            HierarchicalMenuItem submenuItem = hierarchicalUserMenu.AddSubMenuItem(subMenu, actionEntry.Trigger);
                            SetIconLabel(actionEntry, submenuItem);

                            // submenuItem is declared inside the loop, so each closure highlights
                            // its own item and not the last one built.
                            submenuItem.AddButtonAction(() =>
                            {
                                hierarchicalUserMenu.HighlightMenuItem(submenuItem);

                                if (!enableAutoShowViewMenu)
                                {
                                    HideViewMenu();
                                }
                            });

                            // save the menu item for later referencing
                            SetViewActionItem(actionEntry, submenuItem, subMenu);
                        }
                    }
                    else if (entry is ViewMenuActionEntry)
                    {
                        var actionEntry = entry as ViewMenuActionEntry;
                        HierarchicalMenuItem menuItem = hierarchicalUserMenu.AddMenuItem(actionEntry.Trigger);
                        SetIconLabel(actionEntry, menuItem);

                        menuItem.AddButtonAction(() =>
                        {
                            hierarchicalUserMenu.HighlightMenuItem(menuItem);

                            if (!enableAutoShowViewMenu)
                            {
                                HideViewMenu();
                            }
                        });

                        // save the menu item for later referencing
                        SetViewActionItem(actionEntry, menuItem, null);
                    }
                }
            }

            // finally highlight the item for the view
            HighlightItemForView(view);
        }

        private void HighlightItemForView(View viewToHighlight)
        {
            if (viewToHighlight == null)
            {
                return;
            }

            ViewActionItem viewActionItem;

            if (viewActionItems.TryGetValue(viewToHighlight, out viewActionItem))
            {
                // Nested items need their submenu expanded before the highlight is visible.
                if (viewActionItem.SubMenuItem != null)
                {
                    hierarchicalUserMenu.ShowSubMenu(viewActionItem.SubMenuItem);
                }

                hierarchicalUserMenu.HighlightMenuItem(viewActionItem.ViewItem);
            }
        }

        private void SetViewActionItem(ViewMenuActionEntry actionEntry, HierarchicalMenuItem viewItem,
            HierarchicalMenuItem subViewItem)
        {
            // Only entries whose action is an ActionShowView get a mapping. Example: if two
            // entries both show view V, the one built first is highlighted for V.
            var actionView = actionEntry.ActionItem is ActionShowView ? ((ActionShowView)actionEntry.ActionItem).View : null;
            if (actionView != null)
            {
                if (viewActionItems.ContainsKey(actionView))
                {
                    // already assigned this view to another menu item
                    return;
                }

                var viewActionItem = new ViewActionItem();
                viewActionItem.View = actionView;
                viewActionItem.ViewItem = viewItem;
                viewActionItem.SubMenuItem = subViewItem;

                viewActionItems.Add(actionView, viewActionItem);
            }
        }

        private void HandleInitializeAfterMenuHidden(object sender, System.EventArgs e)
        {
            // Unsubscribes first so the rebuild runs once per deferred SetViewMenu rather than on
            // every later hide.
            hierarchicalUserMenu.MenuHiddenEvent -= HandleInitializeAfterMenuHidden;
            InitializeViewMenu(menu);

            // Reopens only when there is something to show and auto-show is enabled.
            if (menu != null && enableAutoShowViewMenu)
            {
                hierarchicalUserMenu.ShowMenu();
            }
        }

        private void SetIconLabel(ViewMenuEntry viewMenuEntry, HierarchicalMenuItem menuItem)
        {
            // Null and empty strings both count as missing.
            var hasIcon = !string.IsNullOrEmpty(viewMenuEntry.IconResourceId);
            var hasLabel = !string.IsNullOrEmpty(viewMenuEntry.Label);

            if (hasIcon)
            {
                menuItem.SetItemIconResource(viewMenuEntry.IconResourceId, true);

                if (!hasLabel)
                {
                    // Icon without a label: children are stretched to fill the item's width.
                    menuItem.LayoutGroup.childForceExpandWidth = true;
                }
            }

            if (hasLabel)
            {
                menuItem.SetItemLabel(viewMenuEntry.Label, true);

                if (!hasIcon)
                {
                    // Label without an icon: the text is centred; with both, the layout is left as
                    // it is.
                    menuItem.LayoutGroup.childAlignment = UnityEngine.TextAnchor.MiddleCenter;
                }
            }
        }
    }
}
