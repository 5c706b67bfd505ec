using System;
using System.Threading;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ICSharpCode.SharpZipLib.Zip;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Utils;
using Lorsavo.MagicLens.Core.Utils.Extensions;

namespace Lorsavo.MagicLens.Project
{
  public class MagicLensDownload : MonoBehaviourWithLogger {

    /// <summary>
    /// Scene to be loaded after the download is complete.
    /// </summary>
    [SerializeField]
    private string magicLensScene;

    /// <summary>
    /// Fillbar of the progress circle.
    /// </summary>
    [SerializeField]
    private Image progressCircle;

    /// <summary>
    /// Text displaying the progress value.
    /// </summary>
    [SerializeField]
    private Text progressText;

    /// <summary>
    /// Text displaying additional information like a download error.
    /// </summary>
    [SerializeField]
    private Text statusText;

    /// <summary>
    /// Header text of the progress circle.
    /// </summary>
    [SerializeField]
    private Text headerText;

    /// <summary>
    /// Variable for the name of the file to prevent a second download when the download is complete.
    /// </summary>
    private const string DownloadCompleteName = "download-complete";
    private const string InstalledVersionName = "installed-version";
    
    /// <summary>
    /// Url for the zip file containing all text files.
    /// </summary>
    [SerializeField]
    private string serverContentUrl = "http://content-host.example/public/content.zip";

    /// <summary>
    /// Text to be displayed while downloading the file.
    /// </summary>
    [SerializeField]
    private string downloadMessage = "Download MagicLens Content";

    /// <summary>
    /// Text to be displayed while extracting the file.
    /// </summary>
    [SerializeField]
    private string extractionMessage = "Extract MagicLens Content";

    /// <summary>
    /// Percentage of the download in relationship to the extraction.
    /// </summary>
    [SerializeField]
    [Range(0f, 1f)]
    private float downloadProgress = 0.6f;

    /// <summary>
    /// Starts the download if the content is missing or outdated, otherwise loads the scene.
    /// </summary>
    private void Awake()
    {
      Log.InfoFormat("Version {0}", Application.version);

      // Content is downloaded only on Android and in the editor. All other platforms load the
      // scene at once.
      if (Application.platform != RuntimePlatform.Android && !Application.isEditor)
      {
        EnableMagicLens();
        return;
      }

      // A missing key reads as 0 or empty, so a first run downloads. A new app version also
      // triggers a fresh download, even after a completed one.
      if (!(PlayerPrefs.GetInt(DownloadCompleteName) == 1 && PlayerPrefs.GetString(InstalledVersionName) == Application.version))
      {
        StartCoroutine(DownloadContentAsync());
      }
      else
      {
        EnableMagicLens();
      }
    }

    /// <summary>
    /// Downloads the content and extracts it to the persistent data path.
    /// </summary>
    private IEnumerator DownloadContentAsync()
    {
      Log.Info("Download content");

      // reset progress
      progressText.text = "0";
      headerText.text = downloadMessage;

      // download content
      var wwwLoader = new WWW(serverContentUrl);

      while (!wwwLoader.isDone)
      {
        // The download fills only the first downloadProgress part of the bar. With 0.6, a
        // half-finished download shows 0.3.
        SetProgress(wwwLoader.progress * downloadProgress);
        yield return null;
      }

      // check if download was successfull
      if (wwwLoader.error != null)
      {
        statusText.text = "Download error: " + wwwLoader.error;
        Log.Error("Error downloading file: " + wwwLoader.error);
        wwwLoader.Dispose();
        // On a download error the scene is not loaded, so the error text stays on screen.
        yield break;
      }

      Log.Info("Download completed");
      Log.InfoFormat("Unpack data to {0}", Application.persistentDataPath);
      headerText.text = extractionMessage;

      // The whole archive is held in memory while a background thread extracts it.
      var unpacker = new UnpackingThread(wwwLoader.bytes, Application.persistentDataPath);

      // wait while the archive files are being extracted
      while (!unpacker.IsFinished)
      {
        // Extraction fills the rest of the bar. With 0.6, half-extracted shows 0.5 * 0.4 + 0.6 =
        // 0.8.
        float progress = unpacker.Progress * (1f - downloadProgress) + downloadProgress;
        SetProgress(progress);
        yield return null;
      }

      // SetProgress last time to ensure that the circle is displayed with 100 before ending the unpacking progress
      SetProgress(1);

      // Join thread to check for errors
      unpacker.Join();
      wwwLoader.Dispose();

      // After an extraction error the scene still loads, but the flags are not stored, so the next
      // start downloads again.
      if (unpacker.HasError)
      {
        statusText.text = "Download error: " + unpacker.Error.ToString();
        Log.Error("Error unzipping directory: " + unpacker.Error.ToString());
      }
      else
      {
        Log.Info("Successfully synchronized the content");

        // store values to prevent another download process
        PlayerPrefs.SetInt(DownloadCompleteName, 1);
        // The version is stored with the flag, so an app update invalidates the content.
        PlayerPrefs.SetString(InstalledVersionName, Application.version);
      }

      // Enable Loading of Encyclopedia
      EnableMagicLens();
    }

