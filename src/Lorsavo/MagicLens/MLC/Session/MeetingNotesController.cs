/*
 * Opens the meeting notes page in a web view layer and ties it to one MeetingNotes object and to
 * the history stack. Show acquires the layer, subscribes to its events and pushes a hide entry.
 * The JavaScript result that follows a close message is stored as the notes before that entry
 * runs. HandleFadeOutNoReturn undoes Show step by step, so Show can open the page again.
 */
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UI.WebView;

namespace Lorsavo.MagicLens.MLC.Session
{
    /// <summary>
    /// Shows the meeting notes page "meetingDataForm/index.html" in the web view layer. When the page has loaded
    /// it gets the notes with <c>setNotes("&lt;URI-escaped text&gt;", &lt;select all&gt;)</c>; its message
    /// <c>uniwebview://close</c> makes the controller read the notes back with <c>getNotes()</c> (URI-escaped
    /// text) and close the page. Back closes it without reading them.
    /// </summary>
    public class MeetingNotesController
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private const string PageUrl = "meetingDataForm/index.html";
        private const string JsSetNotes = "setNotes(\"{0}\", {1})";
        private const string JsGetNotes = "getNotes()";
        private const string MessageClose = "close";

        private readonly LayerStackManager layerStackManager;
        private readonly HistoryStack historyStack;
        private readonly ActionHideLayer hideAction;
        private MeetingNotes meetingNotes;
        private WebViewLayer webViewLayer;
        private bool readingNotes;

        public MeetingNotesController(LayerStackManager layerStackManager, HistoryStack historyStack)
        {
            this.layerStackManager = layerStackManager;
            this.historyStack = historyStack;
            hideAction = new ActionHideLayer(layerStackManager);
        }

        public void Initialize(MeetingNotes meetingNotes, MagicLensApp magicLensApp)
        {
            this.meetingNotes = meetingNotes;
        }

        public void Show()
        {
            // A non-null layer means the page is already open, so a second Show neither acquires
            // another layer nor pushes a second hide entry.
            if (webViewLayer != null)
            {
                return;
            }
            webViewLayer = layerStackManager.AcquireLayer<WebViewLayer>();
            webViewLayer.FadeOutNoReturnEvent += HandleFadeOutNoReturn;
            webViewLayer.WebView.LoadingFinishedEvent += HandleLoadingFinished;
            webViewLayer.WebView.OnReceivedMessageEvent += HandleReceivedMessage;
            webViewLayer.WebView.EvalJavaScriptFinishedEvent += HandleEvalJavaScript;

            webViewLayer.Show(PageUrl);
            // The same ActionHideLayer instance is pushed every time, which lets
            // HandleFadeOutNoReturn recognise its own entry by reference.
            historyStack.Push(hideAction);
        }

        private void HandleLoadingFinished(object sender, System.EventArgs e)
        {
            webViewLayer.WebView.LoadingFinishedEvent -= HandleLoadingFinished;
            // The text goes between the quotes unchanged, so it must already be URI-escaped; a
            // null Text formats as an empty string. SelectAll is consumed and is false after this
            // call.
            webViewLayer.WebView.EvaluatingJavaScript(string.Format(JsSetNotes, meetingNotes.Text, meetingNotes.SelectAll ? "true" : "false"));
            meetingNotes.SelectAll = false;
        }

        private void HandleReceivedMessage(object sender, MessageEventArgs e)
        {
            if (e.message.path == MessageClose)
            {
                // The flag marks the next JavaScript result as the notes, because other
                // evaluations, such as setNotes, can raise the same event.
                readingNotes = true;
                webViewLayer.WebView.EvaluatingJavaScript(JsGetNotes);
            }
        }

        private void HandleEvalJavaScript(object sender, EvalJavaScriptEventArgs e)
        {
            if (readingNotes)
            {
                readingNotes = false;
                // The result replaces Text as returned, still URI-escaped, and only then is the
                // layer hidden.
                meetingNotes.Text = e.result;
                Log.Info("Meeting notes saved");
                hideAction.Execute();
            }
        }

        private void HandleFadeOutNoReturn(object sender, MLLayerStack.LayerStackArgs e)
        {
            // After hideAction.Execute the entry is still on top and is popped here; if anything
            // else is on top, the stack is left alone.
            if (historyStack.Peek() == hideAction)
            {
                historyStack.Pop();
            }
            webViewLayer.FadeOutNoReturnEvent -= HandleFadeOutNoReturn;
            webViewLayer.WebView.LoadingFinishedEvent -= HandleLoadingFinished;
            webViewLayer.WebView.OnReceivedMessageEvent -= HandleReceivedMessage;
            webViewLayer.WebView.EvalJavaScriptFinishedEvent -= HandleEvalJavaScript;
            layerStackManager.Release<WebViewLayer>(webViewLayer);
            webViewLayer = null;
            // Resetting the flag keeps a close that was cut short by the fade-out from marking a
            // later page's first result as the notes.
            readingNotes = false;
        }
    }
}
