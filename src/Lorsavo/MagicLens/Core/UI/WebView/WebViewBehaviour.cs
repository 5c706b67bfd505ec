// Stand-in for the embedded browser (a UniWebView-style native web view) behind WebViewBehaviour: headless. It
// loads the page (an http(s) URL fetched with WWW, or a local file, relative paths under streamingAssets, that
// must exist) and raises LoadingFinishedEvent in a later frame. What the page sends is host input:
// ReceiveMessage("uniwebview://<path>?<args>"), ReceiveScriptResult(result) and ReceiveClose() (the user closed
// the view). Scripts it is asked to evaluate are kept in EvaluatedScripts and printed.
using System;
using System.Collections.Generic;
using System.IO;
using Lorsavo.MagicLens.Core.Logger;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UI.WebView
{
    /// <summary>
    /// The web view component: shows pages inside its rect, minus the insets.
    /// </summary>
    public class WebViewBehaviour : MonoBehaviour, IWebView
    {
        private static readonly Logger.ILogger Log = LoggerFactory.GetLoggerForClass();

        [SerializeField]
        private BrowserType browserType;

        private readonly List<string> evaluatedScripts = new List<string>();
        private Color backgroundColor = Color.white;
        private RectOffset insets = new RectOffset();
        private string loadingPath;
        private WWW loadingRequest;
        /// <summary>
        /// The frame in which the load began. A local file finishes only in a later frame, so
        /// LoadingFinishedEvent is never raised from inside LoadWebView.
        /// </summary>
        private int loadingFrame;

        public event EventHandler ClosedEventHandler;

        public event EventHandler LoadingFinishedEvent;

        public event EventHandler<MessageEventArgs> OnReceivedMessageEvent;

        public event EventHandler<EvalJavaScriptEventArgs> EvalJavaScriptFinishedEvent;

        public IWebView WebView
        {
            get { return this; }
        }

        public BrowserType BrowserType
        {
            get { return browserType; }
        }

        /// <summary>
        /// The page shown or being loaded, null when the view is closed.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// Every script evaluated so far, oldest first.
        /// </summary>
        public IList<string> EvaluatedScripts
        {
            get { return evaluatedScripts; }
        }

        /// <summary>
        /// Makes the view ready for a page: no page shown or loading.
        /// </summary>
        public void Initialize()
        {
            // Dropping the pending request and path means a load that was still running raises no
            // LoadingFinishedEvent after a close.
            Url = null;
            loadingPath = null;
            loadingRequest?.Dispose();
            loadingRequest = null;
        }

        public void LoadWebView(string url)
        {
            Log.Info("Load " + url);
            Url = url;
            // A new load replaces any earlier pending one, so only the latest url can finish.
            loadingFrame = Time.frameCount;
            loadingRequest?.Dispose();
            loadingRequest = null;
            loadingPath = null;
            if (url.StartsWith("http://") || url.StartsWith("https://"))
            {
                loadingRequest = new WWW(url);
            }
            else
            {
                loadingPath = url.StartsWith("file://") ? new Uri(url).LocalPath : Path.Combine(Application.streamingAssetsPath, url);
            }
        }

        public void CloseWebView()
        {
            Log.Info("Close " + Url);
            Initialize();
        }

        public void SetBackgroundColor(Color color)
        {
            backgroundColor = color;
        }

        public void SetInsets(int top, int left, int bottom, int right)
        {
            insets = new RectOffset(left, right, top, bottom);
        }

        public void EvaluatingJavaScript(string script)
        {
            Log.Info("Evaluate " + script);
            evaluatedScripts.Add(script);
        }

        public void CleanCache()
        {
            Log.Info("Clean cache");
        }

        #region Host input (what the page and the user do)

        /// <summary>
        /// The page sent a message, e.g. "uniwebview://close".
        /// </summary>
        public void ReceiveMessage(string rawMessage)
        {
            // The handler is copied to a local, so the null check and the call use the same
            // delegate.
            var handler = OnReceivedMessageEvent;
            if (handler != null)
            {
                handler(this, new MessageEventArgs(new WebViewMessage(rawMessage)));
            }
        }

        /// <summary>
        /// A script evaluated in the page returned this result.
        /// </summary>
        public void ReceiveScriptResult(string result)
        {
            var handler = EvalJavaScriptFinishedEvent;
            if (handler != null)
            {
                handler(this, new EvalJavaScriptEventArgs(result));
            }
        }

        /// <summary>
        /// The user closed the view.
        /// </summary>
        public void ReceiveClose()
        {
            // Reset first, so closed handlers see Url null and no load pending.
            Initialize();
            var handler = ClosedEventHandler;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        private void Update()
        {
            // At most one of loadingRequest and loadingPath is set at a time, because LoadWebView
            // clears both before setting one.
            if (loadingRequest != null && loadingRequest.isDone)
            {
                // The error is read before Dispose, because the request cannot be used afterwards.
                string error = loadingRequest.error;
                loadingRequest.Dispose();
                loadingRequest = null;
                FinishLoading(error);
            }
            else if (loadingPath != null && Time.frameCount > loadingFrame)
            {
                string path = loadingPath;
                // Cleared before the check, so the file is looked at once and Update does not
                // report it again.
                loadingPath = null;
                FinishLoading(File.Exists(path) ? null : "no file " + path);
            }
        }

        private void FinishLoading(string error)
        {
            // A failed load only logs. No event is raised, and Url keeps the page that failed.
            if (!string.IsNullOrEmpty(error))
            {
                Log.Error("Could not load " + Url + ": " + error);
                return;
            }

            Log.Info("Loaded " + Url);
            var handler = LoadingFinishedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
