/*
 * Drives a web-view settings screen. Show acquires a WebViewLayer, loads settings/index.html and
 * pushes a hide action onto the history stack. The page then talks back through named messages,
 * which OnReceivedMessageEvent dispatches. Replies go back as formatted JavaScript calls carrying
 * JSON built from the session manager, repository and app setup. Session lists are stored in the
 * SettingsScreen arrays and reused by later upload, progress and delete requests, so the page must
 * request a list before acting on it. Uploads run through SettingsScreenUploadManager, and a
 * fading-out layer triggers CloseAndRelease, which undoes the subscriptions and returns the layer.
 */
using System.IO;
using System.Collections.Generic;

using UnityEngine;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UI.WebView;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC.Authorization;
using Lorsavo.MagicLens.MLC.Session;
using Lorsavo.MagicLens.MLC.Session.Json;
using Lorsavo.MagicLens.Core.SystemUtils;

namespace Lorsavo.MagicLens.MLC.Settings
{
    public class SettingsScreenController
    {
        private static readonly Lorsavo.MagicLens.Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass();
        /// <summary>
        /// Upload endpoint, built once in the constructor and passed unchanged to every upload.
        /// </summary>
        private string url;

        private LayerStackManager layerStackManager;
        private HistoryStack historyStack;
        private MagicLensApp magicLensApp;
        private SettingsScreen settingsScreen;
        private ISessionManager sessionManager;
        private IRepository repository;
        private IUnityProvider unityProvider;
        private AuthenticationService authenticationService;
        private IMagicLensSetup magicLensSetup;

        /// <summary>
        /// Null whenever the screen is not shown: AcquireLayer fills it and ReleaseLayer clears it,
        /// which is what HandleUploadManagerFinishedEvent checks before touching the page.
        /// </summary>
        private WebViewLayer webViewLayer;
        private SettingsScreenUploadManager uploadManager;
        /// <summary>
        /// Single shared instance, so CloseAndRelease can find it on top of the history stack by
        /// reference.
        /// </summary>
        private ActionHideLayer hideAction;

        protected IDeviceInfo deviceInfo;

        #region JS functions

        private const string JS_UNITY_IS_READY = @"unityIsReady()";
        private const string JS_INIT = @"init({0})";
        /// <summary>
        /// The JSON is wrapped in single quotes, so the page receives it as a string, whereas
        /// setSyncedSessions and init receive it as a literal.
        /// </summary>
        private const string JS_SET_SESSIONS = @"setSessions('{0}')";
        private const string JS_UPDATE_SESSION_PROGRESS = @"updateSessionProgress('{0}')";
        private const string JS_SET_SYNCED_SESSIONS = @"setSyncedSessions({0})";

        #endregion

        #region UniWebview functions

        private const string UNIWEBVIEW_ANGULAR_READY = @"angularready";
        private const string UNIWEBVIEW_CLOSE = @"close";
        private const string UNIWEBVIEW_GET_SESSIONS = @"getSessions";
        private const string UNIWEBVIEW_GET_SYNCED_SESSIONS = @"getSyncedSessions";
        private const string UNIWEBVIEW_DELETE_SYNCED_SESSIONS = @"deleteSyncedSessions";
        private const string UNIWEBVIEW_START_UPLOAD = @"startUpload";
        private const string UNIWEBVIEW_CANCEL_UPLOAD = @"cancelUpload";
        #endregion

        /// <summary>
        /// Earliest Time.time at which UpdateEvent may push progress again; updateDelay is the
        /// throttle interval in seconds.
        /// </summary>
        float lastUpdateTime;
        float updateDelay = 0.2f;

        public SettingsScreenController(LayerStackManager layerStackManager, HistoryStack historyStack, ISessionManager sessionManager, IRepository repository, IUnityProvider unityProvider, AuthenticationService authenticationService, IMagicLensSetup magicLensSetup, IDeviceInfo deviceInfo)
        {
            this.layerStackManager = layerStackManager;
            this.historyStack = historyStack;
            this.sessionManager = sessionManager;
            this.repository = repository;
            this.unityProvider = unityProvider;
            this.authenticationService = authenticationService;
            this.magicLensSetup = magicLensSetup;
            this.deviceInfo = deviceInfo;


            uploadManager = new SettingsScreenUploadManager(repository);
            hideAction = new ActionHideLayer(layerStackManager);
            // Yields
            // "<ServiceLocation>/session/experiences/<ExperienceId>/meeting-data-forms/sync".
            url = string.Format("{0}/{1}/experiences/{2}/meeting-data-forms/sync", magicLensSetup.ProjectSettings.ServiceLocation, "session",
                                                                                   magicLensSetup.ProjectSettings.ExperienceId);

            Log.Info("URL " + url);
        }

        /// <summary>
        /// Must be called before the page sends messages, because the JSON builders write into
        /// settingsScreen and read magicLensApp.
        /// </summary>
        public void Initialize(SettingsScreen settingsScreen, MagicLensApp magicLensApp)
        {
            this.settingsScreen = settingsScreen;
            this.magicLensApp = magicLensApp;
        }

