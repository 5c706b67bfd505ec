/*
 * Runs the header bar: it loads and sizes the logo, sets the background, wires the back, home,
 * tracker and share buttons, and keeps a breadcrumb path of header items. The path list is updated
 * regardless of the breadcrumbs menu, which mirrors it only while its object is active. Injected
 * services are filled in Start through the IoC container, while the repository is resolved on
 * first use, so SetLogo works before Start. The back button is shown only while the history stack
 * holds more than one entry, and a language change reloads the current logo sprite.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.Tracker;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC.Share;
using UnityEngine;
using UnityEngine.UI;
using Exception = System.Exception;

namespace Lorsavo.MagicLens.MLC.UI
{
    public class HeaderMenuBehaviour : MonoBehaviourWithLogger
    {
        [SerializeField] private Image imageLogo;
        [SerializeField] private RawImage backgroundImage;
        [SerializeField] private GuiSlider menuTransition;
        [SerializeField] private Image imageLogoBack;
        [SerializeField] private Button backButton;
        [SerializeField] private Button homeButton;
        [SerializeField] private Button trackerButton;
        [SerializeField] private Button shareButton;
        [SerializeField] private Button viewMenuButton;
        [SerializeField] private Button magicLensMenuButton;
        [SerializeField] private MLViewMenuBehaviour viewMenuBehaviour;
        [SerializeField] private GuiButtonGroup guiButtonGroup;
        [SerializeField] private BreadcrumbsMenuBehaviour breadcrumbsMenu;

        /// <summary>
        /// Ordered path from root to current item; PushPath appends, and PopPath removes only the
        /// last entry.
        /// </summary>
        private List<HeaderItem> headerItems;
        private IRepository Repository
        {
            get
            {
                if (this.repository == null)
                {
                    // Repository is retrieved lazily.
                    this.repository = IoCContainer.Instance.Resolve<IRepository>();
                }

                return this.repository;
            }
        }
        private ShareImage shareImage;
        /// <summary>
        /// Remembered so a language change can reload the same logo.
        /// </summary>
        private string logoResourceId;

        [Inject]
        protected LayerStackManager layerStackManager;

        [Inject]
        protected HistoryStack historyStack;

        [Inject]
        protected ITracker tracker;

        [Inject]
        protected ILocalizationManager localizationManager;

        private IRepository repository;

        [Inject]
        protected IUnityProvider unityProvider;

        [Inject]
        protected IMagicLensSetup magicLensSetup;

        public HeaderMenuBehaviour()
        {
            this.headerItems = new List<HeaderItem>();
        }

        internal HeaderBarController Controller { get; set; }

        public event EventHandler<HeaderItemArgs> ItemupClickedEvent;

        public List<HeaderItem> HeaderItems
        {
            get { return this.headerItems; }
        }

        public List<BreadcrumbItem> BreadcrumbItems
        {
            get { return this.breadcrumbsMenu.BreadcrumbItems; }
        }

        public GuiButtonGroup GuiButtonGroup
        {
            get { return this.guiButtonGroup; }
        }

        public Button BackButton
        {
            get { return this.backButton; }
        }

        public Button HomeButton
        {
            get { return this.homeButton; }
        }

        public Button TrackerButton
        {
            get { return this.trackerButton; }
        }

        public Button ShareButton
        {
            get { return this.shareButton; }
        }

        public Button ViewMenuButton
        {
            get { return this.viewMenuButton; }
        }

        public Button MagicLensMenuButton
        {
            get { return this.magicLensMenuButton; }
        }

        public BreadcrumbsMenuBehaviour BreadcrumbsMenu
        {
            get { return this.breadcrumbsMenu; }
        }

        public MLViewMenuBehaviour ViewMenuBehaviour
        {
            get { return this.viewMenuBehaviour; }
        }

        public IPromise<Sprite> SetLogo(string resourceId, float marginX1, float marginX2, float marginY1, float marginY2, bool enableBackground)
        {
            logoResourceId = resourceId;

            // resolving promise with optional real time localized resources
            var resourcePromise = Repository.LoadSprite(logoResourceId, false, true);

            // if resources were resolved successfully
            resourcePromise.OnResolved(spriteResource =>
            {
                // The load can finish after this component is destroyed; Unity's destroyed check
                // ends the callback then.
                if (!this)
                {
                    return;
                }

                this.imageLogo.sprite = spriteResource;
                // compute size delta of logo back (front) image
                var ratio = spriteResource.bounds.size.x / spriteResource.bounds.size.y;
                this.imageLogoBack.rectTransform.sizeDelta = new Vector2(
                        ratio * (this.imageLogoBack.rectTransform.sizeDelta.y - (marginY1 + marginY2))
                        + marginX1 + marginX2, this.imageLogoBack.rectTransform.sizeDelta.y);

                // move actual logo image
                this.imageLogo.rectTransform.pivot = new Vector2(0f, 0f);
                // The logo stretches over its parent rect with anchors from 0 to 1 and is inset by
                // the margins: marginX1 on the left, marginX2 on the right, marginY2 at the bottom
                // and marginY1 at the top.
                this.imageLogo.rectTransform.anchorMin = new Vector2(0f, 0f);
                this.imageLogo.rectTransform.anchorMax = new Vector2(1f, 1f);
                this.imageLogo.rectTransform.anchoredPosition = new Vector2(marginX1, marginY2);
                this.imageLogo.rectTransform.sizeDelta = new Vector2(-marginX2 - marginX1, -marginY2 - marginY1);

                // hide/show logo background as needed
                this.imageLogoBack.enabled = enableBackground;
            });

            // if resources failed to load
            resourcePromise.Catch(e =>
            {
                // On failure both logo images are hidden and the error is rethrown from the
                // handler.
                this.imageLogo.enabled = false;
                this.imageLogoBack.enabled = false;
                throw e;
            });


            // allow chaining
            return resourcePromise;
        }

        public void SetBackground(Texture background)
        {
            this.backgroundImage.texture = background;
            // The breadcrumbs' hierarchical menu gets the same texture only while the breadcrumbs
            // object is active.
            if (this.breadcrumbsMenu.gameObject.activeSelf)
            {
                this.breadcrumbsMenu.HierarchicalMenu.SetBackground(background);
            }
        }

        public void Show()
        {
            this.menuTransition.Show();
        }

        public void Hide()
        {
            this.menuTransition.Hide();
        }

        public HeaderItem PushPath(string label, Action<HeaderItem> itemAction)
        {
            // The item is always recorded; a breadcrumb is added only while the breadcrumbs menu
            // is active, and clicking it runs HandleHeaderItemClicked for this item.
            var headerItem = new HeaderItem(label, itemAction);
            headerItems.Add(headerItem);

            if (this.breadcrumbsMenu.gameObject.activeSelf)
            {
                this.breadcrumbsMenu.AddBreadcrumb(label, () =>
                {
                    HandleHeaderItemClicked(headerItem);
                });
            }

            return headerItem;
        }

        public void PopPath(HeaderItem headerItem)
        {
            if (headerItems.Count == 0)
            {
                return;
            }

            var headerItemIndex = headerItems.Count - 1;

            // Only the last item is removed; passing any other item leaves the path unchanged.
            if (headerItem == headerItems[headerItemIndex])
            {
                headerItems.RemoveAt(headerItemIndex);

                if (this.breadcrumbsMenu.gameObject.activeSelf)
                {
                    // The breadcrumb at the same index is removed, matching the one breadcrumb per
                    // header item that PushPath adds while the menu is active.
                    var breadcrumb = this.breadcrumbsMenu.BreadcrumbItems[headerItemIndex];
                    this.breadcrumbsMenu.RemoveBreadcrumb(breadcrumb);
                }
            }
        }

        public void ResetPath(List<HeaderItem> headerItems, List<BreadcrumbItem> breadcrumbItems)
        {
            // The passed list itself becomes the path that later PushPath and PopPath calls
            // modify; breadcrumbs are replaced only while the menu is active.
            this.headerItems = headerItems;

            if (this.breadcrumbsMenu.gameObject.activeSelf)
            {
                this.breadcrumbsMenu.SetBreadcrumbs(breadcrumbItems);
            }
        }

        private void HandleButtonBackClick()
        {
            // Executes the top history entry when Peek returns one.
            var item = this.historyStack.Peek();
            if (item != null)
            {
                item.Execute();
            }
        }

        private void HandleHomeButtonClick()
        {
            this.magicLensSetup.MagicLensApp.Menu.BackToHome();
        }

        private void HandleTrackerButtonClick()
        {
            this.magicLensSetup.MagicLensApp.Menu.ToggleTrackerStartPause();
        }

        private void HandleButtonShareClick()
        {
            this.shareImage.ShareScreenshot();
        }

        private void HandleHeaderItemClicked(HeaderItem headerItem)
        {
            // Runs actions from the end of the path back to the clicked item, inclusive: with
            // items A, B, C, D and B clicked, D, C and B run in that order. Items are not removed
            // here.
            var startIndex = headerItems.IndexOf(headerItem);
            for (int index = headerItems.Count - 1; index >= startIndex; index--)
            {
                headerItems[index].InvokeAction();
            }
        }

        private void HandleStack_EventChanged(object sender, EventArgs e)
        {
            UpdateBackButton();
        }

        private void UpdateBackButton()
        {
            // With one entry or none the back button is hidden; two or more show it.
            if (historyStack.Count > 1)
            {
                this.GuiButtonGroup.ShowButton(BackButton);
            }
            else
            {
                this.GuiButtonGroup.HideButton(BackButton);
            }
        }

        private void Start()
        {
            // BuildUp must come first, because every step below uses injected services.
            IoCContainer.Instance.BuildUp(this);
            // Removing the handler before adding it keeps exactly one subscription if this runs
            // again.
            this.localizationManager.LanguageChangedEvent -= HandleLanguageChangedEvent;
            this.localizationManager.LanguageChangedEvent += HandleLanguageChangedEvent;
            
            // Created here rather than in the constructor because it needs the injected services.
            this.shareImage = new ShareImage(this.unityProvider, this.localizationManager);
            this.backButton.onClick.AddListener(this.HandleButtonBackClick);
            this.homeButton.onClick.AddListener(this.HandleHomeButtonClick);
            this.trackerButton.onClick.AddListener(this.HandleTrackerButtonClick);
            this.shareButton.onClick.AddListener(this.HandleButtonShareClick);

            // clean up and add event handler for the history stack
            this.historyStack.EventChanged -= HandleStack_EventChanged;
            this.historyStack.EventChanged += HandleStack_EventChanged;
            // Applies the back button state for the current history once, before any change event
            // arrives.
            UpdateBackButton();
        }

        private void HandleLanguageChangedEvent(ILocalizationManager sender, string languageCode)
        {
            // Reloads only the sprite for the last logo id; the sizes computed in SetLogo are
            // kept.
            Repository.LoadSprite(logoResourceId, false, true).OnResolved(spriteResource =>
            {
                if (!this)
                {
                    return;
                }

                this.imageLogo.sprite = spriteResource;
            });
        }
    }
}
