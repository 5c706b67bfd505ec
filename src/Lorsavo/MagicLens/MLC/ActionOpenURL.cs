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
            string locatedURL = localizer.GetText(url);
            locatedURL = string.IsNullOrEmpty(locatedURL) ? url : locatedURL;
            if (!System.Uri.IsWellFormedUriString(locatedURL, System.UriKind.Absolute))
            {
                Log.WarnFormat("Miss formed url {0}", locatedURL);
            }

            Log.InfoFormat("Open URL {0}", locatedURL);
            UnityEngine.Application.OpenURL(locatedURL);
        }
    }
}
