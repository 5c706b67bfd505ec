using System;
using System.Collections.Generic;
using System.Linq;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;

namespace Lorsavo.MagicLens.Core.Localization
{
    /// <summary>
    /// Holds the current language, keeps the repository's resources in that language and gives its texts.
    /// The texts come from text tables, repository files read in order, a later table overriding an earlier one
    /// per id and language; a missing table is skipped. A table is UTF-8 text, one record a line, the cells of a
    /// line separated by tab characters. Empty lines and lines starting with '#' are skipped. The first other line
    /// names the columns: the cell "id", then one language code per cell ("id", "en", "de"). Every further line
    /// holds a text id, then its text in each language ("menu_home", "Home", "Start"); the two characters "\n" in
    /// a text stand for a line break, and an empty cell means the language has no text for the id. A text missing
    /// in the current language is taken from the default language (RepositoryLocalizer.DefaultLanguageCode).
    /// </summary>
    public class LocalizationManager : ILocalizationManager
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private readonly RepositoryLocalizer repositoryLocalizer;
        private List<string> textResourceIds;
        private IPromise<Dictionary<string, Dictionary<string, string>>> texts;

        /// <param name="defaultTextId">The text table used until SetTextLocalizerResourceIds names others.</param>
        public LocalizationManager(RepositoryLocalizer repositoryLocalizer, IUnityProvider unityProvider, string defaultTextId)
        {
            this.repositoryLocalizer = repositoryLocalizer;
            textResourceIds = new List<string> { defaultTextId };
        }

        public event Action<ILocalizationManager, string> LanguageChangedEvent;

        public string CurrentLanguageCode { get; private set; }

        /// <summary>
        /// Names the text tables, in the order they override each other; they are read on next use.
        /// </summary>
        public void SetTextLocalizerResourceIds(List<string> resourceIds)
        {
            textResourceIds = new List<string>(resourceIds);
            texts = null;
        }

        public void SetLanguage(string languageCode)
        {
            if (languageCode == CurrentLanguageCode)
            {
                return;
            }
            Log.Info("Set language: " + languageCode);
            CurrentLanguageCode = languageCode;
            repositoryLocalizer.SetLanguage(languageCode);

            Action<ILocalizationManager, string> handler = LanguageChangedEvent;
            if (handler != null)
            {
                handler(this, languageCode);
            }
        }

        public IPromise<ITextLocalizer> GetCurrentTextLocalizer()
        {
            string languageCode = CurrentLanguageCode;
            return LoadTexts().Then<ITextLocalizer>(textsByLanguage =>
                new TextLocalizer(textsByLanguage, languageCode, repositoryLocalizer.DefaultLanguageCode));
        }

        private IPromise<Dictionary<string, Dictionary<string, string>>> LoadTexts()
        {
            if (texts == null)
            {
                IRepository repository = repositoryLocalizer.GetRepository();
                IEnumerable<IPromise<string>> tables = textResourceIds.Select(id => repository.LoadText(id, false, true).Recover(e =>
                {
                    Log.Info("No text table " + id);
                    return null;
                }));
                texts = Promise.Sync(tables).Then(contents =>
                {
                    var textsByLanguage = new Dictionary<string, Dictionary<string, string>>();
                    foreach (string content in contents.Where(content => content != null))
                    {
                        ReadTable(content, textsByLanguage);
                    }
                    return textsByLanguage;
                });
            }
            return texts;
        }

        private static void ReadTable(string content, Dictionary<string, Dictionary<string, string>> textsByLanguage)
        {
            string[] languages = null;
            foreach (string line in content.Split('\n').Select(line => line.TrimEnd('\r')))
            {
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] cells = line.Split('\t');
                if (languages == null)
                {
                    languages = cells;
                    continue;
                }
                for (int i = 1; i < cells.Length && i < languages.Length; i++)
                {
                    if (cells[i].Length == 0)
                    {
                        continue;
                    }
                    Dictionary<string, string> languageTexts;
                    if (!textsByLanguage.TryGetValue(languages[i], out languageTexts))
                    {
                        languageTexts = new Dictionary<string, string>();
                        textsByLanguage[languages[i]] = languageTexts;
                    }
                    languageTexts[cells[0]] = cells[i].Replace("\\n", "\n");
                }
            }
        }
    }
}
