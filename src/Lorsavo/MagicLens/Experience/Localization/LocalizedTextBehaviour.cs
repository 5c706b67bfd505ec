/*
 * Base for behaviours that write the text for textId in the current language through SetText and
 * rewrite it on each language change. The localization manager is resolved lazily, and only once
 * the IoC container is initialized; until then Localize does nothing.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using UnityEngine;

namespace Lorsavo.MagicLens.Experience.Localization
{
    /// <summary>
    /// Shows the text of a text id in the current language and shows it anew whenever the language changes.
    /// The id comes from the scene (textId) or from SetTextId.
    /// </summary>
    public abstract class LocalizedTextBehaviour : MonoBehaviour
    {
        [SerializeField]
        private string textId;

        private ILocalizationManager localizationManager;

        private ILocalizationManager LocalizationManager
        {
            get
            {
                // Resolution and subscription happen together, once, so OnDestroy has an event to
                // detach from exactly when the field is set.
                if (IoCContainer.IsInitialized && this.localizationManager == null)
                {
                    this.localizationManager = IoCContainer.Instance.Resolve<ILocalizationManager>();
                    this.localizationManager.LanguageChangedEvent += HandleLanguageChanged;
                }
                return this.localizationManager;
            }
        }

        public void SetTextId(string id)
        {
            this.textId = id;
            // This runs even before Start, and Start then localizes again.
            Localize();
        }

        protected abstract void SetText(string text);

        private void Start()
        {
            Localize();
        }

        private void OnDestroy()
        {
            if (this.localizationManager != null)
            {
                this.localizationManager.LanguageChangedEvent -= HandleLanguageChanged;
            }
        }

        private void Localize()
        {
            string id = this.textId;
            if (string.IsNullOrEmpty(id) || LocalizationManager == null)
            {
                return;
            }
            LocalizationManager.GetCurrentTextLocalizer().OnResolved(textLocalizer =>
            {
                // The lookup completes later, so this check skips a destroyed behaviour (a
                // destroyed Unity object tests false) and skips a result for an id that SetTextId
                // has since replaced.
                if (this && this.textId == id)
                {
                    SetText(textLocalizer.GetText(id));
                }
            });
        }

        private void HandleLanguageChanged(ILocalizationManager sender, string languageCode)
        {
            Localize();
        }
    }
}
