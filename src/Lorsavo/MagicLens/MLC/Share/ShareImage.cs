/*
 * Shares either the current annotation's annotated screenshot, written as a PNG, or a fresh screen
 * capture through the native share sheet. Both public methods set a mode flag and start a
 * coroutine through the Unity provider, unless one is already running. The coroutine produces the
 * file, polls it each frame until its size stops changing, shares it, and records the path with
 * the session manager.
 */
using System.Collections;
using System.IO;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC.Annotation;
using Lorsavo.MagicLens.MLC.Session;
using UnityEngine;
using Logger = Lorsavo.MagicLens.Core.Logger.Logger;
using LoggerFactory = Lorsavo.MagicLens.Core.Logger.LoggerFactory;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC.Share
{
  public class ShareImage
  {
    private readonly IUnityProvider unityProvider;
    private AnnotationManager annotationManager;
    private ILocalizationManager localizationManager;
    private ITextLocalizer localizer;
    private static readonly ILogger logger = LoggerFactory.GetLoggerForClass();
    private Coroutine coroutine;
    private bool shareAnnotation;
    
    [Inject]
    protected ISessionManager sessionManager;

    public ShareImage(IUnityProvider uProvider, ILocalizationManager lManager)
    {   
      // This fills the injected sessionManager field; it can stay null, which the coroutine checks
      // before using it.
      IoCContainer.Instance.BuildUp(this);
      
      this.unityProvider = uProvider;
      this.localizationManager = lManager;
      // The localizer arrives asynchronously and is fetched again on every language change, so the
      // share subject text follows the current language.
      this.localizationManager.GetCurrentTextLocalizer().OnResolved(current => {localizer = current;});
      this.localizationManager.LanguageChangedEvent += HandleLanguageChanged;
    }

    private void HandleLanguageChanged(ILocalizationManager sender, string languageCode)
    {
      this.localizationManager.GetCurrentTextLocalizer().OnResolved(current => {localizer = current;});
    }

    public void ShareAnnotation(AnnotationManager aManager)
    {
      this.annotationManager = aManager;
      this.shareAnnotation = true;
      // Only one share runs at a time; the coroutine clears this field when it finishes, which
      // lets the next request start a new run.
      if(coroutine == null)
      {
        coroutine = unityProvider.StartCoroutine(ShareImageEnum());
      }
    }

    public void ShareScreenshot()
    {
      this.shareAnnotation = false;
      if(coroutine == null)
      {
        coroutine = unityProvider.StartCoroutine(ShareImageEnum());
      }
    }

    private IEnumerator ShareImageEnum()
    { 
      // A screen capture lands under the persistent data path, and an annotation goes to the share
      // plugin's sharable path, both under the same file name.
      string filePath = Path.Combine(Application.persistentDataPath, "imageToShare.png");
      if(shareAnnotation)
      {
        filePath = Path.Combine(NativeShare.GetSharablePath(), "imageToShare.png");
      }
      
      if(File.Exists(filePath))
      {
        File.Delete(filePath);
      }

      if(shareAnnotation)
      {
        byte[] bytes = annotationManager.CurrentAnnotation.AnnotatedScreenshot.EncodeToPNG();
        File.WriteAllBytes(filePath, bytes);
      }
      else
      {
        // The capture is written at the end of the frame, not at once, which is why the polling
        // below is needed.
        ScreenCapture.CaptureScreenshot("imageToShare.png");
      }
      
      long prevFileSize = -1;
      long currFileSize = 0;
      bool errorOccurred = false;

      // The loop checks for up to 101 frames and treats the file as complete once two checks in a
      // row see the same size. For example, sizes 0, 20480, 20480 share on the third check. A file
      // still missing on the last check is logged as an error.
      for(int i = 0, max = 100; i <= max; ++i)
      {
        if(File.Exists(filePath))
        {
          currFileSize = new FileInfo(filePath).Length;
          if(prevFileSize == currFileSize)
          {
            logger.DebugFormat(string.Format("Created image for sharing (counter {0}) {1} == FileSize: {2}", i, prevFileSize, currFileSize));
            NativeShare.ShareImage(filePath, string.Empty, localizer.GetText ("share_annotation_subject"));
            break;
          }
          prevFileSize = currFileSize;
        }
        else if(i == max)
        {
          errorOccurred = true;
          logger.Error("Image to share was not found at target path: " + filePath);
        }
        yield return null;
      }
      
      // The path is recorded whenever no missing-file error was flagged.
      if(sessionManager != null && !errorOccurred)
      {
        sessionManager.SaveSharedScreenshot(filePath);
      }

      this.coroutine = null;
      yield break;
    }
  }
}
