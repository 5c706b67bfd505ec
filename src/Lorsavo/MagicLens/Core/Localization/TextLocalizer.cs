/*
 * Resolves a text id to its text in three steps: the current language's id-to-text table, then the
 * default language's table, then a fallback text from the caller, or the id itself in the
 * one-argument form. It keeps the dictionary it is given, not a copy.
 */
using System.Collections.Generic;

namespace Lorsavo.MagicLens.Core.Localization
{
    /// <summary>
    /// Looks texts up in the language's table, then in the default language's table.
    /// </summary>
    public class TextLocalizer : ITextLocalizer
    {
        private readonly Dictionary<string, Dictionary<string, string>> textsByLanguage;
        private readonly string languageCode;
        private readonly string defaultLanguageCode;

        /// <param name="textsByLanguage">Language code → text id → text.</param>
        public TextLocalizer(Dictionary<string, Dictionary<string, string>> textsByLanguage, string languageCode, string defaultLanguageCode)
        {
            this.textsByLanguage = textsByLanguage;
            this.languageCode = languageCode;
            this.defaultLanguageCode = defaultLanguageCode;
        }

        public string GetText(string id)
        {
            // An unknown id comes back unchanged, so a missing text shows as its id:
            // GetText("menu_home") with no entry in either table returns "menu_home".
            return GetText(id, id);
        }

        public string GetText(string id, string defaultText)
        {
            string text;
            if (TryGetText(languageCode, id, out text) || TryGetText(defaultLanguageCode, id, out text))
            {
                return text;
            }
            return defaultText;
        }

        private bool TryGetText(string language, string id, out string text)
        {
            Dictionary<string, string> texts;
            text = null;
            // A null language (CurrentLanguageCode before any SetLanguage) or a null id counts as
            // a miss rather than reaching Dictionary.TryGetValue, which throws on a null key.
            return language != null && id != null && textsByLanguage.TryGetValue(language, out texts) && texts.TryGetValue(id, out text);
        }
    }
}
