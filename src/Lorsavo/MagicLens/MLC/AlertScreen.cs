/*
 * Thin wrapper that forwards a title and text to the AlertScreenBehaviour given at construction,
 * so callers need only this plain object to show an alert.
 */
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC
{
    public class AlertScreen
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();
        private AlertScreenBehaviour alert;

        public AlertScreen(AlertScreenBehaviour alert)
        {
            this.alert = alert;
        }

        public void ShowAlert(string title, string text)
        {
            alert.Show(title, text);
        }
    }
}
