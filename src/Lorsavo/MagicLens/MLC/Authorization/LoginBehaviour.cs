/*
 * Drives the login screen. It shows either the login form or, when credentials are stored, a
 * switch-user form, sends credentials to AuthenticationService and turns the finish status into a
 * localized error or a success. While a request runs, a connection overlay slides in through a
 * Fader and fades out when the result arrives. After a login on an allowed release channel, it
 * either raises LoginSuccessfulEvent at once or, when a MagicLensApp exists, shows a restart
 * window whose buttons raise it. Awake must run before Show, because it injects the services and
 * builds the fader.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UI.WebView;
using Lorsavo.MagicLens.Core.Utils;
using Lorsavo.MagicLens.Experience.Localization;
using Lorsavo.MagicLens.Experience.ObjectFader;
using Kender.uGUI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Authorization
{
    public class LoginBehaviour : MonoBehaviourWithLogger
    {
        /// <summary>
        /// Raised when login was successful
        /// </summary>
        public event EventHandler LoginSuccessfulEvent;

        /// <summary>
        /// Filled by IoCContainer.BuildUp in Awake and null before it.
        /// </summary>
        [Inject] protected AuthenticationService authService;
        [Inject] protected IMagicLensSetup magicLensSetup;
        [Inject] protected IUnityProvider unityProvider;

        [SerializeField] private GameObject loginScreen;
        [SerializeField] private GameObject loginForm;
        [SerializeField] private GameObject switchUserForm;
        [SerializeField] private GameObject appRestartForm;
        [SerializeField] private GameObject connectionFormOverlay;
        [SerializeField] private Button loginButton;
        [SerializeField] private Button switchUserButton;
        [SerializeField] private Button cancelButtonInLoginForm;
        [SerializeField] private Button cancelButtonInSwitchUserForm;
        [SerializeField] private Button exitButtonInRestartForm;
        [SerializeField] private Button laterButtonInRestartForm;
        [SerializeField] private Button offlineButtonInConnectionOverlayForm;
        [SerializeField] private InputField username;
        [SerializeField] private InputField password;
        [SerializeField] private GameObject currentUser;
        [SerializeField] private Text usernameInLoginForm;
        [SerializeField] private Text usernameInSwitchUserForm;
        [SerializeField] private TextLocalization errorMessage;
        [SerializeField] private ComboBox updateChannel;
        [SerializeField] private Toggle autologinUserToggle;
        [SerializeField] private GameObject autoLoginGroup;
        [SerializeField] private GameObject loginGroup;
        [SerializeField] private GameObject background;
        [SerializeField] private GameObject loginInput;
        [SerializeField] private AnimationCurve connectionAnimationCurve;

        private bool isSwitchUser;
        private Fader connectionFader;

        /// <summary>
        /// Resets the error text and picks the form from IsLoggedIn. With stored credentials, the
        /// cancel button, the current user and the switch-user form show, and the name fields are
        /// prefilled. Otherwise only the login form shows.
        /// </summary>
        public void Show()
        {
            loginScreen.SetActive(true);
            loginInput.SetActive(true);
            background.SetActive(true);
            errorMessage.SetTextId("Empty");

            bool isLoggedIn = authService.IsLoggedIn();
            cancelButtonInLoginForm.gameObject.SetActive(isLoggedIn);
            currentUser.SetActive(isLoggedIn);
            loginForm.SetActive(!isLoggedIn);
            switchUserForm.SetActive(isLoggedIn);

            if (isLoggedIn)
            {
                string user = authService.Username;
                usernameInLoginForm.text = user;
                usernameInSwitchUserForm.text = user;
                username.text = user;
            }

            InitializeUpdateChannel();
        }

        public void Hide()
        {
            loginScreen.SetActive(false);
            HideConnectionOverlayForm();
        }

        public void ShowConnectionOverlayForm()
        {
            // Hides the overlay's third child when a content update is pending. This relies on
            // that child order and on magicLensSetup being a MagicLensSetup.
            if (magicLensSetup.UseLoginService && (magicLensSetup as MagicLensSetup).DeploymentServiceBehaviour.IsContentUpdateNecessary)
            {
                Transform loader = connectionFormOverlay.transform.GetChild(2);
                loader.gameObject.SetActive(false);
            }
            connectionFormOverlay.SetActive(true);

            connectionFader.FadeIn(0.5f, null);
        }

        public void ShowAppRestartWindow()
        {
            gameObject.SetActive(true);
            loginScreen.SetActive(true);
            appRestartForm.SetActive(true);
        }

        /// <summary>
        /// Deactivates the overlay only after the 0.5 s fade-out completes, so it stays visible
        /// during the fade.
        /// </summary>
        public void HideConnectionOverlayForm()
        {
            connectionFader.FadeOut(0.5f, () =>
            {
                connectionFormOverlay.SetActive(false);
            });
        }

        private void Awake()
        {
            // Must come first, because creating the fader and checking auto-login below both read
            // injected fields.
            IoCContainer.Instance.BuildUp(this);

            loginButton.onClick.AddListener(HandleLoginButtonClick);
            switchUserButton.onClick.AddListener(HandleSwitchUserButtonClick);
            cancelButtonInLoginForm.onClick.AddListener(HandleCancelButtonClick);
            cancelButtonInSwitchUserForm.onClick.AddListener(HandleCancelButtonClick);
            exitButtonInRestartForm.onClick.AddListener(HandleRestartExitButtonClick);
            laterButtonInRestartForm.onClick.AddListener(HandleRestartLaterButtonClick);
            offlineButtonInConnectionOverlayForm.onClick.AddListener(HandleOfflineButtonClick);

            connectionFader = Fader.Create(connectionAnimationCurve, unityProvider);
            connectionFader.SetFaderValue(FadeState.FadedIn, 0);
            connectionFader.FadeInEvent += ConnectionFader_FadeEvent;
            connectionFader.FadeOutEvent += ConnectionFader_FadeEvent;

            // The toggle listener is added only when auto-login is enabled. Otherwise the toggle
            // stays off and its group is hidden.
            if (magicLensSetup.AutoLoginEnabled)
            {
                autologinUserToggle.isOn = true;
                loginGroup.SetActive(false);
                autologinUserToggle.onValueChanged.AddListener(HandleAutologinUserToggleValueChanged);
            }
            else
            {
                autologinUserToggle.isOn = false;
                autoLoginGroup.SetActive(false);
            }

            // Runs after the fader exists, since Hide fades the overlay out through it; the screen
            // stays closed until Show is called.
            Hide();
        }

        private void ConnectionFader_FadeEvent(object sender, FadeEventArgs e)
        {
            RectTransform overlay = connectionFormOverlay.transform as RectTransform;
            // Maps the fade value to the overlay's bottom offset: 0 gives -100, 0.5 gives -50 and
            // 1 gives 0, sliding the overlay over 100 units.
            float currentValue = -100 + 100 * e.FadeValue;
            overlay.offsetMin = new Vector2(overlay.offsetMin.x, currentValue);
        }

        private void EnableAppRestartWindow(bool show)
        {
            appRestartForm.gameObject.SetActive(show);
        }

        private void HandleLoginButtonClick()
        {
            // Empty fields are rejected only for manual login. Auto-login uses the configured
            // credentials as they are.
            if (!autologinUserToggle.isOn)
            {
                if (string.IsNullOrEmpty(username.text) || string.IsNullOrEmpty(password.text))
                {
                    errorMessage.SetTextId("Credentials Required");
                    return;
                }
            }

            ShowConnectionOverlayForm();

            string deviceId = SystemInfoUtils.DeviceUniqueIdentifier;

            // Credentials is a struct, so Authorize hashes its own copy, and neither the input
            // field nor AutoLoginCredentials changes.
            Credentials credentials = autologinUserToggle.isOn ? magicLensSetup.AutoLoginCredentials : new Credentials
            {
                userId = username.text,
                password = password.text,
                deviceId = deviceId
            };

            // Removing before adding keeps a single subscription when the button is pressed again.
            // The handler also removes itself when the first result arrives.
            authService.AuthRequestFinishedEvent -= HandleAuthRequestFinished;
            authService.AuthRequestFinishedEvent += HandleAuthRequestFinished;
            authService.Authorize(credentials);
        }

        /// <summary>
        /// Runs after TokenReceiveCheck has saved the right flags, so IsUpdateChannelValid reads
        /// the rights of this login.
        /// </summary>
        private void HandleAuthRequestFinished(object sender, AuthRequestEventArgs e)
        {
            authService.AuthRequestFinishedEvent -= HandleAuthRequestFinished;
            HideConnectionOverlayForm();

            switch (e.Status)
            {
                case AuthRequestStatus.LoginSuccessful:
                    if (IsUpdateChannelValid())
                    {
                        // Stores the selected caption, replacing any value written during the
                        // token check.
                        authService.SetReleaseChannel(updateChannel.Items[updateChannel.SelectedIndex].Caption);

                        // no deployment service, hide app restart window
                        if (magicLensSetup.MagicLensApp == null)
                        {
                            OnLoginSuccessful();
                            Hide();
                        }
                        else
                        {
                            EnableAppRestartWindow(true);
                        }
                    }
                    else
                    {
                        errorMessage.SetTextId("Not allowed to use chosen release channel");
                    }
                    break;

                case AuthRequestStatus.InvalidUserOrPassword:
                    errorMessage.SetTextId("Invalid Credentials");
                    break;

                case AuthRequestStatus.MissingRight:
                    errorMessage.SetTextId("Not allowed to read experience");
                    break;

                default:
                    errorMessage.SetTextId("Server Error");
                    break;
            }
        }

        private void InitializeUpdateChannel()
        {
            // Skipped in the editor, so every channel, Internal included, stays selectable there.
            // Example: Release, Test and Internal become Release and Test, while ItemsToDisplay
            // stays 3.
            if(Application.isEditor)
            {
                return;
            }

            ComboBoxItem[] originalItems = updateChannel.Items;
            updateChannel.ClearItems();

            // If app is deployed with deployment-service, only allow User to choose between release/test channel, and display only once
            // We don't want to have internal versions in the final release-version of the app.
            foreach (ComboBoxItem item in originalItems)
            {
                if (item.Caption != InternalChannel)
                {
                    updateChannel.AddItems(item);
                }
            }

            updateChannel.ItemsToDisplay = originalItems.Length;
        }

        /// <summary>
        /// Compared with the ComboBox item captions, and stored as the channel that
        /// GetReleaseChannel later parses.
        /// </summary>
        private static string InternalChannel = "Internal";
        private static string TestChannel = "Test";
        private static string ReleaseChannel = "Release";

        /// <summary>
        /// Reads the selected item, so SelectedIndex must be a valid index into Items.
        /// </summary>
        private bool IsTestReleaseChannel()
        {
            return updateChannel.Items[updateChannel.SelectedIndex].Caption == TestChannel && !autologinUserToggle.isOn;
        }

        private bool IsInternalReleaseChannel()
        {
            return updateChannel.Items[updateChannel.SelectedIndex].Caption == InternalChannel && !autologinUserToggle.isOn;
        }

        private bool IsUpdateChannelValid()
        {
            // Internal needs the root flag and Test needs the test-release flag. Any other
            // caption, or any choice while auto-login is on, is accepted.
            if (IsInternalReleaseChannel())
            {
                return authService.IsRoot;
            }
            else if (IsTestReleaseChannel())
            {
                return authService.HasTestReleaseRight;
            }
            else
            {
                return true;
            }
        }

        private void HandleSwitchUserButtonClick()
        {
            switchUserForm.SetActive(false);
            loginForm.SetActive(true);
        }

        private void HandleCancelButtonClick()
        {
            Hide();
        }

        private void HandleRestartExitButtonClick()
        {
            Application.Quit();
        }

        /// <summary>
        /// Completes the login without a restart, the same as the offline button below.
        /// </summary>
        private void HandleRestartLaterButtonClick()
        {
            EnableAppRestartWindow(false);
            OnLoginSuccessful();
            Hide();
        }

        private void HandleOfflineButtonClick()
        {
            // Reachable from the connection overlay, so it completes the login and hides the
            // screen without a server result.
            EnableAppRestartWindow(false);
            OnLoginSuccessful();
            Hide();
        }

        private void HandleAutologinUserToggleValueChanged(bool b)
        {
            loginGroup.SetActive(!b);
        }

        private void OnLoginSuccessful()
        {
            if (LoginSuccessfulEvent != null)
            {
                LoginSuccessfulEvent.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
