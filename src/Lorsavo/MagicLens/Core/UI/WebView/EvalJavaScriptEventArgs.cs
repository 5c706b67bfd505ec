using System;

namespace Lorsavo.MagicLens.Core.UI.WebView
{
    /// <summary>
    /// The result of a script run in a web view.
    /// </summary>
    public class EvalJavaScriptEventArgs : EventArgs
    {
        public readonly string result;

        public EvalJavaScriptEventArgs(string result)
        {
            this.result = result;
        }
    }
}