    private void EnableMagicLens()
    {
      // Disable UI
      gameObject.SetActive(false);

      // Loade encyclopedia scene
      SceneManager.LoadScene(magicLensScene);
    }

    /// <summary>
    /// Set the fillbar and percentage text according to the progress.
    /// </summary>
    /// <param name="progress"> Value between 0 and 1 which shows the download progress. </param>
    private void SetProgress(float progress)
    {
      progressCircle.fillAmount = progress;
      // Whole percent with no decimals. For example, 0.456 shows as 46.
      progressText.text = String.Format("{0:###}", progress * 100);
    }

    private class UnpackingThread
    {
      private Thread thread;

      private byte[] zippedData;
      private string outputPath;

      private float progress;
      private bool isFinished;
      private Exception error;

      public UnpackingThread(byte[] zippedData, string outputPath)
      {
        this.zippedData = zippedData;
        this.outputPath = outputPath;

        // Extraction starts in the constructor. The coroutine only polls IsFinished and Progress.
        thread = new Thread(UnpackContent);
        thread.Start();
      }

      public bool IsFinished { get { return isFinished; } }
      public bool HasError { get { return error != null; } }
      public float Progress { get { return progress; } }
      public Exception Error { get { return error; } }

      private void UnpackContent()
      {
        try
        {
          using (var zipMem = new MemoryStream(zippedData))
          using (var zipFile = new ZipFile(zipMem))
          {
            // The first pass sums the uncompressed sizes, which becomes the progress denominator
            // for the second pass.
            long totalZipSize = 0;
            long zipSize = 0;

            foreach (ZipEntry zipEntry in zipFile)
            {
              totalZipSize += zipEntry.Size;
            }

            foreach (ZipEntry zipEntry in zipFile)
            {
              var targetPath = Path.GetFullPath(PathUtils.CombinePathForward(outputPath, zipEntry.Name));
              // Any entry that resolves outside the output folder stops the whole extraction. The
              // trailing separator keeps a sibling folder whose name starts with the same text
              // from passing.
              if (!targetPath.StartsWith(Path.GetFullPath(outputPath).TrimEnd('/', '\\') + Path.DirectorySeparatorChar, StringComparison.Ordinal))
              {
                // Files written before this entry stay on disk.
                throw new IOException("Entry outside the content folder: " + zipEntry.Name);
              }
              // Also runs for directory entries, so empty folders in the archive are created.
              Directory.CreateDirectory(Path.GetDirectoryName(targetPath));

              if (zipEntry.IsFile)
              {
                using (var zipFileStream = zipFile.GetInputStream(zipEntry))
                using (var outputStream = new FileStream(targetPath, FileMode.Create))
                {
                  zipFileStream.CopyTo(outputStream);
                }
              }

              // Directory entries add their size of 0, so only file bytes move the progress.
              zipSize += zipEntry.Size;
              progress = (float)zipSize / totalZipSize;
            }
          }
        }
        catch (Exception e)
        {
          error = e;
        }
        finally
        {
          // Set in finally, so the polling loop ends even when extraction throws.
          isFinished = true;
        }
      }

      public void Join()
      {
        // Called after IsFinished is true, so the join waits only for the thread to exit. The
        // reference is cleared, so a second call does nothing.
        if (thread != null && thread.IsAlive)
        {
          thread.Join();
          thread = null;
        }
      }
    }
  }
}
