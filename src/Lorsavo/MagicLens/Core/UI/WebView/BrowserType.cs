namespace Lorsavo.MagicLens.Core.UI.WebView
{
    /// <summary>
    /// Which browser shows a web view's pages.
    /// </summary>
    public enum BrowserType
    {
        /// <summary>The platform's own web view (mobile devices).</summary>
        Native,

        /// <summary>A browser embedded in the app (desktop).</summary>
        Embedded
    }
}
