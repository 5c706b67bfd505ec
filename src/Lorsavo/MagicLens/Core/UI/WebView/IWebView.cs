using System;

namespace Lorsavo.MagicLens.Core.UI.WebView
{
    /// <summary>
    /// An embedded browser view: its page's events and the scripts run in it.
    /// </summary>
    public interface IWebView
    {
        /// <summary>
        /// Raised when the user closed the view.
        /// </summary>
        event EventHandler ClosedEventHandler;

        /// <summary>
        /// Raised when the page has loaded.
        /// </summary>
        event EventHandler LoadingFinishedEvent;

        /// <summary>
        /// Raised for each <c>uniwebview://&lt;path&gt;?&lt;args&gt;</c> message the page sends.
        /// </summary>
        event EventHandler<MessageEventArgs> OnReceivedMessageEvent;

        /// <summary>
        /// Raised with the result of a script run by <see cref="EvaluatingJavaScript"/>.
        /// </summary>
        event EventHandler<EvalJavaScriptEventArgs> EvalJavaScriptFinishedEvent;

        /// <summary>
        /// Runs the script in the page; its result comes with <see cref="EvalJavaScriptFinishedEvent"/>.
        /// </summary>
        void EvaluatingJavaScript(string script);

        /// <summary>
        /// Deletes the browser's cache and cookies.
        /// </summary>
        void CleanCache();
    }
}
