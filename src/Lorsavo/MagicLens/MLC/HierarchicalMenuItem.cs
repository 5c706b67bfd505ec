/*
 * A single menu row: a button with an optional label and icon, a background that can be
 * highlighted, a divider and an optional nested submenu list. Items are pooled and reused, so
 * ResetItem returns one to a blank, inactive state and the setters fill it again. The label text
 * and icon id are stored so that, while the item is enabled, a language change localizes the label
 * again through the localization manager and reloads the icon from the repository. Each method
 * that needs the localization manager or repository gets them lazily from the IoC container, not
 * only Awake.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    public class HierarchicalMenuItem : MonoBehaviourWithLogger
    {        
        [SerializeField]
        private RectTransform rectTransform = null;

        [SerializeField]
        private Image backgroundImage = null;
        
        [SerializeField]
        private Button button = null;

        [SerializeField]
        private Image iconImage = null;
        
        [SerializeField]
        private Text label = null;

        [SerializeField]
        private HorizontalLayoutGroup layoutGroup = null;

        [SerializeField]
        private Image dividerImage = null;

        /// <summary>
        /// Background color that HighlightItem(true) applies.
        /// </summary>
        [SerializeField]
        private Color highlightColor;

        /// <summary>
        /// May be null; every method that uses it checks first.
        /// </summary>
        [SerializeField]
        private HierarchicalMenuItems subMenu = null;

        private IRepository repository = null;
        private ILocalizationManager localizationManager = null;
        /// <summary>
        /// Background color captured on the first HighlightItem call and restored by
        /// HighlightItem(false); null until that first call.
        /// </summary>
        private Color? defaultColor = null;
        /// <summary>
        /// When true, LabelText is passed through the text localizer instead of being shown as it
        /// is, and IconResourceId is reloaded on a language change.
        /// </summary>
        private bool isItemLocalized = false;

        public string IconResourceId { get; private set; }

        public string LabelText { get; private set; }

        public RectTransform RectTransform
        {
            get
            {
                return rectTransform;
            }
        }

        public Image BackgroundImage
        {
            get
            {
                return backgroundImage;
            }
        }
        
        public Button Button
        {
            get
            {
                return button;
            }
        }

        public Image IconImage
        {
            get
            {
                return iconImage;
            }
        }
        
        public Text Label
        {
            get
            {
                return label;
            }
        }

        public Image DividerImage
        {
            get
            {
                return dividerImage;
            }
        }

        public HorizontalLayoutGroup LayoutGroup
        {
            get
            {
                return layoutGroup;
            }
        }        

        public HierarchicalMenuItems SubMenu
        {
            get
            {
                return subMenu;
            }
        }

        public void ResetItem()
        {
            // Called first so the saved default color comes back before the item is reused.
            HighlightItem(false);
            gameObject.SetActive(false);
            // Removes all click handlers so a reused item doesn't pile up old ones.
            Button.onClick.RemoveAllListeners();
            
            if (subMenu != null)
            {
                subMenu.ResetItems();
                subMenu.gameObject.SetActive(false);
            }

            label.fontSize = 26;
            // Best-fit text may then not grow past the reset size of 26.
            label.resizeTextMaxSize = label.fontSize;
            label.alignment = TextAnchor.MiddleLeft;
            label.gameObject.SetActive(false);
            iconImage.gameObject.SetActive(false);
            isItemLocalized = false;
            layoutGroup.childAlignment = TextAnchor.MiddleLeft;
            LabelText = null;
            IconResourceId = null;
        }

        public void SetItemLabelPadding(float left, float right, float top, float bottom)
        {            
            // The casts drop fractions, so 12.7 becomes 12. The same padding is passed on into the
            // submenu.
            layoutGroup.padding.left = (int)left;
            layoutGroup.padding.right = (int)right;
			layoutGroup.padding.top = (int)top;
			layoutGroup.padding.bottom = (int)bottom;

            if (subMenu != null)
            {
                subMenu.SetItemLabelPadding(left, right, top, bottom);
            }
        }

        /// <summary>
        /// isLocalized defaults to true, so the text is treated as a localization key unless the
        /// caller passes false.
        /// </summary>
        public void SetItemLabel(string labelText, bool isLocalized = true)
        {
            LabelText = labelText;
            isItemLocalized = isLocalized;
            label.gameObject.SetActive(true);
            
            if (isItemLocalized)
            {
                // The label text is set inside LocalizeText's resolve callback, which may run
                // later.
                LocalizeText();
            }
            else
            {
                label.text = labelText;
            }
        }

        public void SetItemIcon(Sprite sprite)
        {
            iconImage.sprite = sprite;
            iconImage.gameObject.SetActive(true);
        }

        public void SetItemIconResource(string iconResourceId, bool isLocalized = true)
        {
            ResolveDependencies();
            // This also overwrites isItemLocalized, which governs the label as well as the icon.
            isItemLocalized = isLocalized;
            IconResourceId = iconResourceId;

            repository.LoadSprite(iconResourceId, false, true)
                      .Then(sprite => 
                      {
                          SetItemIcon(sprite);
                          return sprite;
                      })
                      .Catch(exception =>
                      {
                          // On failure only the error is logged, and the icon keeps whatever
                          // sprite it had.
                          Log.Error("Can not find the icon with the id: " + iconResourceId, exception);
                      });                        
        }

        public void AddButtonAction(UnityAction buttonAction)
        {
            Button.onClick.AddListener(buttonAction);
        }

        public void HighlightItem(bool isHighlight)
        {
            if (defaultColor == null)
            {
                // Captured lazily, so the first call records whatever color the background has at
                // that moment.
                defaultColor = backgroundImage.color;
            }

            if (isHighlight)
            {
                backgroundImage.color = highlightColor;
            }
            else
            {
                backgroundImage.color = (Color)defaultColor;
            }
        }

        private void Awake()
        {
            ResolveDependencies();
        }

        private void OnEnable()
        {
            // Localizing on enable picks up a language change that happened while the item was
            // disabled. Subscribing here, and unsubscribing in OnDisable, means inactive pooled
            // items don't react.
            LocalizeText();
            localizationManager.LanguageChangedEvent += HandleLanguageChanged;
        }

        private void OnDisable()
        {
            localizationManager.LanguageChangedEvent -= HandleLanguageChanged;
        }

        private void ResolveDependencies()
        {
            if (localizationManager == null)
            {
                localizationManager = IoCContainer.Instance.Resolve<ILocalizationManager>();
            }
            
            if (repository == null)
            {
                repository = IoCContainer.Instance.Resolve<IRepository>();
            }
        }

        private void LocalizeText()
        {
            ResolveDependencies();

            // Localizes only when the flag is set, a current language exists and the label is not
            // empty; otherwise the label keeps its text.
            if (isItemLocalized && localizationManager.CurrentLanguageCode != null &&
                !string.IsNullOrEmpty(LabelText))
            {
                // if the process of loading the language pack is in progress,
                // the localized text will be resolved when it successfully loaded
                //
                localizationManager.GetCurrentTextLocalizer().OnResolved(textLocalizer =>
                {
                    string localizedText = textLocalizer.GetText(LabelText, LabelText);
                    // Set again before the text changes, so best-fit stays capped at the current
                    // font size.
                    label.resizeTextMaxSize = label.fontSize;
                    label.text = localizedText;
                });
            }
        }

        private void LocalizeIcon()
        {
            // Reloads only localized items that have an icon id. The reload goes through
            // SetItemIconResource with its default of true, so the item stays localized.
            if (!isItemLocalized || string.IsNullOrEmpty(IconResourceId))
            {
                return;
            }

            SetItemIconResource(IconResourceId);
        }

        private void HandleLanguageChanged(ILocalizationManager sender, string languageCode)
        {                        
            LocalizeText();
            LocalizeIcon();
        }

        private string NewLineSymbol = "\n";        
    }
}
