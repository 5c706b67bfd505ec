using System;

namespace Lorsavo.MagicLens.Core.UI.WebView
{
    /// <summary>
    /// A message a web view's page sent.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public readonly WebViewMessage message;

        public MessageEventArgs(WebViewMessage message)
        {
            this.message = message;
        }
    }
}
