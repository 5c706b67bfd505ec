namespace Lorsavo.MagicLens.Core.UI.WebView
{
    /// <summary>
    /// A message from a page, sent as a URL <c>uniwebview://&lt;path&gt;?&lt;args&gt;</c>.
    /// </summary>
    public class WebViewMessage
    {
        /// <summary>
        /// The message's path: what comes after <c>uniwebview://</c> up to the arguments, without slashes at its ends.
        /// </summary>
        public readonly string path;

        public WebViewMessage(string rawMessage)
        {
            int start = rawMessage.IndexOf("://");
            string rest = start >= 0 ? rawMessage.Substring(start + 3) : rawMessage;
            int queryStart = rest.IndexOf('?');
            path = (queryStart >= 0 ? rest.Substring(0, queryStart) : rest).Trim('/');
        }
    }
}
