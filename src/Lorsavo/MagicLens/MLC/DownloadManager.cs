/*
 * Downloads a batch of files over HTTP with a fixed number of parallel WebClient instances and
 * skips files whose local copy already matches a given MD5 or size. Download fills a queue and
 * starts up to concurrentDownloadCount clients. Each client's completion handler verifies its
 * file, retries it on the same client up to downloadRestartCount times, then takes the next queued
 * file; the last client to finish raises DownloadCompletedEvent through the Unity dispatcher. A
 * failure past the retry limit cancels the whole batch. The queue, client list, progress map and
 * error state are shared by these callbacks and guarded by lockObject.
 */
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Networking;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Describes one transfer: source URI, local destination, and optional checks on the
    /// destination, where a null MD5 or a negative size turns that check off.
    /// </summary>
    public class FileSrcDst
    {

        public readonly Uri src;
        public readonly String dst;

        private String hashMd5;
        private long fileSize;

        public FileSrcDst(Uri src, string dst)
        {
            this.src = src;
            this.dst = dst;
            // Both checks start disabled.
            hashMd5 = null;
            fileSize = -1;
        }
        public void setCheckDestMd5(String hashMd5)
        {
            this.hashMd5 = hashMd5;
        }
        public void setCheckDestFileSize(long fileSize)
        {
            this.fileSize = fileSize;
        }
        public bool isCheckDestMd5Active()
        {
            return (hashMd5 != null);
        }
        public bool isCheckDestFileSizeActive()
        {
            return (fileSize >= 0L);
        }

        public long FileSize
        {
            get { return fileSize; }
        }

        public String HashMd5
        {
            get { return hashMd5; }
        }




    }

    public class DownloadManager
    {
        /// <summary>
        /// Values are in milliseconds: 60000 is one minute and 3600000 one hour; both are passed to
        /// WebClientWithTimeout.
        /// </summary>
        private const int WebClientTimeout = 60000;
        private const int WebClientReadWriteTimeout = 3600000;
        /// <summary>
        /// Counts retries after the first attempt. DownloadCnt starts at 0 and a failed file is
        /// retried while it is below this value, so 3 allows four attempts in total.
        /// </summary>
        private int downloadRestartCount = 3;

        static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private int concurrentDownloadCount;
        private Queue<FileSrcDst> downloadFiles;
        /// <summary>
        /// Fraction from 0 to 1 per destination path, used for the overall progress.
        /// </summary>
        private Dictionary<string, float> downloadProgressForFiles;
        /// <summary>
        /// Clients currently working; a non-empty list blocks a new Download call.
        /// </summary>
        private List<WebClient> activeWebClients;
        private object lockObject;
        private IUnityProvider unityProvider;
        private WebProxy webProxy;

        /// <summary>
        /// Passed as the UserState of each async download, so the completion and progress handlers
        /// know the file, its client and its retry count.
        /// </summary>
        private class DownloadState
        {
            public DownloadState (FileSrcDst fileInfo, WebClient webClient)
            {
                FileInfo = fileInfo;
                WebClient = webClient;
            }

            public FileSrcDst FileInfo { get; private set; }
            public WebClient WebClient { get; set; }
            public DateTime LastAccess { get; set; }
            public int Progress { get; set; }
            public long BytesReceived { get; set; }
            public long TotalBytesToReceive { get; set; }
            public int DownloadCnt { get; set; }
        }


        public DownloadManager (IUnityProvider unityProvider, string serverUrl, int concurrentDownloadCount)
        {
            var proxyString = ProxyUtil.GetSystemProxy(serverUrl);
            if (proxyString != null)
            {
                Log.Warn("GOT PROXY:" + proxyString);
                webProxy = new WebProxy("http://" + proxyString);
            }
            else
            {
                Log.Warn("GOT NO Proxy");
            }

            this.unityProvider = unityProvider;
            this.concurrentDownloadCount = concurrentDownloadCount;
            this.downloadFiles = new Queue<FileSrcDst> ();
            this.activeWebClients = new List<WebClient> ();
            this.downloadProgressForFiles = new Dictionary<string, float> ();
            this.lockObject = new object ();

            // A process-wide setting, raised above the worker count so parallel requests to one
            // host are not held back by the connection limit.
            ServicePointManager.DefaultConnectionLimit = this.concurrentDownloadCount + 5;

            if (UnityEngine.Application.isEditor)
            {
                // In the editor a failed file is not retried.
                this.downloadRestartCount = 0;
            }
        }

        public bool IsFinished { get; private set; }
        public Exception ErrorMessage { get; private set; }

        /// <summary>
        /// Averages the per-file fractions, so files at 1.0, 0.5 and 0.0 give 0.5. With no entries,
        /// e.g. after a cancel, the float division 0/0 yields NaN.
        /// </summary>
        public float GetProgress ()
        {
            lock (this.lockObject)
            {
                var progress = 0.0f;
                foreach (var downloadProgressForFile in this.downloadProgressForFiles.Values)
                {
                    progress += downloadProgressForFile;
                }

                return progress / this.downloadProgressForFiles.Count;
            }
        }

        /// <summary>
        /// Keys are paths relative to both serverUrl and localRootPath, and values are their
        /// expected MD5 in hex.
        /// </summary>
        public void Download (Dictionary<string, string> files, string serverUrl, string localRootPath)
        {
            List<FileSrcDst> downloadFiles = new List<FileSrcDst> ();
            foreach (KeyValuePair<string, string> entry in files)
            {
                var file = entry.Key;
                var hash = entry.Value;


                // Escaped so that spaces and similar characters in file names form a valid URI.
                var serverPath = new Uri(Uri.EscapeUriString(serverUrl.CombinePathForward(file)));
                var localPath = localRootPath.CombinePathForward(file);

                // A key such as "../x" that resolves outside localRootPath is logged and skipped,
                // so files are written only below the root.
                if (!IsInsideRoot(localRootPath, localPath))
                {
                    Log.Error("Skip file outside of the content folder: " + file);
                    continue;
                }

                FileSrcDst entryToDownload = new FileSrcDst(serverPath, localPath);
                entryToDownload.setCheckDestMd5(hash);
                downloadFiles.Add(entryToDownload);
            }


            this.Download(downloadFiles);
        }


        private static bool IsInsideRoot(string localRootPath, string localPath)
        {
            try
            {
                // The trailing separator makes a root "/data/content" reject
                // "/data/content2/file".
                var root = Path.GetFullPath(string.IsNullOrEmpty(localRootPath) ? "." : localRootPath)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var full = Path.GetFullPath(localPath);
                return full.StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                // A path that cannot be resolved is treated as outside the root.
                return false;
            }
        }

        /// <summary>
        /// Returns true when the file must be downloaded, not when it is fine. A missing or
        /// unreadable destination fails every active check, so it gets downloaded.
        /// </summary>
        private bool CheckSingleFile(FileSrcDst file)
        {
            bool fileSizeOk = true;
            bool fileMd5Ok = true;

            if (file.isCheckDestFileSizeActive())
            {
                try
                {
                    FileInfo info = new FileInfo(file.dst);
                    fileSizeOk = (file.FileSize == info.Length);
                }
                catch (Exception)
                {
                    fileSizeOk = false;
                }
            }
            if (file.isCheckDestMd5Active())
            {
                try
                {
                    using (var md5 = MD5.Create())
                    {
                        using (var stream = File.OpenRead(file.dst))
                        {
                            var hash = md5.ComputeHash(stream);
                            var sb = new StringBuilder(2 * hash.Length);
                            for (int i = 0; i < hash.Length; i++)
                            {
                                sb.Append(hash[i].ToString("x2"));
                            }
                            // Hex digits are lowercase, e.g. byte 0xAB gives "ab"; the expected
                            // hash is lowercased too, so either case matches.
                            String localMd5 = sb.ToString().ToLower();
                            fileMd5Ok = localMd5.Equals(file.HashMd5.ToLower());


                        }
                    }

                }

                catch (Exception)
                {
                    fileMd5Ok = false;
                }

            }
            if ((!file.isCheckDestMd5Active()) && (!file.isCheckDestFileSizeActive()))
            {
                return true; //If there is no information to compare given, assume, that the file needs to be redownloaded
            }
            if (false == fileMd5Ok || false == fileSizeOk)
            {
                return true; //If any of the active checks is not OK, then the file needs be redownloaded
            }
            return false; //all checks are passed. no need to redownload
        }

        /// <summary>
        /// Does nothing if a previous batch still has active clients.
        /// </summary>
        public void Download (ICollection<FileSrcDst> files)
        {
            lock (this.lockObject)
            {
                if (this.activeWebClients.Count > 0)
                {
                    Log.Error("Another download is active. Wait until the download is finished or cancel the active download");
                    return;
                }

                this.IsFinished = false;
                this.ErrorMessage = null;

                foreach (var file in files)
                {
                    // Destination directories are created up front, even for files that end up
                    // skipped.
                    Directory.CreateDirectory(Path.GetDirectoryName(file.dst));
                    if (CheckSingleFile(file))
                    {
                        UnityEngine.Debug.LogWarning("Download:" + file.src + " -> " + file.dst);
                        this.downloadFiles.Enqueue(file);
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("Do not download:" + file.src + " -> " + file.dst);
                    }
                }

                this.downloadProgressForFiles.Clear();

                foreach (var file in files)
                {
                    // Keyed by destination, with skipped files counted as done. Contains uses
                    // reference equality because FileSrcDst does not override Equals.
                    this.downloadProgressForFiles[file.dst] = this.downloadFiles.Contains(file) ? 0.0f : 1.0f;
                }
                // With nothing to fetch, completion is raised at once, still through the
                // dispatcher.
                if (this.downloadFiles.Count == 0)
                {
                    OnDownloadCompleted();
                    return;
                }
                // Starts at most concurrentDownloadCount clients: with 10 queued files and a count
                // of 4, four start now and the completion handler hands the rest to clients as
                // they free up.
                for (int i = 0; i < this.concurrentDownloadCount; i++)
                {
                    var file = this.GetNextFileForDownload();
                    if (file == null)
                    {
                        break;
                    }

                    var webClient = this.CreateWebClient();

                    this.DownloadFile(webClient, file);
                }
            }
        }

        public void CancelDownload ()
        {
            lock (this.lockObject)
            {
                // The completion event fires only once per batch; an existing error is kept,
                // otherwise the batch is marked as cancelled.
                if (!this.IsFinished)
                {
                    this.ErrorMessage = this.ErrorMessage ?? new OperationCanceledException("Download cancelled");
                    this.OnDownloadCompleted();
                }

                // Clients are cancelled and disposed without unsubscribing; their late completion
                // callbacks return early because IsFinished is now true.
                foreach (var webClient in this.activeWebClients)
                {
                    webClient.CancelAsync();
                    webClient.Dispose();
                }
                this.activeWebClients.Clear();

                this.downloadFiles.Clear();
                this.downloadProgressForFiles.Clear();
            }
        }

        private WebClient CreateWebClient ()
        {
            var webClient = new WebClientWithTimeout(WebClientTimeout, WebClientReadWriteTimeout);
            webClient.Proxy = this.webProxy;


            // Callers must hold lockObject, because the client list is shared with the callbacks.
            this.activeWebClients.Add(webClient);

            webClient.DownloadFileCompleted += this.HandleDownloadFileCompleted;
            webClient.DownloadProgressChanged += this.HandleDownloadProgressChanged;

            return webClient;
        }

        private void DisposeWebClient (WebClient webClient)
        {
            webClient.DownloadFileCompleted -= this.HandleDownloadFileCompleted;
            webClient.DownloadProgressChanged -= this.HandleDownloadProgressChanged;

            this.activeWebClients.Remove(webClient);

            webClient.Dispose();
        }

        private void DownloadFile (WebClient webClient, FileSrcDst file)
        {
            Log.Info("Download file: " + file.src + " -> " + file.dst);

            var downloadState = new DownloadState (file, webClient);

            // Returns at once; HandleDownloadFileCompleted continues the work for this client.
            webClient.DownloadFileAsync(file.src, file.dst, downloadState);
        }

        private void RetryDownloadFile (DownloadState downloadState)
        {
            var file = downloadState.FileInfo;

            Log.Info("Retry download: " + file.src + " -> " + file.dst);

            downloadState.DownloadCnt++;
            // Reuses the same client and state, so the attempt count carries over.
            downloadState.WebClient.DownloadFileAsync(file.src, file.dst, downloadState);
        }

        private FileSrcDst GetNextFileForDownload ()
        {
            if (this.downloadFiles.Count == 0)
            {
                return null;
            }

            return this.downloadFiles.Dequeue();
        }

        private void HandleDownloadFileCompleted (object sender, AsyncCompletedEventArgs e)
        {
            lock (this.lockObject)
            {
                // Ignores callbacks from a batch that has already finished or been cancelled, such
                // as those following CancelAsync.
                if (this.IsFinished)
                {
                    return;
                }

                var downloadState = (DownloadState)e.UserState;
                var webClient = downloadState.WebClient;

                Log.Info("Download for file completed: " + downloadState.FileInfo.src);

                if (e.Error != null)
                {
                    // ErrorMessage is shared by all clients; it is cleared again before a retry so
                    // it does not fail the next file.
                    this.ErrorMessage = e.Error;
                }
                else if ((downloadState.FileInfo.isCheckDestMd5Active() || downloadState.FileInfo.isCheckDestFileSizeActive()) && CheckSingleFile(downloadState.FileInfo))
                {
                    // Reached when the transfer succeeded but CheckSingleFile still reports a hash
                    // or size mismatch.
                    this.ErrorMessage = new Exception("File checksum error: " + downloadState.FileInfo.src);
                }
                if (this.ErrorMessage != null)
                {
                    // Out of retries: the whole batch is cancelled and this error stays as
                    // ErrorMessage. CancelDownload re-enters lockObject, which Monitor allows on
                    // the same thread.
                    if (downloadState.DownloadCnt >= this.downloadRestartCount)
                    {
                        LogDownloadError(downloadState);
                        this.CancelDownload();
                        return;
                    }
                    else
                    {
                        LogDownloadError(downloadState);
                        this.ErrorMessage = null;
                        this.RetryDownloadFile(downloadState);
                        return;
                    }
                }

                // On success the client takes the next queued file; when the queue is empty the
                // client is disposed, and disposing the last one completes the batch.
                var file = this.GetNextFileForDownload();
                if (file != null)
                {
                    this.DownloadFile(webClient, file);
                }
                else
                {
                    this.DisposeWebClient(webClient);

                    if (this.activeWebClients.Count == 0)
                    {
                        this.OnDownloadCompleted();
                    }
                }
            }
        }

        private void LogDownloadError(DownloadState downloadState)
        {
            Log.ErrorFormat("Error during the download of the file {0} with error: {1}", downloadState.FileInfo.src, this.ErrorMessage);
            Log.ErrorFormat("DownloadStatus of file: {0}\nlastAccess: {1}\nprogress: {2} %\nbytes: {3}/{4}\nretry: {5}", 
                downloadState.FileInfo.src,
                downloadState.LastAccess,
                downloadState.Progress,
                downloadState.BytesReceived,
                downloadState.TotalBytesToReceive,
                downloadState.DownloadCnt);
        }

        private void HandleDownloadProgressChanged (object sender, DownloadProgressChangedEventArgs e)
        {
            lock (this.lockObject)
            {
                var downloadState = (DownloadState)e.UserState;
                // 37 percent is stored as 0.37 for GetProgress.
                this.downloadProgressForFiles[downloadState.FileInfo.dst] = e.ProgressPercentage / 100.0f;
                downloadState.Progress = e.ProgressPercentage;
                downloadState.BytesReceived = e.BytesReceived;
                downloadState.TotalBytesToReceive = e.TotalBytesToReceive;
                // These fields are used only in the error log written by LogDownloadError.
                downloadState.LastAccess = DateTime.Now;
            }
        }

        public event EventHandler DownloadCompletedEvent;

        private void OnDownloadCompleted ()
        {
            // Every caller holds lockObject, so handlers that run afterwards see IsFinished
            // already set and ignore further callbacks.
            this.IsFinished = true;
            var handler = this.DownloadCompletedEvent;
            if (handler != null)
            {
                // Subscribers are invoked through the provider's dispatcher rather than on the
                // thread that ran this callback.
                this.unityProvider.Dispatcher.Dispatch(() => handler(this, EventArgs.Empty));
            }
        }
    }
}
