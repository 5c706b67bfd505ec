/*
 * Applies a deployment to a content directory on a thread-pool thread. Listed files are deleted
 * from the destination, other listed files are moved from a source directory into the destination,
 * and then the source directory is removed. Synchronize stores the directories and lists in fields
 * that SynchronizeAsync later reads. Progress is guarded by a lock because the worker writes it
 * while other code reads it. When the worker ends, whether or not it succeeded, IsFinished becomes
 * true and completion is handed to the Unity provider's dispatcher. Listeners check ErrorMessage
 * for a failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Utils.Extensions;
using Lorsavo.MagicLens.Core.Utils;
using Lorsavo.MagicLens.MLC.DataFormat;
namespace Lorsavo.MagicLens.MLC
{

  public class DeploymentFileManager
  {

    private string sourceDirectory;
    private string destDirectory;

    private List<string> deleteFiles;
    private List<string> copyFiles;

    private float progress;
    private object lockObject;
    private IUnityProvider unityProvider;

    public bool IsFinished { get; private set; }

    public Exception ErrorMessage { get; private set; }

    public event EventHandler SynchronizationCompleteEvent;

    public float Progress {
      get {
        lock (lockObject) {
          return progress;
        }
      }
      set {
        lock (lockObject) {
          progress = value;
        }
      }
    }

    public DeploymentFileManager(IUnityProvider unityProvider, string destDirectory)
    {
      this.unityProvider = unityProvider;
      this.destDirectory = destDirectory;
      lockObject = new object();
    }

    public void Synchronize(string sourceDirectory, List<string> deleteFiles, List<string> copyFiles)
    {
      IsFinished = false;
      this.sourceDirectory = sourceDirectory;
      this.deleteFiles = deleteFiles;
      this.copyFiles = copyFiles;
      ThreadPool.QueueUserWorkItem(SynchronizeAsync);
    }

    public void SynchronizeAsync(object stateInfo)
    {
      try {
        // The extra job stands for removing the source directory, so Progress reaches 1 only at
        // the very end. For example, 2 deletes and 1 copy give 4 jobs and progress of 0.25, 0.5,
        // 0.75 and 1. Skipped entries still count as done.
        var totalJobs = deleteFiles.Count + copyFiles.Count + 1;
        var jobsDone = 0;

        foreach (var deleteFile in deleteFiles) {
          var deleteFilePath = PathUtils.CombinePathForward(destDirectory, deleteFile);
          // Entries whose resolved path leaves the destination, such as ones with .. segments, are
          // logged and skipped.
          if (!IsInsideDirectory(destDirectory, deleteFilePath)) {
            Log.Warn("File is outside of the content directory. Ignore: " + deleteFile);
            jobsDone++;
            Progress = ((float)jobsDone) / totalJobs;
            continue;
          }
          Log.Info("Delete file: " + deleteFilePath);
          DeleteExistingFile(deleteFilePath);
          // Removes directories that this delete left empty, but never the destination root
          // itself.
          DeleteEmptyDirectories(destDirectory, deleteFilePath);
          jobsDone++;
          Progress = ((float)jobsDone) / totalJobs;
        }
        foreach (var copyFile in copyFiles) {
          var copyFilePath = PathUtils.CombinePathForward(sourceDirectory, copyFile);
          var destFilePath = PathUtils.CombinePathForward(destDirectory, copyFile);
          destFilePath = PathUtils.Normalize(destFilePath);
          // The source path must stay within the source directory and the target within the
          // destination, or the entry is skipped.
          if (!IsInsideDirectory(sourceDirectory, copyFilePath) || !IsInsideDirectory(destDirectory, destFilePath)) {
            Log.Warn("File is outside of the content directory. Ignore: " + copyFile);
            jobsDone++;
            Progress = ((float)jobsDone) / totalJobs;
            continue;
          }
          Log.Info("Update file: " + copyFilePath);
          // Creates missing parent folders. An existing target file is deleted first and the
          // source file is removed after copying, so each entry acts as a move.
          Directory.CreateDirectory(Path.GetDirectoryName(destFilePath));
          if(File.Exists(destFilePath))
          {
            File.Delete(destFilePath);
          }
          MoveFileSync(copyFilePath, destFilePath);
          if (File.Exists(copyFilePath))
          {
            File.Delete(copyFilePath);
          }
          jobsDone++;
          Progress = ((float)jobsDone) / totalJobs;
        }
        // Deletes the source directory recursively, including anything not named in copyFiles.
        if (Directory.Exists(sourceDirectory)) {
          Directory.Delete(sourceDirectory, true);
        }
        jobsDone++;
        Progress = ((float)jobsDone) / totalJobs;
      } catch (Exception ex) {
        ErrorMessage = ex;
      } finally {
        // Runs on success and failure alike, so the completion is dispatched once per run.
        IsFinished = true;
        unityProvider.Dispatcher.Dispatch(OnSynchronizationCompleted);
      }
    }

    /// <summary>
    /// Resolves both paths to absolute form and compares prefixes ordinally, which is
    /// case-sensitive. The base gets exactly one trailing separator, so /c does not contain /c2/x,
    /// and the base itself does not count as inside. An empty base means the current directory.
    /// </summary>
    private static bool IsInsideDirectory(string baseDirectory, string path)
    {
      var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory)
        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
      var fullPath = Path.GetFullPath(path);
      return fullPath.StartsWith(basePath, StringComparison.Ordinal);
    }

    /// <summary>
    /// Copies through streams. FileMode.Create creates or truncates the target, and FileMode.Open
    /// throws if the source is missing.
    /// </summary>
    private void MoveFileSync(string sourcePath, string destPath) {
      using (var fileSource = new FileStream(sourcePath, FileMode.Open))
      using (var fileDestination = new FileStream(destPath, FileMode.Create)) {
        fileSource.CopyTo(fileDestination);
        fileDestination.Flush();
        fileDestination.Close();
        fileSource.Close();
      }
    }

    private void OnSynchronizationCompleted()
    {
      // Copying the delegate first means an unsubscribe between the null check and the call cannot
      // cause a null invocation.
      var handlers = SynchronizationCompleteEvent;
      if (handlers != null) {
        handlers(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Walks up from the deleted file's path toward the root and queues each parent, deepest first.
    /// With root /c and path /c/a/b/f.txt, it queues /c/a/b, /c/a and /c. Children are checked
    /// before their parents, and /c fails IsInsideDirectory, so the root survives.
    /// </summary>
    private void DeleteEmptyDirectories(string rootPath, string path) {
      var directoryQueue = new Queue<string>();
      while (rootPath != path && path.Length > rootPath.Length) {
        path = Path.GetDirectoryName(path);
        directoryQueue.Enqueue(path);
      }
      foreach (var directoryPath in directoryQueue) {
        if (IsInsideDirectory(rootPath, directoryPath) && IsDirectoryEmpty(directoryPath)) {
          Log.Debug("Delete empty directory: " + directoryPath);
          DeleteExistingDirectory(directoryPath);
        }
      }
    }

    /// <summary>
    /// A missing directory counts as empty. Otherwise it is empty when every file and subdirectory
    /// name starts with a dot.
    /// </summary>
    private bool IsDirectoryEmpty(string path) {
      var filesList = new List<string>();
      if (!Directory.Exists(path)) {
        return true;
      }
      filesList.AddRange(Directory.GetFiles(path));
      filesList.AddRange(Directory.GetDirectories(path));
      return ContainsOnlyHiddenFiles(filesList);
    }

    /// <summary>
    /// Returns true for an empty sequence.
    /// </summary>
    private bool ContainsOnlyHiddenFiles(IEnumerable<string> files)
    {
      foreach(var file in files) {
        var filename = Path.GetFileName(file);
        if (!filename.StartsWith(".")) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// A missing file is only logged, so it does not abort the run.
    /// </summary>
    private void DeleteExistingFile(string filePath)
    {
      if (!File.Exists(filePath)) {
        Log.Warn("File does not exists. Ignore: " + filePath);
        return;
      }
      File.Delete(filePath);
    }

    /// <summary>
    /// Deletes recursively, so the dot-named entries that IsDirectoryEmpty tolerated go with the
    /// directory.
    /// </summary>
    private void DeleteExistingDirectory(string directoryPath)
    {
      if (!Directory.Exists(directoryPath)) {
        Log.Warn("Directory does not exists. Ignore: " + directoryPath);
        return;
      }
      Directory.Delete(directoryPath, true);
    }

    private static readonly Core.Logger.ILogger Log = Core.Logger.LoggerFactory.GetLoggerForClass();
  }
}