        /// <summary>
        /// Cancels running uploads on quit and then unsubscribes itself, so it runs at most once
        /// per subscription.
        /// </summary>
        private void ApplicationQuitEvent (object sender, System.EventArgs e)
        {
            if (uploadManager != null) {
                uploadManager.CancelAll();
            }

            if( unityProvider != null)
                unityProvider.ApplicationQuitEvent -= ApplicationQuitEvent;
        }

        public void Show()
        {
            // The layer must exist before the web view handlers are attached below.
            AcquireLayer();

            webViewLayer.WebView.LoadingFinishedEvent += HandleLoadingFinished;
            webViewLayer.WebView.OnReceivedMessageEvent += OnReceivedMessageEvent;
            webViewLayer.WebView.EvalJavaScriptFinishedEvent += HandleEvalJavaScript;

            webViewLayer.Show(@"settings/index.html");

            // CloseAndRelease later pops this entry only if it is still on top.
            historyStack.Push(hideAction);
        }

        public void Hide()
        {
            webViewLayer.Hide();
        }

        /// <summary>
        /// Rebuilds settingsScreen.sessionUpload from the current session ids, with every progress
        /// reset to 0. StartSessionUpload and UpdateProgress use this array, so uploads cover only
        /// the sessions listed by the latest getSessions request.
        /// </summary>
        private string GetSessionJSON()
        {
            IList<string> sessionIds = sessionManager.GetSessionIds();

            settingsScreen.sessionUpload = new SessionUpload[sessionIds.Count];

            for (int i = 0; i < settingsScreen.sessionUpload.Length; ++i) {
                settingsScreen.sessionUpload[i] = new SessionUpload(sessionIds[i], repository.GetFilePath(sessionIds[i], true, ResourceType.SESSION), 0 );
            }

            string json = JsonHelper.ToJson(settingsScreen.sessionUpload, false);
            Debug.LogWarning("GetSessionJSON:");
            Debug.LogWarning(json);

            return json;
        }

        /// <summary>
        /// Like GetSessionJSON, but for synced ids; the array it stores is the list
        /// DeleteSyncedSessions later deletes.
        /// </summary>
        private string GetSyncedSessionJSON()
        {
            IList<string> sessionIds = sessionManager.GetSyncedSessionIds();

            settingsScreen.syncedSessions = new SessionUpload[sessionIds.Count];

            for (int i = 0; i < settingsScreen.syncedSessions.Length; ++i) {
                settingsScreen.syncedSessions[i] = new SessionUpload(sessionIds[i], repository.GetFilePath(sessionIds[i], true, ResourceType.SESSION), 0);
            }

            string json = JsonHelper.ToJson(settingsScreen.syncedSessions, false);
            Debug.LogWarning("GetSyncedSessionJSON:");
            Debug.LogWarning(json);

            return json;
        }

        private string GetSettingsConfigurationJSON()
        {
            SettingsConfiguration configuration = new SettingsConfiguration();
            configuration.enableSessionSyncing = magicLensApp.EnableSessionRecording;
            // The profile is offered only when the login service is used and auto login is off.
            configuration.enableProfile = magicLensSetup.UseLoginService && !magicLensSetup.AutoLoginEnabled;
            configuration.appversion = deviceInfo.BundleVersionShort;

            // Pretty-printed JSON is spliced directly into init(...) as an object literal.
            string json = JsonUtility.ToJson(configuration, true);
            Debug.LogWarning("GetSettingsConfigurationJSON:");
            Debug.LogWarning(json);

            return json;
        }

        /// <summary>
        /// Deletes the files listed by the last GetSyncedSessionJSON call, so getSyncedSessions
        /// must come first; the message handler then rebuilds the list right away.
        /// </summary>
        private void DeleteSyncedSessions()
        {
            for (int i = 0; i < settingsScreen.syncedSessions.Length; ++i) {
                File.Delete(settingsScreen.syncedSessions[i].path);
            }
        }
            

        private void StartSessionUpload()
        {
            // Subscribed per upload batch; the handler unsubscribes itself once the manager
            // reports that the queue and threads are empty.
            uploadManager.UploadManagerFinishedEvent += HandleUploadManagerFinishedEvent;

            foreach (SessionUpload session in settingsScreen.sessionUpload) {
                // The callback runs on the upload worker thread and only writes the progress
                // field; the page sees it when UpdateProgress next serializes the array.
                uploadManager.StartUpload(url, session.path, authenticationService.Token, p => {
                    session.progress = p;
                });
            }
        }

        private void HandleUploadManagerFinishedEvent (object sender, System.EventArgs e)
        {
            uploadManager.UploadManagerFinishedEvent -= HandleUploadManagerFinishedEvent;

            if (webViewLayer != null) {
                UpdateProgress();
            }
        }

