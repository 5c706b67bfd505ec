/*
 * Opens a URL after localizing it: Execute waits for the current text localizer to resolve and
 * then calls OpenURL. The stored url doubles as the localization key, and a null or empty
 * translation falls back to the url itself.
 */
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC
{
    public class ActionOpenURL : IExecutable
    {
        [Inject]
        protected ILocalizationManager localizationManager;
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private string url;

        public ActionOpenURL (string url)
        {
            IoCContainer.Instance.BuildUp(this);
            this.url = url;
        }

        public void Execute ()
        {
            localizationManager.GetCurrentTextLocalizer().OnResolved(OpenURL);
        }

        private void OpenURL(ITextLocalizer localizer)
        {
            string localizedUrl = localizer.GetText(url);
            localizedUrl = string.IsNullOrEmpty(localizedUrl) ? url : localizedUrl;
            // A badly formed absolute URL only logs a warning; it is still passed to
            // Application.OpenURL.
            if (!System.Uri.IsWellFormedUriString(localizedUrl, System.UriKind.Absolute))
            {
                Log.WarnFormat("Miss formed url {0}", localizedUrl);
            }

            Log.InfoFormat("Open URL {0}", localizedUrl);
            UnityEngine.Application.OpenURL(localizedUrl);
        }
    }
}
