/*
 * Fetches the signed-in user's folder and file listing from the deployment service, mirrors those
 * files into a per-user local folder and deletes whatever the listing no longer contains.
 * StartGetUserFiles sets the local root and starts the GetUserFiles coroutine. The parsed result
 * is cached in foldersCache and announced through UserFilesInfoFinishedEvent. When folders
 * arrived, StructToList flattens them into source/destination pairs that StartSync hands to a
 * DownloadManager. When downloads finish, the service prunes stale local files, folders and
 * inactive users, then raises SyncCompletedEvent; that event also fires straight away when the
 * request fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.Repository;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using Lorsavo.MagicLens.MLC.Authorization;

namespace Lorsavo.MagicLens.MLC.Authorization {

   //---------------------------------------------------------------
   // class UserFolder
   [Serializable]
   public class UserFolder {
      public int id;
      public string name;
      public string platform;
      /// <summary>
      /// Id of the containing folder; getFolderPath stops climbing once it reaches a value of zero
      /// or less, and GetFolderByParent(0) treats zero as the top level.
      /// </summary>
      public int parentId;
      /// <summary>
      /// Files directly inside this folder; StructToList expects it to be present, while
      /// GetObjectOfFolder tolerates null.
      /// </summary>
      public UserFile[] Assets;
   }
   //---------------------------------------------------------------
   // class UserFile
   [Serializable]
   public class UserFile {
      public int id;
      public string name;
      public string uuid;
      public string mimeType;
      public string extension;

      public string fileToken;
      public string languageCode;
      public int userId;
      public int filebrowserFolderId;
      /// <summary>
      /// basePath plus fileName form the server URL under /resource/static/, whereas name plus
      /// extension form the local file name, so the two can differ.
      /// </summary>
      public string basePath;
      public string fileName;
      /// <summary>
      /// hashMd5 and fileSize become the destination checks on each FileSrcDst built in
      /// StructToList.
      /// </summary>
      public string hashMd5;
      public long fileSize;

   }
   //---------------------------------------------------------------
   // class UserFilesResponse
   public class UserFilesResponse {
      public UserFolder[] result;
      /// <summary>
      /// -1 is set locally when the body cannot be parsed, and 1 marks a server error whose text is
      /// in msg; a body without a code field parses as 0 and counts as success.
      /// </summary>
      public int code;
      public string msg;
   }
   
   //---------------------------------------------------------------
   // class UserFilesRequestEventArgs
   public class UserFilesRequestEventArgs : EventArgs {
      public UserFilesRequestStatus Status { get; set; }
      public UserFolder[] Folders { get; set; }
   }
   
   //---------------------------------------------------------------
   // UserFileService
   public class UserFileService {

      /// <summary>
      /// Raised once per request, on success or failure, carrying the folders or null.
      /// </summary>
      public event EventHandler<UserFilesRequestEventArgs> UserFilesInfoFinishedEvent;
      /// <summary>
      /// Raised through the unity dispatcher after downloads and cleanup finish, or right after a
      /// failed request without any download.
      /// </summary>
      public event EventHandler SyncCompletedEvent;

      private const string ContentType = "application/json";
      private int RequestTimeoutInSeconds = 15;

      private WWW userFilesRequest;
      private IUnityProvider unityProvider;
      private IMagicLensSetup magicLensSetup;
      private DownloadManager downloadManager = null;

      private string localRootPathCurrentUser;
      private string localRootPathAllUsers;
      /// <summary>
      /// Relative file paths (e.g. /docs/a.png) and folder paths (e.g. /docs) from the latest
      /// StructToList call; DeleteUnusedUserDataCurrent deletes every local entry not listed here,
      /// so these must be filled before cleanup runs.
      /// </summary>
      private List<string>  downloadedResourceIdsFiles = new List<string>();
      private List<string>  downloadedResourceIdsDirs = new List<string>();
      /// <summary>
      /// Folders from the last successful response, set before listeners are notified so they can
      /// call LoadFileSystemObject; null after a failure.
      /// </summary>
      private UserFolder[] foldersCache = null;
      private string username;
      private readonly AuthenticationService authService;

      public UserFileService(IUnityProvider unityProvider, IMagicLensSetup magicLensSetup, AuthenticationService authService)
      {
         this.authService = authService;
         this.unityProvider = unityProvider;
         this.magicLensSetup = magicLensSetup;
      }

      //---------------------------------------------------------------
      private void Initialize()
      {
         // Creates the download manager only once, so later syncs reuse it and its event
         // subscription.
         if (downloadManager != null) {
            return;
         }
         const int parallelTransfers = 2;
         downloadManager = new DownloadManager(unityProvider, magicLensSetup.ProjectSettings.ServiceLocation, parallelTransfers);
      }

      //---------------------------------------------------------------
      private void OnUserFilesRequestFinished(UserFilesRequestStatus status, UserFolder[] folders)
      {
         // Copies the delegate so a handler removed concurrently cannot null it between the check
         // and the call.
         var handler = UserFilesInfoFinishedEvent;
         if (handler != null) {
            var args = new UserFilesRequestEventArgs();
            args.Status = status;
            args.Folders = folders;
            handler(this, args);
         }

         // Null folders means the request failed or returned no result, so no download runs and
         // sync completion is reported immediately.
         if (folders != null) {
            StartSync(folders);
         }
         else {
            OnSyncCompleted();
         }
      }

      //---------------------------------------------------------------
      private void OnSyncCompleted()
      {
         var handler = SyncCompletedEvent;
          if (handler != null)
          {
              // The event is queued on unityProvider.Dispatcher instead of being raised inline, so
              // handlers run whenever the dispatcher processes it.
              unityProvider.Dispatcher.Dispatch(() =>
              {
                  handler(this, EventArgs.Empty);
              });
          }
      }

        //---------------------------------------------------------------
        private UserFilesResponse GetUserFilesResponse(string response)
      {
         UserFilesResponse userResponse;
         try {
            // A null parse result and any parse exception both yield a response with code -1,
            // which GetUserFiles treats as failure.
            userResponse = JsonUtility.FromJson<UserFilesResponse>(response) ?? new UserFilesResponse { code = -1 };
         }
         catch (Exception ex) {
            userResponse = new UserFilesResponse();
            userResponse.code = -1;
            log.Error("Error parsing JSON response: " + ex.Message);
         }
         return userResponse;
      }

      //---------------------------------------------------------------
      public void StartGetUserFiles(string token, int experienceId, string localRootPath, string username)
      {
          this.username = username;
          // Example: localRootPath /data and username bob give /data/home/bob; a name such as ..
          // resolves to /data, fails IsInsideFolder and throws before any folder is created.
          localRootPathAllUsers = localRootPath + "/home";
          string userRootPath = localRootPathAllUsers + "/" + GetLegalFileName(username);
          if (!IsInsideFolder(localRootPathAllUsers, userRootPath)) {
             throw new ArgumentException("User name does not denote a folder below the home folder", "username");
          }
          localRootPathCurrentUser = userRootPath;
          Directory.CreateDirectory(localRootPathCurrentUser);
          // Results arrive later through the two events, not from this call.
          unityProvider.StartCoroutine(GetUserFiles(token, experienceId));
      }

      private string GetPlatformName() {
         return DeploymentPlatform.GetPlatformName();
      }

      //---------------------------------------------------------------
      private static bool IsInsideFolder(string baseFolder, string path) {
         // Appending a separator to the resolved base means /data/home2/x is not accepted as
         // inside /data/home; the comparison is ordinal and so case-sensitive.
         string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
         string fullPath = Path.GetFullPath(path);
         return fullPath.StartsWith(fullBase, StringComparison.Ordinal);
      }

      //---------------------------------------------------------------
      private IEnumerator GetUserFiles(string token, int experienceId)
      {
         Dictionary<string, string> headers = new Dictionary<string, string>();
         headers.Add("Content-Type", ContentType);
         headers.Add("token", token);

         string serverPath = magicLensSetup.ProjectSettings.ServiceLocation +
             "/deployment/getUserFiles/" + experienceId + "?platform=" + GetPlatformName();
         log.Info("User files url = " + serverPath);

         // A request with headers and no body; the loop polls once per frame and gives up after
         // RequestTimeoutInSeconds of Time.time, which is scaled game time.
         userFilesRequest = new WWW(serverPath, null, headers);
         float startTime = Time.time;
         while (!userFilesRequest.isDone) {
            if (Time.time - startTime > RequestTimeoutInSeconds) {
               log.ErrorFormat("Request time-out: {0} s", RequestTimeoutInSeconds);
               OnUserFilesRequestFinished(UserFilesRequestStatus.NOk, null);
               userFilesRequest.Dispose();
               yield break;
            }

            yield return null;
         }

         UserFilesResponse response = GetUserFilesResponse(userFilesRequest.text);

         // Success needs both no transport error and a parsed response; the two failure branches
         // differ only in what they log.
         if (string.IsNullOrEmpty(userFilesRequest.error) && response.code != -1) {
            foldersCache = response.result;
            OnUserFilesRequestFinished(UserFilesRequestStatus.OK, response.result);
         }
         else {
            foldersCache = null;
            if (response.code == 1) {
               OnUserFilesRequestFinished(UserFilesRequestStatus.NOk, null);
               log.Error(response.msg);
            }
            else {
               OnUserFilesRequestFinished(UserFilesRequestStatus.NOk, null);
               log.Error(userFilesRequest.error);
            }
         }
         userFilesRequest.Dispose();
      }

      //---------------------------------------------------------------
      private UserFolder getFolderById(UserFolder[] folders, int id) {
         foreach (var folder in folders) {
            if (folder.id == id) {
               return folder;
            }
         }
         return null;
      }

      //---------------------------------------------------------------
      private string getFolderPath(UserFolder[] folders, int id) {
         // Walks parentId links upward, prepending each name, and returns null if any id in the
         // chain is missing. Example: folder 5 docs with parent 1 root (whose parent is 0) gives
         // /root/docs.
         string path = string.Empty;
         do {
            UserFolder folder = getFolderById(folders, id);
            if (folder == null) {
               return null;
            }
            path = "/" + folder.name + path;
            id = folder.parentId;
         } while (id > 0);
         return path;
      }

      //---------------------------------------------------------------
      public FileSrcDst[] StructToList(UserFolder[] folders, string serverBasePath) {

         // Cleared so only the current listing protects local entries from deletion.
         downloadedResourceIdsFiles.Clear();
         downloadedResourceIdsDirs.Clear();

         List<FileSrcDst> listFilesSrcDst = new List<FileSrcDst>();

         for (int i = 0; i < folders.Length; i++) {
            string dirPath = getFolderPath(folders, folders[i].id);
            if (dirPath == null) {
               continue;
            }

            // Drops the empty entry before the leading slash and the top-level folder name:
            // /root/docs becomes /docs, while a top-level folder becomes an empty path, so its
            // files land directly in the user root and it adds nothing to the directory list.
            List<string> splittedPath = new List<string>(dirPath.Trim().Split(new char[] { '/' }));
            splittedPath.RemoveAt(0);
            splittedPath.RemoveAt(0);
            if (splittedPath.Count > 0) {
               dirPath = "/" + string.Join("/", splittedPath.ToArray());
               downloadedResourceIdsDirs.Add(dirPath);
            } else {
               dirPath = string.Empty;
            }


            for (int j = 0; j < folders[i].Assets.Length; j++) {
               UserFile file = folders[i].Assets[j];

               Debug.Log(file.basePath+file.fileName +"->"+ file.fileSize+" "+file.hashMd5+" F="+ file.name + file.extension);

               // The destination is relative here; StartSync prefixes the user root.
               var srcUri = new Uri(serverBasePath + "/resource/static/" + file.basePath + file.fileName);
               var dstpath = dirPath +"/"+file.name+file.extension;

               downloadedResourceIdsFiles.Add(dstpath);

               var fileSrcDst = new FileSrcDst(srcUri, dstpath);
               fileSrcDst.setCheckDestMd5(file.hashMd5);
               fileSrcDst.setCheckDestFileSize(file.fileSize);

               listFilesSrcDst.Add(fileSrcDst);
            }
         }

         return listFilesSrcDst.ToArray();
      }

      //---------------------------------------------------------------
      private void StartSync(UserFolder[] folders) {
         if (downloadManager == null) {
            Initialize();
         }

         Debug.LogWarning("File download to root: " + localRootPathCurrentUser);

         FileSrcDst[] files = StructToList(folders, magicLensSetup.ProjectSettings.ServiceLocation);

         List<FileSrcDst> filesWithRoot = new List<FileSrcDst>();
         foreach (var file in files) {
            // Checked again after joining because folder and file names come from the server; a
            // name with .. segments could resolve outside the user root, so that entry is logged
            // and skipped.
            string localPath = localRootPathCurrentUser + file.dst;
            if (!IsInsideFolder(localRootPathCurrentUser, localPath)) {
               log.Error("Skipping user file outside of user folder: " + file.dst);
               continue;
            }
            // A new pair is built with the rooted path, copying only the checks active on the
            // relative entry.
            var fileSrcDst = new FileSrcDst(file.src, localPath);
            if (file.isCheckDestMd5Active())
            {
               fileSrcDst.setCheckDestMd5(file.HashMd5);
            }
            if (file.isCheckDestFileSizeActive())
            {
                fileSrcDst.setCheckDestFileSize(file.FileSize);
            }
            filesWithRoot.Add(fileSrcDst);
         }

         // Removing before adding keeps exactly one subscription across repeated syncs.
         downloadManager.DownloadCompletedEvent -= HandleUserFilesDownloadCompletedEvent;
         downloadManager.DownloadCompletedEvent += HandleUserFilesDownloadCompletedEvent;
         downloadManager.Download(filesWithRoot);
      }

      //---------------------------------------------------------------
      private void HandleUserFilesDownloadCompletedEvent(object sender, EventArgs e) {
         // Unsubscribes first so the handler runs once per sync, then prunes this user's folder,
         // removes inactive users and reports completion, in that order.
         downloadManager.DownloadCompletedEvent -= HandleUserFilesDownloadCompletedEvent;
         DeleteUnusedUserDataCurrent();
         CleanupUnusedUserDataAll();
         OnSyncCompleted();
      }

      //---------------------------------------------------------------
      private void DeleteUnusedUserDataCurrent()
      {
         // Paths are compared as strings relative to the user root: /data/home/bob/docs/a.png
         // becomes /docs/a.png and is kept only if StructToList listed that exact string.
         List<string> localFiles = new List<string>(Directory.GetFiles(localRootPathCurrentUser, "*", SearchOption.AllDirectories));
         localFiles.Sort();

         foreach (string dstLocalFile in localFiles)
         {
            string fileShort = dstLocalFile.Substring(localRootPathCurrentUser.Length);
            if (!downloadedResourceIdsFiles.Contains(fileShort))
            {
               Debug.LogWarning("User files cleanup:"+dstLocalFile);
               File.Delete(dstLocalFile);
            }
         }

         // Reverse ordinal order visits deeper paths before their parents, e.g. /docs/sub before
         // /docs; deletion is recursive, so a stale folder goes with its contents.
         List<string> localDir = new List<string>(Directory.GetDirectories(localRootPathCurrentUser, "*", SearchOption.AllDirectories));
         localDir.Sort();
         localDir.Reverse();
         //cleanup all obsolete directories
         foreach (string dstLocalDir in localDir)
         {
            string dirShort = dstLocalDir.Substring(localRootPathCurrentUser.Length);
            if (!downloadedResourceIdsDirs.Contains(dirShort))
            {
               Debug.LogWarning("User files cleanup (dir):" + dstLocalDir);
               Directory.Delete(dstLocalDir, true);
            }
         }
      }

      private string GetLegalFileName(string str)
      {
         //special characters should be handled, but this could deviate from the name on the server and might result in the duplication of precached content
         return str;
      }

      //---------------------------------------------------------------
      public void CleanupUnusedUserDataAll()
      {
         // Every folder under home is treated as a user name; any whose last login from
         // authService lies more than 7 days before now is deleted recursively.
         DateTime now = System.DateTime.Now;
         string[] localUsers = Directory.GetDirectories(localRootPathAllUsers);
         foreach (string user in localUsers)
         {
            string username = Path.GetFileName(user); 
            DateTime lastLogin = authService.GetLastLoginTimeForUser(username);
            if ((now - lastLogin).TotalDays > 7)//remove inactive users
            {
               UnityEngine.Debug.LogWarning("Cleanup user dir (not logged in): " + user);
               Directory.Delete(user, true);
            }
         }
      }

      private List<UserFolder> GetFolderByParent(int parentId)
      {
         // Returns the cached folders whose parentId matches, or an empty list when there is no
         // cache.
         List<UserFolder> folders = new List<UserFolder>();
         if (foldersCache == null)
         {
            return folders;
         }
         foreach (UserFolder folder in foldersCache)
         {
            if (folder.parentId == parentId)
            {
               folders.Add(folder);
            }
         }
         return folders;
      }

        private FileSystemObject GetObjectOfFolder(string path, UserFolder currentFolder, FileSystemObject parentObject)
        {
            // Builds one folder node and recurses into cached folders whose parent is this
            // folder's id, or 0 when currentFolder is null. Then it adds one file node per asset,
            // named path/name+extension.
            FileSystemObject root = new FileSystemObject(path, path, FileSystemObject.FileSystemType.Folder, parentObject);
            List<UserFolder> folders = GetFolderByParent(currentFolder != null ? currentFolder.id : 0);
            foreach (UserFolder folder in folders)
            {
                FileSystemObject childFileSystemObject = GetObjectOfFolder(path + '/' + folder.name, folder, root);
                root.AddChild(childFileSystemObject);
            }
            if (currentFolder != null && currentFolder.Assets != null)
            {
                foreach (UserFile file in currentFolder.Assets)
                {
                    string filepath = path + '/' + file.name + file.extension;
                    FileSystemObject childFileSystemObject = new FileSystemObject(filepath, filepath, FileSystemObject.FileSystemType.File, root);
                    root.AddChild(childFileSystemObject);
                }
            }
            return root;
        }

        internal IPromise<FileSystemObject> LoadFileSystemObject()
        {
            // Only the first top-level folder becomes the root; its node is labelled home while
            // child paths start at home/<username>. Resolves null when the cache holds no
            // top-level folder.
            string path = "home/" + GetLegalFileName(username);
            var folders = GetFolderByParent(0);
            if (folders.Count > 0)
            {
                FileSystemObject root = GetObjectOfFolder(path, folders[0], null);
                root.Name = "home";
                return Promise.Resolved(root);
            }
            return Promise.Resolved<FileSystemObject>(null);
        }

        private static readonly Core.Logger.ILogger log = LoggerFactory.GetLoggerForClass();
   }
}
