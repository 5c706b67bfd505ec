/*
 * Runs the update dialog shown before content is used. If no release channel is set, it asks the
 * user to pick one first. It then loads release info from a DeploymentService and offers either an
 * application update, which opens the download URL and quits, or a content synchronization with a
 * progress bar. The paths for no update, later, load failure, successful sync and cancelling the
 * error screen each end by calling Hide and raising ContentSynchronizedEvent. Changelog texts are
 * persisted per language in PlayerPrefs and shown whenever the dialog hides, until the user
 * dismisses them with the hide toggle checked; starting a content update clears that choice.
 */
using Kender.uGUI;
using System;
using System.Collections;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.Localization;
using Lorsavo.MagicLens.MLC.Authorization;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    public class DeploymentServiceBehaviour : MonoBehaviourWithLogger
    {
        /// <summary>
        /// PlayerPrefs int that is 1 once the user closed the changelog with the toggle checked; 0
        /// or absent keeps it showing.
        /// </summary>
        private const string HideChangelogKey = "hide_changelog";
        /// <summary>
        /// Prefix for per-language changelog text keys; the language code "en" gives the key
        /// "changelog_text_en".
        /// </summary>
        private const string ChangelogTextKey = "changelog_text_";
        /// <summary>
        /// PlayerPrefs key holding the comma-joined language codes, e.g. "en,de", in the order they
        /// came from the release info.
        /// </summary>
        private const string ChangelogLanguages = "changelog_languages";
        /// <summary>
        /// If the repository has no path for this file, the content counts as never downloaded; see
        /// IsContentUpdateNecessary.
        /// </summary>
        private const string MlcConfigFile = "mlc_config.xml";

        /// <summary>
        /// Chosen in CheckForUpdate and read by the update and cancel button handlers to decide
        /// what the shared update screen does.
        /// </summary>
        private enum UpdateType
        {
            AppUpdate,
            ContentUpdate,
        }

        [SerializeField]
        private Button laterButton;

        [SerializeField]
        private Button updateButton;

        [SerializeField]
        private Button cancelButton;

        [SerializeField]
        private TextLocalization headerText;

        [SerializeField]
        private TextLocalization infoText;

        [SerializeField]
        private TextLocalization updateButtonText;

        [SerializeField]
        private Text progressText;

        [SerializeField]
        private Image progressImage;

        [SerializeField]
        private Text statusText;

        [SerializeField]
        private GameObject channelScreen;

        [SerializeField]
        private GameObject updateScreen;

        [SerializeField]
        private GameObject contentUpdateScreen;

        [SerializeField]
        private GameObject changelogScreen;

        [SerializeField]
        private GameObject errorScreen;

        [SerializeField]
        private Button errorScreenCancelButton;

        /// <summary>
        /// Read only when the changelog OK button is pressed; checked means stop showing
        /// changelogs.
        /// </summary>
        [SerializeField]
        private Toggle changelogToggle;

        [SerializeField]
        private Button changelogOkButton;

        [SerializeField]
        private Button selectChannelButton;

        /// <summary>
        /// Holds the configured channel entries, which ShowChannelScreen filters by the user's
        /// rights each time it is shown.
        /// </summary>
        [SerializeField]
        private ComboBox channelComboBox;

        [SerializeField]
        private Text changelogText;

        [SerializeField]
        private Dropdown languageDropdown;

        [Inject]
        protected IRepository repository;

        [Inject]
        protected IUnityProvider unityProvider;

        [Inject]
        protected IMagicLensSetup magicLensSetup;

        [Inject]
        protected AuthenticationService authenticationService;

        [Inject]
        protected Core.Localization.ILocalizationManager localizationManager;

        /// <summary>
        /// Created once by Initialize; a non-null value is what marks the component as initialized.
        /// </summary>
        private DeploymentService deploymentService;

        /// <summary>
        /// Set by each successful LoadDeploymentInfo and used by the version checks, the update
        /// button and SaveChangelog; null before that.
        /// </summary>
        private ReleaseInfo deploymentInfo;

        private UpdateType updateType;

        /// <summary>
        /// Non-null only while SynchronizationAsync runs, so the completion handler can stop it.
        /// </summary>
        private Coroutine synchronizationCoroutine;

        /// <summary>
        /// Maps language code to changelog text, filled from PlayerPrefs at start and replaced
        /// after each successful sync.
        /// </summary>
        private Dictionary<string, string> changelogs = new Dictionary<string, string>();

        /// <summary>
        /// Holds the same codes as the keys of changelogs, in dropdown order, so a dropdown index
        /// maps to a text.
        /// </summary>
        private List<string> changelogLanguages = new List<string>();

        /// <summary>
        /// Raised when the app may proceed: no update, update postponed, load failure, successful
        /// sync, or error screen cancelled.
        /// </summary>
        public event EventHandler ContentSynchronizedEvent;

        /// <summary>
        /// True when content must be downloaded before use; CheckForUpdate then removes the later
        /// and cancel buttons so the update cannot be skipped.
        /// </summary>
        public bool IsContentUpdateNecessary
        {
            get
            {
                // The property is public and can be read before injection has run, so it injects
                // on demand.
                if (repository == null)
                {
                    IoCContainer.Instance.BuildUp(this);
                }

                // No local config file means no content was ever downloaded, and a ContentVersion
                // of "0" means no version was recorded; either one forces a content update.
                bool noContentExistsLocal = repository.GetFilePath(MlcConfigFile) == null;
                bool versionNotInitialized = magicLensSetup.ProjectSettings.ContentVersion == "0";
                return noContentExistsLocal || versionNotInitialized;
            }
        }

        void Awake()
        {
            // Initialize ends with Hide, which may activate the object to show a stored changelog;
            // the next line deactivates it anyway, so nothing shows until a Show method runs.
            Initialize();
            gameObject.SetActive(false);
        }

        public void ShowContentErrorScreen()
        {
            channelScreen.SetActive(false);
            updateScreen.SetActive(false);
            contentUpdateScreen.SetActive(false);
            changelogScreen.SetActive(false);
            errorScreen.SetActive(true);
            // Cancelling is offered only when usable content already exists; otherwise the user
            // stays on the error screen.
            errorScreenCancelButton.gameObject.SetActive(!IsContentUpdateNecessary);
            gameObject.SetActive(true);
        }

        public void ShowChannelScreen()
        {
            gameObject.SetActive(true);
            channelScreen.SetActive(true);
            updateScreen.SetActive(false);
            contentUpdateScreen.SetActive(false);
            changelogScreen.SetActive(false);
            errorScreen.SetActive(false);

            selectChannelButton.interactable = true;

            //Display user rights
            var items = channelComboBox.Items;
            // Entries are re-added from the captured list by caption: "Internal" only for root
            // users, "Test" only with the test release right, "Release" for everyone, and any
            // other caption is dropped.
            channelComboBox.ClearItems();

            foreach (var item in items)
            {
                if (item.Caption == "Internal" && authenticationService.IsRoot)
                {
                    channelComboBox.AddItems(item);
                }
                else if (item.Caption == "Test" && authenticationService.HasTestReleaseRight)
                {
                    channelComboBox.AddItems(item);
                }
                else if (item.Caption == "Release")
                {
                    channelComboBox.AddItems(item);
                }
            }
            // Set to the entry count before filtering, not to the number re-added.
            channelComboBox.ItemsToDisplay = items.Length;

        }

        /// <summary>
        /// Calls Initialize itself, so it works whether or not Awake has run. Without a release
        /// channel it shows the channel picker, whose button sets the channel and calls this method
        /// again.
        /// </summary>
        public void CheckForUpdate()
        {
            Initialize();
            if (!authenticationService.HasReleaseChannel())
            {
                ShowChannelScreen();
                return;
            }
            else
            {
                selectChannelButton.interactable = true;
            }
            // Captured before the asynchronous load, so the decision uses the local state at the
            // time of the check.
            var isContentUpdateNecessary = IsContentUpdateNecessary;

            deploymentService.LoadDeploymentInfo().Then(deploymentInfo =>
            {
                this.deploymentInfo = deploymentInfo;

                Log.Info("ApplicationVersion: " + deploymentInfo.ApplicationVersion);
                Log.Info("ApplicationPath: " + deploymentInfo.ApplicationPath);

                Log.Info("ContentVersion: " + deploymentInfo.ContentVersion);
                Log.Info("ContentPath: " + deploymentInfo.ContentPath);

                Log.Info("Installed ApplicationVersion: " + deploymentInfo.InstalledApplicationVersion);
                Log.Info("Installed ContentVersion: " + deploymentInfo.InstalledContentVersion);

                // Required content cannot be postponed, so both skip buttons are removed.
                laterButton.gameObject.SetActive(!isContentUpdateNecessary);
                cancelButton.gameObject.SetActive(!isContentUpdateNecessary);

                // An application update takes precedence; otherwise content is updated when it is
                // required locally or when the server's content version differs.
                if (IsAppUpdate())
                {
                    updateType = UpdateType.AppUpdate;
                    SetAppUpdateText();
                    Show();
                }
                else if (isContentUpdateNecessary || IsContentUpdate())
                {
                    updateType = UpdateType.ContentUpdate;
                    SetContentUpdateText();
                    Show();
                }
                else
                {
                    Hide();
                    OnContentSynchronized();
                }

                return deploymentInfo;
            }).Catch(e =>
            {
                // A failed load is treated like no update: the app continues with whatever content
                // it has.
                Log.Error("Error loading the deployment service", e);
                Hide();
                OnContentSynchronized();
            });
        }

        private void Initialize()
        {
            if (deploymentService != null)
            {
                return;
            }

            IoCContainer.Instance.BuildUp(this);
            // Listeners are added only here, behind the null check above, so repeated calls do not
            // register any button handler twice.
            deploymentService = new DeploymentService(repository, unityProvider, magicLensSetup, authenticationService);

            laterButton.onClick.AddListener(HandleLaterButtonClicked);
            updateButton.onClick.AddListener(HandleUpdateButtonClicked);
            cancelButton.onClick.AddListener(HandleCancelButtonClicked);
            changelogOkButton.onClick.AddListener(HandleChangelogOkButtonClicked);
            errorScreenCancelButton.onClick.AddListener(HandleErrorScreenCancelButtonClicked);
            selectChannelButton.onClick.AddListener(HandleSelectChannelClicked);

            // Restores changelogs saved by an earlier run, so they can be shown before new release
            // info arrives.
            LoadChangelog();

            Hide();
        }

        private bool IsAppUpdate()
        {
            // Any string difference counts, so a server version lower than the installed one also
            // triggers the app update.
            if (!magicLensSetup.ProjectSettings.EnableAppUpdate)
                return false;

            return deploymentInfo.InstalledApplicationVersion != deploymentInfo.ApplicationVersion;
        }

        private bool IsContentUpdate()
        {
            // Outside the editor, content is offered only when the installed app version is the
            // same as or newer than the server's; installed 1.2 with server 1.3 returns false
            // here.
            if (!UnityEngine.Application.isEditor && !DeploymentUtils.IsVersionLater(deploymentInfo.InstalledApplicationVersion, deploymentInfo.ApplicationVersion))
            {
                return false;
            }

            return deploymentInfo.InstalledContentVersion != deploymentInfo.ContentVersion;
        }

        /// <summary>
        /// Switches to the update screen; the error screen is not turned off here.
        /// </summary>
        private void Show()
        {
            gameObject.SetActive(true);
            updateScreen.SetActive(true);
            channelScreen.SetActive(false);
            contentUpdateScreen.SetActive(false);
            changelogScreen.SetActive(false);
        }

        private void Hide()
        {
            // Hide does not always deactivate: ShowChangelog keeps the object visible with the
            // changelog screen when a changelog is stored and not dismissed.
            ShowChangelog();
        }

        private void SetAppUpdateText()
        {
            headerText.SetTextId("deployment_app_header");
            infoText.SetTextId("deployment_app_info");
            updateButtonText.SetTextId("deployment_install_button");
            statusText.text = string.Empty;
        }

        private void SetContentUpdateText()
        {
            headerText.SetTextId("deployment_content_header");
            infoText.SetTextId("deployment_content_info");
            updateButtonText.SetTextId("deployment_update_button");
            statusText.text = string.Empty;
        }

        private void HandleUpdateButtonClicked()
        {
            if (updateType == UpdateType.AppUpdate)
            {
                var url = deploymentInfo.ApplicationPath;
                Log.Info("Update application - open url: " + url);
                // The app update is not installed in-process; the URL is opened and the app quits.
                UnityEngine.Application.OpenURL(url);
                UnityEngine.Application.Quit();
            }
            else
            {
                contentUpdateScreen.SetActive(true);
                // Clears the hide flag, so this update's changelog is shown once the sync succeeds
                // even if the user hid earlier ones.
                ResetChangelog();
                synchronizationCoroutine = StartCoroutine(SynchronizationAsync());
            }
        }

        private void HandleLaterButtonClicked()
        {
            Hide();
            OnContentSynchronized();
        }

        private void HandleErrorScreenCancelButtonClicked()
        {
            errorScreen.SetActive(false);
            Hide();
            OnContentSynchronized();
        }

        private void HandleChangelogOkButtonClicked()
        {
            HideChangelog();
        }

        private void HandleCancelButtonClicked()
        {
            // The cancel button acts only during a content update.
            if (updateType != UpdateType.ContentUpdate)
            {
                return;
            }

            // After a failed sync the button closes the dialog; during a running sync it only asks
            // the service to stop, and the dialog is not hidden here.
            if (deploymentService.SynchronizationError != null)
            {
                Hide();
                OnContentSynchronized();
            }
            else
            {
                deploymentService.StopSynchronizeContent();
            }
        }

        private void HandleSelectChannelClicked()
        {
            // Assumes SelectedIndex points at a valid entry of the filtered list.
            string selectedItem = channelComboBox.Items[channelComboBox.SelectedIndex].Caption;
            authenticationService.SetReleaseChannel(selectedItem);
            CheckForUpdate();
        }

        private IEnumerator SynchronizationAsync()
        {
            // Subscribed before starting so that an early completion is not missed; the handler
            // unsubscribes itself.
            deploymentService.SynchronizationCompleteEvent += HandleSynchronizationComplete;
            deploymentService.SynchronizeContent(deploymentInfo);

            var progress = deploymentService.SynchronizationProgress;
            // Updates once per frame until progress exceeds 1 or HandleSynchronizationComplete
            // stops the coroutine. "{0:###}" prints 0.456 as "46" and 0 as an empty string.
            while (progress <= 1.0f)
            {
                progress = deploymentService.SynchronizationProgress;
                progressText.text = string.Format("{0:###}", progress * 100);
                progressImage.fillAmount = progress;
                yield return null;
            }

            progressText.text = "100";

            synchronizationCoroutine = null;
        }

        private void HandleSynchronizationComplete(object sender, EventArgs e)
        {
            deploymentService.SynchronizationCompleteEvent -= HandleSynchronizationComplete;

            // Stopped so the coroutine cannot overwrite the progress display after completion.
            if (synchronizationCoroutine != null)
            {
                StopCoroutine(synchronizationCoroutine);
                synchronizationCoroutine = null;
            }

            if (deploymentService.SynchronizationError == null)
            {
                Log.Info("Synchronization completed");
                // Only a successful sync records the new content and app versions and persists the
                // changelog.
                magicLensSetup.ProjectSettings.ContentVersion = deploymentInfo.ContentVersion;
                magicLensSetup.ProjectSettings.AppVersion = deploymentInfo.ApplicationVersion;
                SaveChangelog();

                // Because ResetChangelog cleared the hide flag, this Hide shows the new changelog
                // if the release info had any.
                Hide();
                OnContentSynchronized();
            }
            else
            {
                Log.Error("Error in the synchronization: " + deploymentService.SynchronizationError);
                statusText.text = "Synchronization error.";
                ShowContentErrorScreen();
            }
        }

        private void OnContentSynchronized()
        {
            // Copied to a local, so a subscriber removing itself between the check and the call
            // cannot cause a null invocation.
            var handler = ContentSynchronizedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void ResetChangelog()
        {
            changelogScreen.SetActive(false);
            PlayerPrefs.SetInt(HideChangelogKey, 0);
            PlayerPrefs.Save();
        }

        private void SaveChangelog()
        {
            // Without release info or changelogs, the stored changelogs stay unchanged.
            if ((null != deploymentInfo) && (null != deploymentInfo.Changelogs))
            {
                changelogs.Clear();
                changelogLanguages.Clear();
                languageDropdown.ClearOptions();

                for (int i = 0; i < deploymentInfo.Changelogs.Count; i++)
                {
                    var languageCode = deploymentInfo.Changelogs[i].LanguageCode;
                    var text = deploymentInfo.Changelogs[i].Text;
                    changelogLanguages.Add(deploymentInfo.Changelogs[i].LanguageCode);
                    // Dictionary.Add throws ArgumentException if a language code appears twice in
                    // the release info.
                    changelogs.Add(languageCode, text);
                    PlayerPrefs.SetString(ChangelogTextKey + languageCode, text);
                }

                languageDropdown.AddOptions(changelogLanguages);
                // Codes are joined with commas so LoadChangelog can split them back; ["en","de"]
                // is stored as "en,de".
                PlayerPrefs.SetString(ChangelogLanguages, string.Join(",", changelogLanguages.ToArray()));
                PlayerPrefs.Save();
            }
        }

        private void LoadChangelog()
        {
            languageDropdown.ClearOptions();
            changelogs.Clear();
            changelogLanguages.Clear();

            var storedLanguages = PlayerPrefs.GetString(ChangelogLanguages, string.Empty);
            if (!string.IsNullOrEmpty(storedLanguages))
            {
                var languageCodes = storedLanguages.Split(new[] { ',' });

                foreach (var languageCode in languageCodes)
                {
                    // Each code reads its text from the prefix plus the code; a missing key yields
                    // an empty text.
                    var text = PlayerPrefs.GetString(ChangelogTextKey + languageCode, string.Empty);
                    changelogs.Add(languageCode, text);
                    changelogLanguages.Add(languageCode);
                }

                languageDropdown.AddOptions(changelogLanguages);
            }
        }

        private void ShowChangelog()
        {
            var value = PlayerPrefs.GetInt(HideChangelogKey, 0);

            if (value == 0 && changelogs.Count > 0)
            {
                // Setting Dropdown.value raises onValueChanged when the value changes, so the
                // listener is detached while resetting to the first language and attached again
                // afterwards; removing it first also prevents adding it twice.
                languageDropdown.onValueChanged.RemoveListener(languageChanged);
                languageDropdown.value = 0;
                languageDropdown.onValueChanged.AddListener(languageChanged);
                // Called directly because the reset above sent no notification.
                languageChanged(0);

                gameObject.SetActive(true);
                changelogScreen.SetActive(true);
                // The language picker is shown only when there is more than one changelog.
                languageDropdown.gameObject.SetActive(changelogs.Count > 1);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        private void HideChangelog()
        {
            languageDropdown.onValueChanged.RemoveListener(languageChanged);

            // A checked toggle stores 1, which makes later ShowChangelog calls deactivate the
            // object instead.
            PlayerPrefs.SetInt(HideChangelogKey, changelogToggle.isOn ? 1 : 0);
            PlayerPrefs.Save();
            changelogScreen.SetActive(false);
            gameObject.SetActive(false);
        }

        private void languageChanged(int index)
        {
            // Ignores an index beyond the stored languages or a code without text.
            if (index < changelogLanguages.Count && changelogs.ContainsKey(changelogLanguages[index]))
            {
                changelogText.text = changelogs[changelogLanguages[index]];
            }
        }
    }

}
