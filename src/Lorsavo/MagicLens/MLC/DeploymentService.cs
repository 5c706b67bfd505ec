/*
 * Fetches the active release description from a deployment web service and brings the local
 * repository content in line with it. LoadDeploymentInfo posts the auth token, experience id and
 * platform as JSON from a coroutine and resolves the parsed ReleaseInfo through a promise.
 * SynchronizeContent compares the installed file list (name to hash) with the release's list and
 * then runs a chain of stages: download new or changed files into a temporary cache folder, let
 * DeploymentFileManager apply them to the repository and remove dropped files, then write
 * installed-content.json and project-settings.json. The synchronizationInfo field carries the
 * state of one run across these event-driven stages. SynchronizationCompleteEvent fires after the
 * last stage or after a failed download or file stage, and SynchronizationError tells the two
 * cases apart.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Lorsavo.MagicLens.Core.Utils;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.MLC.Authorization;
using Lorsavo.MagicLens.Experience.MultiStationBuilds;

namespace Lorsavo.MagicLens.MLC
{
    public class DeploymentService
    {
        private static readonly Lorsavo.MagicLens.Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass();

        /// <summary>
        /// Repository resource that lists the name and hash of each installed file; it is read at
        /// the start of an incremental sync and rewritten at the repository root once a sync
        /// succeeds.
        /// </summary>
        private const string ContentFilesResourceId = "installed-content.json";
        
        private const string ContentType = "application/json";

        // Actions
        private const string ActiveReleaseAction = "getActiveRelease";
        /// <summary>
        /// Action names are appended to the service path; GetDeploymentReleaseInfoUrl picks one by
        /// release channel.
        /// </summary>
        private const string ActiveTestReleaseAction = "getActiveTestRelease";
        private const string ActiveInternalReleaseAction = "getActiveInternalRelease";

        // Path
        private const string DeploymentServicePath = "/deployment/";

        /// <summary>
        /// Stages of a run in the order they are entered; SynchronizationProgress and
        /// StopSynchronizeContent branch on the current one.
        /// </summary>
        private enum SynchronizationStatus
        {
            Prepare,
            Download,
            UpdateRepository,
            UpdateSettings,
            Completed
        }

        /// <summary>
        /// State of a single synchronization run, created fresh by CreateSynchronizationInfo each
        /// time a sync starts.
        /// </summary>
        private class SynchronizationInfo
        {
            public SynchronizationStatus Status { get; set; }
            public ReleaseInfo ReleaseInfo { get; set; }
            public bool IsFullSynchronization { get; set; }
            public string DownloadRoot { get; set; }
            /// <summary>
            /// Relative file name to expected hash, holding only files that are new or whose hash
            /// differs from the installed one.
            /// </summary>
            public Dictionary<string, string> DownloadFiles { get; set; }
            /// <summary>
            /// Names present in the installed list but absent from the release.
            /// </summary>
            public List<string> DeleteFiles { get; set; }
            public DownloadManager DownloadManager { get; set; }
            public DeploymentFileManager DeploymentFileManager { get; set; }
            public float Progress { get; set; }
        }

        private IRepository repository;
        private IUnityProvider unityProvider;
        private AuthenticationService authenticationService;
        private IMagicLensSetup magicLensSetup;
        /// <summary>
        /// Null until the first sync starts; afterwards it keeps the latest run, including its
        /// Completed status.
        /// </summary>
        private SynchronizationInfo synchronizationInfo;

        /// <summary>
        /// Reset to null when a sync starts and set from the download or file manager's
        /// ErrorMessage on failure; listeners read it after SynchronizationCompleteEvent to tell
        /// success from failure.
        /// </summary>
        public string SynchronizationError { get; private set; }

        public DeploymentService(IRepository repository, IUnityProvider unityProvider, IMagicLensSetup magicLensSetup, AuthenticationService authenticationService)
        {
            this.repository = repository;
            this.unityProvider = unityProvider;
            this.magicLensSetup = magicLensSetup;
            this.authenticationService = authenticationService;
        }

        /// <summary>
        /// Maps the stages onto 0 to 1 with downloading taking the first 80% and the repository
        /// update the last 20%. For example, download progress 0.5 gives 0.4, and file-manager
        /// progress 0.5 gives 0.5 * 0.2 + 0.8 = 0.9.
        /// </summary>
        public float SynchronizationProgress
        {
            get
            {
                if(synchronizationInfo == null)
                {
                    return 0;
                }

                switch (synchronizationInfo.Status)
                {
                    case SynchronizationStatus.Prepare:
                        return 0.0f;

                    case SynchronizationStatus.Download:
                        return synchronizationInfo.DownloadManager.GetProgress() * 0.8f;

                    case SynchronizationStatus.UpdateRepository:
                        return synchronizationInfo.DeploymentFileManager.Progress * 0.2f + 0.8f;

                    case SynchronizationStatus.UpdateSettings:
                        return 1.0f;

                    case SynchronizationStatus.Completed:
                        return 1.0f;
                }

                return 0;
            }
        }

        /// <summary>
        /// Raised on success and on failure alike; SynchronizationError is null only on success.
        /// </summary>
        public event EventHandler SynchronizationCompleteEvent;

        /// <summary>
        /// Wraps the request coroutine in a promise; it rejects on an unknown platform, a transport
        /// error or a response body that does not parse.
        /// </summary>
        public IPromise<ReleaseInfo> LoadDeploymentInfo()
        {
            return Promise<ReleaseInfo>.Create((resolve, reject) =>
            {
                unityProvider.StartCoroutine(LoadDeploymentInfoAsync(resolve, reject));
            });
        }

        public void SynchronizeContent(ReleaseInfo deploymentInfo)
        {
            SynchronizeContent(deploymentInfo, false);
        }

        /// <summary>
        /// Treats the installed list as empty, so every file of the release is downloaded and no
        /// file is put on the delete list.
        /// </summary>
        public void ForceSynchronizeContent(ReleaseInfo deploymentInfo)
        {
            SynchronizeContent(deploymentInfo, true);
        }

        /// <summary>
        /// Only has an effect while files are downloading; once the repository update or settings
        /// stage has begun, the run continues.
        /// </summary>
        public void StopSynchronizeContent()
        {
            if (synchronizationInfo == null || synchronizationInfo.Status != SynchronizationStatus.Download)
            {
                return;
            }

            synchronizationInfo.DownloadManager.CancelDownload();
        }

        private IEnumerator LoadDeploymentInfoAsync(ResolveDelegate<ReleaseInfo> resolve, RejectDelegate reject)
        {
            ProjectSettings projectSettings = magicLensSetup.ProjectSettings;
            string platform = GetPlatformName();

            if (platform == null)
            {
                reject(new Exception("Unknown platform"));
                yield break;
            }

            // The request body is the JSON form of these parameters.
            DeploymentParameters deploymentParams = new DeploymentParameters(authenticationService.Token,
                projectSettings.ExperienceId, platform);
            string json = JsonUtility.ToJson(deploymentParams);

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", ContentType);

            string deploymentUrl = GetDeploymentReleaseInfoUrl();
            Log.Info("Release Info url = " + deploymentUrl);

            // Passing post data makes WWW send a POST; the coroutine resumes when the request has
            // finished.
            WWW deploymentRequest = new WWW(deploymentUrl, Encoding.UTF8.GetBytes(json), headers);
            yield return deploymentRequest;

            DeploymentResponse deploymentResponse = GetDeploymentResponse(deploymentRequest.text);
            // A response counts only if there was no transport error and the body parsed into a
            // DeploymentResponse.
            bool isValidRequest = string.IsNullOrEmpty(deploymentRequest.error) && deploymentResponse != null;

            if (isValidRequest)
            {
                ReleaseInfo releaseInfo = deploymentResponse.Result;
                // Installed versions are filled in locally so callers can compare them with the
                // versions of the release.
                releaseInfo.InstalledApplicationVersion = ProjectUtil.GetCurrentStationBuildSetting().itsVersion;
                releaseInfo.InstalledContentVersion = projectSettings.ContentVersion;
                resolve(releaseInfo);
            }
            else
            {
                // Prefers the server's message when the body parsed despite an error, otherwise
                // falls back to the transport error text.
                string errorMessage = deploymentResponse != null ? deploymentResponse.Message : deploymentRequest.error;
                Log.Error("Error:  " + errorMessage);
                Log.Error("Json-Response: " + deploymentRequest.text);
                reject(new Exception(errorMessage));
            }
        }

        private string GetDeploymentServiceUrl(string serviceAction)
        {
            return magicLensSetup.ProjectSettings.ServiceLocation + DeploymentServicePath + serviceAction;
        }

        private string GetDeploymentReleaseInfoUrl()
        {
            string serviceAction;

            // Internal and Test channels get their own actions; any other channel asks for the
            // general active release.
            switch (authenticationService.ReleaseChannel)
            {
                case ReleaseChannel.Internal:
                    serviceAction = ActiveInternalReleaseAction;
                    break;
                case ReleaseChannel.Test:
                    serviceAction = ActiveTestReleaseAction;
                    break;
                default:
                    serviceAction = ActiveReleaseAction;
                    break;
            }

            return GetDeploymentServiceUrl(serviceAction);
        }

        /// <summary>
        /// Both paths build the run state and start downloading; the incremental path does so only
        /// after the installed list has loaded asynchronously.
        /// </summary>
        private void SynchronizeContent(ReleaseInfo releaseInfo, bool isFullSynchronization)
        {
            SynchronizationError = null;
            if (isFullSynchronization)
            {
                Log.Info("Full synchronization, ignore installed content");
                DeploymentFileContent installedFileContent = new DeploymentFileContent();
                CreateSynchronizationInfo(releaseInfo, isFullSynchronization, installedFileContent);
                DownloadContent();
            }
            else
            {
                Log.Info("Load installed content-files: " + ContentFilesResourceId);


                // A failed load is logged and replaced by an empty JSON object, so the sync still
                // goes ahead.
                repository.LoadText(ContentFilesResourceId, false, true)
                    .Recover((exception) =>
                    {
                        Log.InfoFormat("Can not find the content-file {0}. Full synchronization.", ContentFilesResourceId);
                        return "{}"; // return an empty content by default
                    })
                    .OnResolved((installedFileContentAsText) =>
                    {
                        DeploymentFileContent installedFileContent = JsonUtility.FromJson<DeploymentFileContent>(installedFileContentAsText);
                        CreateSynchronizationInfo(releaseInfo, isFullSynchronization, installedFileContent);
                        DownloadContent();
                    });
            }
        }

        /// <summary>
        /// Must run before DownloadContent, which reads the file lists and download root set here.
        /// </summary>
        private void CreateSynchronizationInfo(ReleaseInfo deploymentInfo, bool isFullSynchronization, DeploymentFileContent installedFileContent)
        {
            synchronizationInfo = new SynchronizationInfo();
            synchronizationInfo.Status = SynchronizationStatus.Prepare;
            synchronizationInfo.ReleaseInfo = deploymentInfo;
            synchronizationInfo.DownloadRoot = PathUtils.CombinePathForward(Application.temporaryCachePath, "magic-lens-download");
            synchronizationInfo.IsFullSynchronization = isFullSynchronization;

            // Clears leftovers of an earlier run so that the folder later handed to
            // DeploymentFileManager holds only this run's downloads.
            if (Directory.Exists(synchronizationInfo.DownloadRoot))
            {
                Directory.Delete(synchronizationInfo.DownloadRoot, true);
            }

            // Example: installed {a:h1, b:h2, x:h5} and release {a:h1, b:h3, c:h4} give downloads
            // {b:h3, c:h4} and deletions [x]; a is unchanged and skipped.
            Dictionary<string, string> installedFileMap = CreateContentFileMap(installedFileContent.ContentFiles);
            Dictionary<string, string> synchronizeFileMap = CreateContentFileMap(synchronizationInfo.ReleaseInfo.ContentFiles);
            synchronizationInfo.DownloadFiles = GetFilesToDownload(installedFileMap, synchronizeFileMap);
            synchronizationInfo.DeleteFiles = GetFilesToDelete(installedFileMap, synchronizeFileMap);
            Log.InfoFormat("Number of files to download: {0}. Number of files to delete: {1}.", synchronizationInfo.DownloadFiles.Count, synchronizationInfo.DeleteFiles.Count);
        }
        
        private void DownloadContent()
        {
            Log.Info("Start downloading content");
            string deploymentFileServiceUrl = GetDeploymentServiceUrl(synchronizationInfo.ReleaseInfo.ContentPath);
            Log.Info("Download files from server: " + deploymentFileServiceUrl);

            Log.Warn("Set screen timeout to neversleep");
            // Keeps the device awake while a possibly long download runs.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            synchronizationInfo.Status = SynchronizationStatus.Download;
            synchronizationInfo.DownloadManager = new DownloadManager(unityProvider, deploymentFileServiceUrl, 2);
            // The handler is attached before Download starts, so a completion raised during the
            // call is still seen.
            synchronizationInfo.DownloadManager.DownloadCompletedEvent += HandleDownloadCompleted;
            synchronizationInfo.DownloadManager.Download(synchronizationInfo.DownloadFiles, deploymentFileServiceUrl, synchronizationInfo.DownloadRoot);
        }

        private void UpdateRepositoryContent()
        {
            Log.Info("Update repository content");
            synchronizationInfo.Status = SynchronizationStatus.UpdateRepository;

            synchronizationInfo.DeploymentFileManager = new DeploymentFileManager(unityProvider, repository.RootPath);
            Log.InfoFormat("Synchronize from source path {0} with repository path {1}", synchronizationInfo.DownloadRoot, repository.RootPath);
            DeploymentFileManager deploymentFileManager = synchronizationInfo.DeploymentFileManager;
            deploymentFileManager.SynchronizationCompleteEvent += HandleFileSynchronizationCompleted;

            // Required by a method that can only accept List<>
            List<string> existingContentFiles = new List<string>(synchronizationInfo.DownloadFiles.Keys);
            deploymentFileManager.Synchronize(synchronizationInfo.DownloadRoot, synchronizationInfo.DeleteFiles, existingContentFiles);
        }

        /// <summary>
        /// Overwrites both files at the repository root; installed-content.json written here
        /// becomes the installed list for the next incremental sync, so it records the release only
        /// after the repository update succeeded.
        /// </summary>
        private void UpdateProjectSettings()
        {
            Log.Info("Update project settings");
            synchronizationInfo.Status = SynchronizationStatus.UpdateSettings;

            string repositoryRootPath = repository.RootPath;

            // Save installed content-files
            Log.Info("Save content-files");
            string installedContentFilesNamePath = PathUtils.CombinePathForward(repositoryRootPath, ContentFilesResourceId);
            using (FileStream stream = new FileStream(installedContentFilesNamePath, FileMode.Create))
            {
                // Stores the release's complete file list, not just the files downloaded in this
                // run.
                DeploymentFileContent installedFileContent = new DeploymentFileContent(synchronizationInfo.ReleaseInfo.ContentFiles);
                string installedContentFilesText = JsonUtility.ToJson(installedFileContent);
                byte[] installedContentFilesBytes = Encoding.UTF8.GetBytes(installedContentFilesText);
                stream.Write(installedContentFilesBytes, 0, installedContentFilesBytes.Length);
            }

            // Update project settings
            ProjectSettings projectSettings = magicLensSetup.ProjectSettings;
            // The shared ProjectSettings object is changed in place, so other readers see the new
            // versions even before the file is written.
            projectSettings.AppVersion = synchronizationInfo.ReleaseInfo.ApplicationVersion;
            projectSettings.ContentVersion = synchronizationInfo.ReleaseInfo.ContentVersion;

            string projectSettingsPath = PathUtils.CombinePathForward(repositoryRootPath, "project-settings.json");
            using (FileStream stream = new FileStream(projectSettingsPath, FileMode.Create))
            {
                string projectSettingsText = JsonUtility.ToJson(projectSettings);
                byte[] projectSettingsBytes = Encoding.UTF8.GetBytes(projectSettingsText);
                stream.Write(projectSettingsBytes, 0, projectSettingsBytes.Length);
            }

            Log.Info("Successfully updated project settings");
        }

        /// <summary>
        /// Settings are saved before the status becomes Completed and the event fires, so listeners
        /// see the updated files.
        /// </summary>
        private void FinishContentSynchronization()
        {
            UpdateProjectSettings();

            Log.Info("Successfully synchronized the content");
            synchronizationInfo.Status = SynchronizationStatus.Completed;
            OnSynchronizationCompleted();
        }

        /// <summary>
        /// Unsubscribes first so a later event from the same manager cannot start the repository
        /// stage twice; on a download error the repository is left untouched and completion is
        /// raised with the error set.
        /// </summary>
        private void HandleDownloadCompleted(object sender, EventArgs args)
        {
            Log.Info("Download completed");
            synchronizationInfo.DownloadManager.DownloadCompletedEvent -= HandleDownloadCompleted;
            if (synchronizationInfo.DownloadManager.ErrorMessage != null)
            {
                SynchronizationError = synchronizationInfo.DownloadManager.ErrorMessage.ToString();
                OnSynchronizationCompleted();
            }
            else
            {
                UpdateRepositoryContent();
            }
        }

        /// <summary>
        /// On an error the settings and installed list are not rewritten, so the next incremental
        /// sync still compares against the previous installed list.
        /// </summary>
        private void HandleFileSynchronizationCompleted(object sender, EventArgs e)
        {
            Log.Info("File sychnronization completed");
            synchronizationInfo.DeploymentFileManager.SynchronizationCompleteEvent -= HandleFileSynchronizationCompleted;

            if (synchronizationInfo.DeploymentFileManager.ErrorMessage != null)
            {
                SynchronizationError = synchronizationInfo.DeploymentFileManager.ErrorMessage.ToString();
                Log.Error("SynchronizationError: " + SynchronizationError);
                OnSynchronizationCompleted();
            }
            else
            {
                FinishContentSynchronization();
            }
        }

        /// <summary>
        /// Builds a name-to-hash lookup; Dictionary.Add throws on a repeated name, so a list
        /// containing duplicate names aborts the run.
        /// </summary>
        private Dictionary<string, string> CreateContentFileMap(List<DeploymentFileInfo> contentFiles)
        {
            Dictionary<string, string> contentFileMap = new Dictionary<string, string>();

            for (int i = 0; i < contentFiles.Count; i++)
            {
                contentFileMap.Add(contentFiles[i].Name, contentFiles[i].Hash);
            }

            return contentFileMap;
        }

        /// <summary>
        /// A release file is downloaded when it is not installed or when its hash differs from the
        /// installed hash.
        /// </summary>
        private Dictionary<string, string> GetFilesToDownload(Dictionary<string, string> installedFiles, Dictionary<string, string> synchronizeFiles)
        {
            Dictionary<string, string> filesToDownload = new Dictionary<string, string>();

            foreach (KeyValuePair<string, string> entry in synchronizeFiles)
            {
                string file = entry.Key;
                string hash = entry.Value;

                if (installedFiles.ContainsKey(file))
                {
                    if (hash != installedFiles[file])
                    {
                        filesToDownload.Add(file, hash);
                    }
                }
                else
                {
                    filesToDownload.Add(file, hash);
                }
            }

            return filesToDownload;
        }

        /// <summary>
        /// Only names are compared; changed files are replaced by download rather than deleted.
        /// </summary>
        private List<string> GetFilesToDelete(Dictionary<string, string> installedFiles, Dictionary<string, string> synchronizeFiles)
        {
            List<string> filesToDelete = new List<string>();

            foreach (KeyValuePair<string, string> entry in installedFiles)
            {
                string file = entry.Key;

                if (!synchronizeFiles.ContainsKey(file))
                {
                    filesToDelete.Add(file);
                }
            }

            return filesToDelete;
        }

        private string GetPlatformName()
        {
            return DeploymentPlatform.GetPlatformName();
        }

        /// <summary>
        /// Parse failures are logged and turned into null, which LoadDeploymentInfoAsync treats as
        /// an invalid response.
        /// </summary>
        private DeploymentResponse GetDeploymentResponse(string response)
        {
            try
            {
                return JsonUtility.FromJson<DeploymentResponse>(response);
            }
            catch (Exception e)
            {
                Log.Error("Error parsing JSON response: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Copying the delegate to a local first means a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void OnSynchronizationCompleted()
        {
            var eventHandler = SynchronizationCompleteEvent;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }
    }
}
