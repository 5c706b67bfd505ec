using System;
using Lorsavo.MagicLens.Core.Async;

namespace Lorsavo.MagicLens.Core.Localization
{
    /// <summary>
    /// Holds the current language and gives its texts.
    /// </summary>
    public interface ILocalizationManager
    {
        /// <summary>
        /// Raised with the manager and the new language code after the language has changed.
        /// </summary>
        event Action<ILocalizationManager, string> LanguageChangedEvent;

        string CurrentLanguageCode { get; }

        void SetLanguage(string languageCode);

        /// <summary>
        /// The texts of the current language, resolved once the text tables are loaded.
        /// </summary>
        IPromise<ITextLocalizer> GetCurrentTextLocalizer();
    }
}
