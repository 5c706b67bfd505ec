using System.Linq;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// Maps resource ids to their language variants. The variant of "<dir>/<name>.<ext>" for a language is
    /// "<dir>/<name>_<lang>.<ext>" (of an id without extension "<id>_<lang>"), e.g. "images/logo_de.png", the same
    /// naming as the file browser's "browser/files_<lang>". An id resolves to the variant of the current language
    /// if that file exists, else to the variant of the default language if that exists, else to itself.
    /// The localization manager sets the current language; SetResourceMappersForDefaultLanguage the default one.
    /// </summary>
    public class RepositoryLocalizer
    {
        private readonly IRepository localizedRepository;
        private string languageCode;

        public RepositoryLocalizer(IRepository repository)
        {
            localizedRepository = new LocalizedRepository(repository, this);
        }

        public string DefaultLanguageCode { get; private set; }

        public static void SetResourceMappersForDefaultLanguage(RepositoryLocalizer repositoryLocalizer, string languageCode)
        {
            repositoryLocalizer.DefaultLanguageCode = languageCode;
        }

        /// <summary>
        /// The repository whose ids resolve to their language variants.
        /// </summary>
        public IRepository GetRepository()
        {
            return localizedRepository;
        }

        internal void SetLanguage(string languageCode)
        {
            this.languageCode = languageCode;
        }

        internal string MapResourceId(string resourceId, IRepository repository)
        {
            if (string.IsNullOrEmpty(resourceId))
            {
                return resourceId;
            }
            // The current language is tried before the default one. A null or empty language is
            // skipped.
            string variantId = new[] { languageCode, DefaultLanguageCode }
                .Where(language => !string.IsNullOrEmpty(language))
                .Select(language => GetVariantId(resourceId, language))
                .FirstOrDefault(id => repository.GetFilePath(id) != null);
            return variantId ?? resourceId;
        }

        private static string GetVariantId(string resourceId, string languageCode)
        {
            int extensionStart = resourceId.LastIndexOf('.');
            // No dot in the file name, or only a leading one, counts as no extension. So "a.b/c"
            // becomes "a.b/c_de" and "dir/.cfg" becomes "dir/.cfg_de", while "images/logo.png"
            // becomes "images/logo_de.png".
            if (extensionStart <= resourceId.LastIndexOf('/') + 1)
            {
                return resourceId + "_" + languageCode;
            }
            return resourceId.Substring(0, extensionStart) + "_" + languageCode + resourceId.Substring(extensionStart);
        }
    }
}
