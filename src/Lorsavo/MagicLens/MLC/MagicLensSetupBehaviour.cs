/*
 * Drives application startup. Awake routes Unity log messages into the logger, sets the frame
 * rate, then starts the setup object and listens to its events. Once setup is initialized,
 * dependencies are injected. Depending on the settings, the app is then either loaded directly or
 * the user is authenticated by token renewal, Azure, automatic credentials or the login screen. A
 * successful login leads to content synchronization, then a user-file sync, and finally the app
 * load; the loaded app activates the scene object and shows the main menu. Each step subscribes
 * its own completion handler, and that handler unsubscribes itself when it fires.
 */
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC.Authorization;
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{

    public class MagicLensSetupBehaviour : MonoBehaviourWithLogger
    {

        /// <summary>
        /// These [Inject] fields are expected to be filled by the BuildUp call in
        /// HandleInitializedEvent; every method that reads them is reached only from that handler
        /// onward.
        /// </summary>
        [Inject]
        protected AuthenticationService authService;

        [Inject]
        protected UserFileService userFileService;

        [Inject]
        protected IUnityProvider unityProvider;

        [Inject]
        protected IRepository repository;

        /// <summary>
        /// When false, TryLoadMagicLensApp returns without loading the app or showing the content
        /// error screen.
        /// </summary>
        [SerializeField]
        private bool isLoadConfig;

        [SerializeField]
        private string configResourceId;

        [SerializeField]
        private MagicLensSetup magicLensSetup;

        /// <summary>
        /// Expected to start inactive (OnValidate warns otherwise); HandleMagicLensAppLoadedEvent
        /// activates it once the app has loaded.
        /// </summary>
        [SerializeField]
        private GameObject magicLensScene;

        #region MonoBehaviour implementation

        private void OnValidate()
        {
            if (magicLensScene != null && magicLensScene.activeInHierarchy)
            {
                Debug.LogWarningFormat("The game-object '{0}' is active. Disable the game-object '{0}'.", magicLensScene.name);
            }
        }

        private void SetupUnity()
        {
            Application.targetFrameRate = 60;
        }

        private void Awake()
        {
            // Setup UnityLogHandler:
            // EMLC-769: Application.logMessageReceived also catches Debug.LogErrors from IOCContainer:
            // IOCContainer is a threaded singleton and registering types in its constructor causes Unity-Errors
            Application.logMessageReceived += HandleLogMessageReceived;

            // Setup unity.
            SetupUnity();

            /// Link <see cref="MagicLensSetup"/>.
            magicLensSetup.InitializedEvent += HandleInitializedEvent;
            magicLensSetup.MagicLensAppLoadedEvent += HandleMagicLensAppLoadedEvent;
            // Both handlers are attached before Initialize, so events raised during this call are
            // not missed.
            magicLensSetup.Initialize();
        }

        private void OnDestroy()
        {
            // Unlink MagicLensSetup.
            magicLensSetup.InitializedEvent -= HandleInitializedEvent;
            magicLensSetup.MagicLensAppLoadedEvent -= HandleMagicLensAppLoadedEvent;
            // Detaches the global log callback, so the static Application event no longer calls
            // into this destroyed component.
            Application.logMessageReceived -= HandleLogMessageReceived;
        }

        #endregion

        /// <summary>
        /// Renews the existing token instead of sending credentials; this is chosen when the
        /// service already reports a login.
        /// </summary>
        private void AuthenticateUser()
        {
            ShowConnectionForm();

            // Perform authentication via authentication service.
            authService.AuthRequestFinishedEvent -= HandleAuthRequestFinished;
            // Paired with the removal above, this keeps a single subscription, so repeated calls
            // do not make HandleAuthRequestFinished run twice for one result.
            authService.AuthRequestFinishedEvent += HandleAuthRequestFinished;
            authService.RenewToken();
        }

        /// <summary>
        /// Sends explicit credentials (the auto-login ones in HandleInitializedEvent) and shows the
        /// connection overlay while waiting for the result.
        /// </summary>
        private void AuthenticateUser(Credentials credentials)
        {
            ShowConnectionForm();

            // Perform authentication via authentication service.
            authService.AuthRequestFinishedEvent -= HandleAuthRequestFinished;
            authService.AuthRequestFinishedEvent += HandleAuthRequestFinished;
            authService.Authorize(credentials);
        }

        /// <summary>
        /// Unlike the other two authentication paths, this one skips ShowConnectionForm, so no
        /// overlay is shown and HandleLoginSuccessful is not subscribed here.
        /// </summary>
        private void AuthenticateUserAzure()
        {
            // Perform authentication via authentication service.
            authService.AuthRequestFinishedEvent -= HandleAuthRequestFinished;
            authService.AuthRequestFinishedEvent += HandleAuthRequestFinished;
            authService.AuthorizeAzure();
        }

        /// <summary>
        /// Success on the login screen goes through HandleLoginSuccessful straight to
        /// SynchronizeContent, without passing HandleAuthRequestFinished.
        /// </summary>
        private void ShowLoginScreen()
        {
            // Perform login user via login behaviour.
            magicLensSetup.LoginScreen.LoginSuccessfulEvent -= HandleLoginSuccessful;
            magicLensSetup.LoginScreen.LoginSuccessfulEvent += HandleLoginSuccessful;
            magicLensSetup.LoginScreen.Show();
        }

        /// <summary>
        /// Starts the post-login chain: content update check, then user file sync, then app load,
        /// each step triggered by the previous step's completion event.
        /// </summary>
        private void SynchronizeContent()
        {
            Log.Debug("SynchronizeContent");

            // Subscribe event.
            magicLensSetup.DeploymentServiceBehaviour.ContentSynchronizedEvent += HandleContentSynchronized;

            // Check for update.
            magicLensSetup.DeploymentServiceBehaviour.CheckForUpdate();
        }

        private void ShowConnectionForm()
        {
            // When no content update is pending, shows the connection overlay and listens for
            // LoginSuccessfulEvent; HandleAuthRequestFinished removes that listener and hides the
            // overlay once the auth result arrives.
            if(!magicLensSetup.DeploymentServiceBehaviour.IsContentUpdateNecessary)
            {
                magicLensSetup.LoginScreen.LoginSuccessfulEvent -= HandleLoginSuccessful;
                magicLensSetup.LoginScreen.LoginSuccessfulEvent += HandleLoginSuccessful;
                magicLensSetup.LoginScreen.ShowConnectionOverlayForm();
            }
        }

        /// <summary>
        /// Every startup path ends here, except invalid credentials, which return to the login
        /// screen. This either loads the configured app or shows the content error screen.
        /// </summary>
        private void TryLoadMagicLensApp()
        {
            if (isLoadConfig)
            { 
                // If login is needed but no root experience is available show error
                if (magicLensSetup.UseLoginService && magicLensSetup.DeploymentServiceBehaviour.IsContentUpdateNecessary)
                { 
                    magicLensSetup.DeploymentServiceBehaviour.ShowContentErrorScreen();
                }
                else
                {
                    // Load MagicLensApp.
                    magicLensSetup.LoadMagicLensApp(configResourceId);
                }
            }
        }

        /// <summary>
        /// Runs once setup has finished. Without the login service the app loads at once. Otherwise
        /// the checks go in order: an existing login renews its token, then Azure, then auto-login
        /// credentials, else the login screen.
        /// </summary>
        private void HandleInitializedEvent(object sender, EventArgs e)
        {
            // Inject MagicLensSetup dependencies.
            IoCContainer.Instance.BuildUp(this);

            // BuildUp above must run first, because the branch below reads authService.
            if (!magicLensSetup.UseLoginService)
            {
                // Load default MagicLensApp.
                TryLoadMagicLensApp();
            }
            else
            {
                if (authService.IsLoggedIn())
                {
                    // Refresh user authentication.
                    AuthenticateUser();
                }
                else if (magicLensSetup.UseAzureLogin) {
                    AuthenticateUserAzure();
                }
                else if (magicLensSetup.AutoLoginEnabled)
                {
                    AuthenticateUser(magicLensSetup.AutoLoginCredentials);
                }
                else
                {
                    // Show login screen.
                    ShowLoginScreen();
                }
            }
        }

        private void HandleAuthRequestFinished(object sender, AuthRequestEventArgs e)
        {
            Log.Debug("HandleAuthRequestFinished: " + e.Status);

            // Unsubscribe authentication event.
            authService.AuthRequestFinishedEvent -= HandleAuthRequestFinished;
            // Both the auth handler and the overlay's login handler are removed here, so whichever
            // path finishes first, the other cannot also start synchronization.
            magicLensSetup.LoginScreen.LoginSuccessfulEvent -= HandleLoginSuccessful;

            // Hide connection form
            magicLensSetup.LoginScreen.HideConnectionOverlayForm();

            // Example: ServerError or MissingRight reach the default branch and still try to load
            // the app from the content already present; only InvalidUserOrPassword logs out and
            // returns to the login screen.
            switch (e.Status)
            {
                case AuthRequestStatus.LoginSuccessful:
                    SynchronizeContent();
                    break;
                case AuthRequestStatus.InvalidUserOrPassword:
                    // Log out third party users.
                    authService.Logout();
                    // Show login screen.
                    ShowLoginScreen();
                    break;
                default:
                    TryLoadMagicLensApp();
                    break;
            }
        }

        /// <summary>
        /// Reached from the login screen or the connection overlay; removing the pending auth
        /// handler stops a later auth result from starting a second synchronization.
        /// </summary>
        private void HandleLoginSuccessful(object sender, EventArgs e)
        {
            magicLensSetup.LoginScreen.LoginSuccessfulEvent -= HandleLoginSuccessful;
            authService.AuthRequestFinishedEvent -= HandleAuthRequestFinished;

            // Synchronize content.
            SynchronizeContent();
        }

        /// <summary>
        /// Starts the user file sync with the service's token and username, the project's
        /// experience id and the repository root path.
        /// </summary>
        private void HandleContentSynchronized(object sender, EventArgs e)
        {
            Log.Debug("HandleContentSynchronized");

            // Unsubscribe.
            magicLensSetup.DeploymentServiceBehaviour.ContentSynchronizedEvent -= HandleContentSynchronized;

            // sync session files
            userFileService.SyncCompletedEvent -= HandleUserFileServiceSyncCompletedEvent;
            userFileService.SyncCompletedEvent += HandleUserFileServiceSyncCompletedEvent;
            
            string userFilesRoot = repository.RootPath;
            Log.Debug("User files root:" + userFilesRoot);

            userFileService.StartGetUserFiles(authService.Token, magicLensSetup.ProjectSettings.ExperienceId, userFilesRoot, authService.Username);
        }

        /// <summary>
        /// Loads the app once the user-file sync completes; the event arguments are not read here.
        /// </summary>
        private void HandleUserFileServiceSyncCompletedEvent(object sender, EventArgs e)
        {
            Log.Debug("user file sync ok");

            userFileService.SyncCompletedEvent -= HandleUserFileServiceSyncCompletedEvent;

            //Load MagicLensApp.
            TryLoadMagicLensApp();
        }

        /// <summary>
        /// Final startup step: MagicLensApp must already be set when this event fires, since its
        /// MainMenuScene is shown right away.
        /// </summary>
        private void HandleMagicLensAppLoadedEvent(object sender, EventArgs e)
        {
            if (!magicLensScene.activeSelf)
            { 
                magicLensScene.SetActive(true);
            }

            // Show startUpMenuScene.
            magicLensSetup.MagicLensApp.MainMenuScene.Show();
        }
        
        // Current Unity LogHandler
        // this replaces logger.UnityHandler
        private void HandleLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            // Maps Unity log types to logger levels. Assert logs only the message, Error and
            // Exception add the stack trace, Log becomes Debug and Warning becomes Warn; any other
            // type is dropped.
            switch (type)
            {
                case LogType.Assert:
                    Log.Error(condition);
                    break;
                case LogType.Error:
                    Log.ErrorFormat("{0}\n{1}", condition, stackTrace);
                    break;
                case LogType.Exception:
                    Log.ErrorFormat("{0}\n{1}", condition, stackTrace);
                    break;
                case LogType.Log:
                    Log.Debug(condition);
                    break;
                case LogType.Warning:
                    Log.Warn(condition);
                    break;
            }
        }
    }

}
