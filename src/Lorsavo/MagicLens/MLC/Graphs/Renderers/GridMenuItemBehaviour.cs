/*
 * Shows one grid menu item as a background (a loaded thumbnail sprite or a plain color), an icon
 * and a localized label, and turns taps into the node's action plus a click event. The repository
 * and localization manager are resolved lazily and stay null while the IoC container is not
 * initialized. A language change re-applies the current item.
 */
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.Repository;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class GridMenuItemBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Number of leading label characters shown as thumbnail text on color backgrounds.
        /// </summary>
        private const int ThumbnailTextLength = 5;

        private IRepository repository;
        private ILocalizationManager localizationManager;

        [SerializeField]
        private Image icon;
        [SerializeField]
        private Image background;
        [SerializeField]
        private Text thumbnailText;
        [SerializeField]
        private Text label;
        [SerializeField]
        private TapBehaviour tapBehaviour;
        [SerializeField]
        private bool interactable = true;

        private GridMenuItem item;

        public event EventHandler MenuItemClickedEvent;

        public bool Interactable
        {
            get
            {
                return this.interactable;
            }
            set
            {
                this.interactable = value;
            }
        }

        /// <summary>
        /// Resolves once the container is up; until then it returns null without caching.
        /// </summary>
        private IRepository Repository
        {
            get
            {
                if (IoCContainer.IsInitialized && this.repository == null)
                {
                    this.repository = IoCContainer.Instance.Resolve<IRepository>();
                }

                return this.repository;
            }
        }

        private ILocalizationManager LocalizationManager
        {
            get
            {
                if (IoCContainer.IsInitialized && this.localizationManager == null)
                {
                    this.localizationManager = IoCContainer.Instance.Resolve<ILocalizationManager>();
                }
                return this.localizationManager;
            }
        }

        /// <summary>
        /// Subscribes to language changes only when a localization manager can already be resolved
        /// at Awake.
        /// </summary>
        public void Awake()
        {
            this.tapBehaviour.OnTapEvent.AddListener(HandleButtonClickedEvent);
            var localizationManager = this.LocalizationManager;
            if (localizationManager != null)
            {
                localizationManager.LanguageChangedEvent += HandleLanguageChangedEvent;
            }
        }

        private void HandleLanguageChangedEvent(ILocalizationManager sender, string languageCode)
        {
            if (this.item != null)
            {
                this.SetMenuItem(this.item);
            }
        }

        /// <summary>
        /// With no thumbnail, the color background turns on the thumbnail text before SetLabelText
        /// runs, so UpdateLabel fills it. A thumbnail sprite loads asynchronously instead.
        /// </summary>
        public void SetMenuItem(GridMenuItem item)
        {
            this.item = item;

            if (string.IsNullOrEmpty(item.Thumbnail))
            {
                this.SetBackground(item.BackgroundColor, item.Label);
            }
            else
            {
                this.Repository.LoadSprite(item.Thumbnail, generateMipMaps: false, uncompressed: true).OnResolved(
                    (Sprite s) =>
                    {
                        // Drops a late load that finishes after a different item has been set on
                        // this cell.
                        if (this.item == item)
                        {
                            this.SetBackground(s);
                        }
                    }
                    );
            }

            this.SetLabelText(item.Label);
            this.icon.sprite = item.Icon;
        }

        /// <summary>
        /// The localizer arrives asynchronously; when it has no translation, the raw text is used.
        /// With no localization manager, the text is applied at once.
        /// </summary>
        public void SetLabelText(string text)
        {
            var localizationManager = this.LocalizationManager;

            if (localizationManager != null)
            {
                // Update label with localized text.
                localizationManager.GetCurrentTextLocalizer().OnResolved(
                    (ITextLocalizer tl) =>
                    {
                        string localized = tl.GetText(text);
                        UpdateLabel(localized ?? text);
                    }
                    );
            }
            else
            {
                UpdateLabel(text);
            }
        }

        public void SetBackground(Color color, string text)
        {
            this.background.sprite = null;
            this.background.color = color;

            this.thumbnailText.gameObject.SetActive(true);
        }

        public void SetBackground(Sprite backgroundImage)
        {
            this.background.sprite = backgroundImage;
            this.background.color = Color.white;
            this.thumbnailText.text = string.Empty;
            this.thumbnailText.gameObject.SetActive(false);
        }

        private void UpdateLabel(string text)
        {
            const int MaxTextLength = 28;
            // Labels over 28 characters are cut to 25 plus "...", keeping the total at 28; a
            // 30-character label shows its first 25 characters and the ellipsis.
            this.label.text = text.Length > MaxTextLength ? text.Substring(0, MaxTextLength - 3) + "..." : text;

            if (this.thumbnailText.gameObject.activeSelf)
            {
                // Shows at most the first five characters, or the whole text if it is shorter.
                this.thumbnailText.text = text.Substring(0, Mathf.Min(GridMenuItemBehaviour.ThumbnailTextLength, text.Length));
            }
        }

        /// <summary>
        /// When not interactable, neither the node action runs nor the click event fires.
        /// </summary>
        private void HandleButtonClickedEvent(PointerEventData eventData)
        {
            if (!this.interactable)
            {
                return;
            }

            if (this.item != null && this.item.Node.ActionItem != null)
            {
                this.item.Node.ActionItem.Execute();
            }

            this.OnMenuItemClicked();
        }

        private void OnMenuItemClicked()
        {
            // Copied to a local so that the null check and the call see the same delegate.
            var handler = this.MenuItemClickedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
