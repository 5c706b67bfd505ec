using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC.UI;

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// The data object for:
    /// the breadcrumb button label
    /// and action which is called when it is pressed.
    /// </summary>
    public class BreadcrumbItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BreadcrumbItem"/> class.
        /// </summary>
        /// <param name="label">The label of the breadcrumb button.</param> 
        /// <param name="buttonAction">The button action.</param>
        public BreadcrumbItem(string label, UnityAction buttonAction)
        {
            Label = label;
            ButtonAction = buttonAction;
        }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the button action.
        /// </summary>
        public UnityAction ButtonAction { get; set; }
    }

    /// <summary>
    /// Shows breadcrumb items in a lazily built copy of the hierarchical menu prototype. The toggle
    /// button label shows the last added item.
    /// </summary>
    public class BreadcrumbsMenuBehaviour : MonoBehaviourWithLogger
    {
        [Inject]
        protected ILocalizationManager localizationManager;

        [SerializeField]
        UnityEngine.UI.Button breadcrumbsButton;

        [SerializeField]
        ToggleButtonIcon toggleButtonIcon;

        [SerializeField]
        UnityEngine.UI.Text breadcrumbsLabel;

        [SerializeField]
        UILayerBehaviour uiLayerBehaviour;

        private HierarchicalMenu hierarchicalMenu;
        private List<BreadcrumbItem> breadcrumbItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="BreadcrumbsMenuBehaviour"/> class.
        /// </summary>
        public BreadcrumbsMenuBehaviour()
        {
            // Created in the constructor so that AddBreadcrumb and LocalizeText work before any
            // SetBreadcrumbs.
            breadcrumbItems = new List<BreadcrumbItem>();
        }
        
		/// <summary>
		/// Gets the instance of the breadcrumbs hierarchical menu.
		/// </summary>
		public HierarchicalMenu HierarchicalMenu
		{
			get
			{
				// The first access instantiates the menu copy. Later accesses return the same
				// instance.
				if (hierarchicalMenu == null)
				{
					hierarchicalMenu = CreateBreadcrumbsMenu();
				}
				
				return hierarchicalMenu;
			}
        }

		/// <summary>
		/// Gets the breadcrumb items of the breadcrumb.
		/// </summary>
		public List<BreadcrumbItem> BreadcrumbItems
		{
			get {return breadcrumbItems;}
		}

        /// <summary>
        /// Sets the breadcrumb.
        /// </summary>
        /// <param name="breadcrumbItems">The list of breadcrumbItems.</param>
        public void SetBreadcrumbs(List<BreadcrumbItem> breadcrumbItems)
        {
            // Keeps the caller's list by reference, so later edits to it show up on the next
            // refresh. A null list throws in UpdateHierarchicalMenu.
            this.breadcrumbItems = breadcrumbItems;
            RefreshBreadcrumbMenu();
        }

        /// <summary>
        /// Adds a breadcrumb to the current breadcrumbs.
        /// </summary>
        /// <param name="label">The label of the breadcrumb.</param>
        /// <param name="buttonAction">The button action of the breadcrumb.</param>
        public BreadcrumbItem AddBreadcrumb(string label, UnityAction buttonAction)
        {
            BreadcrumbItem breadcrumb = new BreadcrumbItem(label, buttonAction);
            breadcrumbItems.Add(breadcrumb);
            RefreshBreadcrumbMenu();
            return breadcrumb;
        }

        /// <summary>
        /// Removes a breadcrumb from the current breadcrumbs.
        /// </summary>
        /// <param name="breadcrumb">The breadcrumb to remove.</param>
        public void RemoveBreadcrumb(BreadcrumbItem breadcrumb)
        {
            breadcrumbItems.Remove(breadcrumb);
            RefreshBreadcrumbMenu();
        }

		/// <summary>
		/// Refreshs the breadcrumbs.
		/// </summary>
		public void RefreshBreadcrumbMenu ()
		{
			// The rebuild waits until the menu reports it is hidden. That handler unsubscribes
			// itself, so each refresh rebuilds at most once.
			HierarchicalMenu.MenuHiddenEvent += HandleRefreshAfterMenuHidden;
			HierarchicalMenu.HideMenu();
        }

        /// <summary>
        /// Creates the breadcrumbs hierarchical menu.
        /// </summary>
        private HierarchicalMenu CreateBreadcrumbsMenu()
        {
            // Setup the breadcrumbs hierarchical menu for navigation.
            GameObject hierarchicalMenuPrototype = uiLayerBehaviour.HierarchicalMenuPrototype;

            // deactivating it here to avoid flicker on creating a copy
            hierarchicalMenuPrototype.SetActive(false);

            // The prototype stays inactive after this; only the copy is reactivated below.
            GameObject hierarchicalMenuCopy = UnityEngine.Object.Instantiate(hierarchicalMenuPrototype);
            HierarchicalMenu menu = hierarchicalMenuCopy.GetComponent<HierarchicalMenu>();
            menu.SetMenuButton(breadcrumbsButton);
            menu.MenuVisibleEvent += HandleMenuVisible;
            menu.MenuHiddenEvent += HandleMenuHidden;

            // The button image stays hidden until UpdateHierarchicalMenu finds at least one item.
            this.ShowBreadcrumbButton(false);

            // reactivating here
            hierarchicalMenuCopy.SetActive(true);
            return menu;
        }

		/// <summary>
		/// Rebuilds the breadcrumb hierarchical menu.
		/// </summary>
		private void UpdateHierarchicalMenu()
        {
			// Clearing first keeps the rebuild from duplicating earlier items.
			this.HierarchicalMenu.ResetMenuItems();

			// Fill breadcrumbs menu with new buttons and actions.
            for (int i = breadcrumbItems.Count - 1; i >= 0; --i)
            {
                // Create a new button which with fire the action when pressed.
                BreadcrumbItem item = breadcrumbItems[i];
				// Items are added newest first. LocalizeText reads MenuItems[0] as the label of
				// the button.
				hierarchicalMenu.AddMenuItem(item.Label, item.ButtonAction);
			}

            // Make sure to update hierarchical menu buttons if the language is changed.
            LocalizeText();

            // show/hide breadcrumb button
            this.ShowBreadcrumbButton(breadcrumbItems.Count > 0);
        }

        void Awake()
        {
            // Injection must happen in Awake, because OnEnable uses localizationManager straight
            // away.
            IoCContainer.Instance.BuildUp(this);
        }

        void OnEnable()
        {
            localizationManager.LanguageChangedEvent += HandleLanguageChanged;
            LocalizeText();
        }

        void OnDisable()
        {
            // Mirrors OnEnable, so a disabled object receives no language callbacks.
            localizationManager.LanguageChangedEvent -= HandleLanguageChanged;
        }

        void ShowBreadcrumbButton( bool isShow)
        {
            this.breadcrumbsButton.image.enabled = isShow;
        }

        private void LocalizeText()                 
        {
            // An empty list hides the label and returns before MenuItems[0] is indexed.
            if (breadcrumbItems.Count == 0)
            {
                breadcrumbsLabel.gameObject.SetActive(false);
                return;
            }

            // The item is captured now, so the callback uses the item that was first at call time,
            // even if it resolves later.
            HierarchicalMenuItem item = hierarchicalMenu.MenuItems.MenuItems[0];
            localizationManager.GetCurrentTextLocalizer().OnResolved(delegate(ITextLocalizer textLocalizer)
                                    {
                breadcrumbsLabel.gameObject.SetActive(true);
                // The label text is both the key and the fallback when no translation exists.
                breadcrumbsLabel.text = textLocalizer.GetText(item.LabelText, item.LabelText);
            });
        }

        private void HandleLanguageChanged(ILocalizationManager sender, string languageCode)
        {
            LocalizeText();
        }

        private void HandleMenuVisible (object sender, EventArgs e)
		{
            this.toggleButtonIcon.SetIconActive();
		}

		private void HandleMenuHidden (object sender, EventArgs e)
        {
            this.toggleButtonIcon.SetIconInactive();
        }

        private void HandleRefreshAfterMenuHidden (object sender, EventArgs e)
		{
			// Removing itself keeps later hides, such as the user closing the menu, from
			// triggering a rebuild.
			HierarchicalMenu.MenuHiddenEvent -= HandleRefreshAfterMenuHidden;
			UpdateHierarchicalMenu();
        }


    }
}
