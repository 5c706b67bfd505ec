/*
 * Wraps a FileBrowser as an IExecutable. Each Execute call hides the browser passed to the
 * constructor, so the same action can be run repeatedly.
 */
using Lorsavo.MagicLens.Core.UI;
using Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC.Browser {
    /// <summary>
    /// Hides the file browser.
    /// </summary>
    public class ActionHideFileBrowser : IExecutable {
        FileBrowser fileBrowser;
        static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        public ActionHideFileBrowser(FileBrowser fileBrowser) {
            this.fileBrowser = fileBrowser;
        }

        public void Execute() {
            this.fileBrowser.Hide();
        }
    }
}