        private void UpdateProgress()
        {
            // Sends the whole sessionUpload array with the current progress values, including -1
            // for failed uploads.
            webViewLayer.WebView.EvaluatingJavaScript(string.Format(JS_UPDATE_SESSION_PROGRESS, JsonHelper.ToJson(settingsScreen.sessionUpload, false)));
        }

        /// <summary>
        /// Runs every frame while subscribed but pushes at most once per updateDelay. Example: at
        /// Time.time 5.0 it pushes and sets lastUpdateTime to 5.2, so the next push comes on the
        /// first frame after 5.2.
        /// </summary>
        private void UpdateEvent () {
            if (uploadManager.IsInProgress() && Time.time > lastUpdateTime) {
                lastUpdateTime = Time.time + updateDelay;
                UpdateProgress();
            }
        }


        /// <summary>
        /// Removes the hide action only if it is on top, so other history entries are left alone.
        /// </summary>
        private void CloseAndRelease()
        {
            if (historyStack.Peek() == hideAction) {
                historyStack.Pop();
            }
        
            ReleaseLayer();
        }

        private void HandleFadeOutNoReturn(object sender, MLLayerStack.LayerStackArgs e)
        {
            CloseAndRelease();
        }

        private void AcquireLayer()
        {
            // The layer and its fade-out handler are set up once per acquire; the Unity provider
            // events are added on every call.
            if( webViewLayer == null ) {
                webViewLayer = layerStackManager.AcquireLayer<WebViewLayer>();
                webViewLayer.FadeOutNoReturnEvent += HandleFadeOutNoReturn;
            }
            if( unityProvider != null ) {
                unityProvider.ApplicationQuitEvent += ApplicationQuitEvent;
                unityProvider.UpdateEvent += UpdateEvent;
            }
        }

        private void ReleaseLayer()
        {
            // Mirrors AcquireLayer and Show by removing every handler those added before the layer
            // goes back to the manager.
            webViewLayer.FadeOutNoReturnEvent -= HandleFadeOutNoReturn;

            webViewLayer.WebView.LoadingFinishedEvent -= HandleLoadingFinished;
            webViewLayer.WebView.EvalJavaScriptFinishedEvent -= HandleEvalJavaScript;
            webViewLayer.WebView.OnReceivedMessageEvent -= OnReceivedMessageEvent;

            layerStackManager.Release<WebViewLayer>(webViewLayer);
            // Clearing the field tells a late upload-finished event not to touch the page.
            webViewLayer = null;

            if( unityProvider != null ) {
                unityProvider.ApplicationQuitEvent -= ApplicationQuitEvent;
                unityProvider.UpdateEvent -= UpdateEvent;
            }

        }

        #region Web view callback functions

        private void HandleLoadingFinished (object sender, System.EventArgs e)
        {
            // Unsubscribes at once, so unityIsReady() is sent only for the first finished load.
            webViewLayer.WebView.LoadingFinishedEvent -= HandleLoadingFinished;
            webViewLayer.WebView.EvaluatingJavaScript(JS_UNITY_IS_READY);
        }

        private void OnReceivedMessageEvent (object sender, MessageEventArgs e)
        {
            // Message paths come from the page; unknown paths are ignored.
            switch (e.message.path) {
            case UNIWEBVIEW_CLOSE:
                Log.Info("Close");
                hideAction.Execute();
                break;
            case UNIWEBVIEW_GET_SESSIONS:
                Log.Info("Get Sessions");
                webViewLayer.WebView.EvaluatingJavaScript(string.Format(JS_SET_SESSIONS, GetSessionJSON()));
                break;
            case UNIWEBVIEW_START_UPLOAD:
                Log.Info("Upload");
                StartSessionUpload();
                break;
            case UNIWEBVIEW_CANCEL_UPLOAD:
                Log.Info("Cancel Upload");
                uploadManager.CancelAll();
                break;
            case UNIWEBVIEW_GET_SYNCED_SESSIONS:
                Log.Info("Get Synced Sessions");
                webViewLayer.WebView.EvaluatingJavaScript(string.Format(JS_SET_SYNCED_SESSIONS, GetSyncedSessionJSON()));
                break;
            case UNIWEBVIEW_DELETE_SYNCED_SESSIONS:
                Log.Info("Delete Synced Sessions");
                DeleteSyncedSessions();
                webViewLayer.WebView.EvaluatingJavaScript(string.Format(JS_SET_SYNCED_SESSIONS, GetSyncedSessionJSON()));
                break;
            // The page signals readiness after unityIsReady(), and init then hands it the settings
            // configuration.
            case UNIWEBVIEW_ANGULAR_READY:
                Log.Info("Angular ready");
                InitSettingsScreen();
                break;
            }
        }

        private void HandleEvalJavaScript (object sender, EvalJavaScriptEventArgs e)
        {
            Log.Info("Eval JS " + e.result);
        }

        #endregion

        private void InitSettingsScreen()
        {
            webViewLayer.WebView.EvaluatingJavaScript(string.Format(JS_INIT, GetSettingsConfigurationJSON()));
        }
    }
}
