namespace Lorsavo.MagicLens.Core.Localization
{
    /// <summary>
    /// The texts of one language.
    /// </summary>
    public interface ITextLocalizer
    {
        /// <summary>
        /// The text of the id, or the id itself when there is none.
        /// </summary>
        string GetText(string id);

        /// <summary>
        /// The text of the id, or defaultText when there is none.
        /// </summary>
        string GetText(string id, string defaultText);
    }
}
