/*
 * Captures a screenshot and passes its file path to the native share call. The stored coroutine
 * lets only one capture-and-share run at a time, and clearing it at the end allows the next call.
 */
using System.Collections;
using System.IO;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;

public class TestShareButton : MonoBehaviourWithLogger
{
    private Coroutine coroutine;
    public void ShareScreenShot()
    {
        if (coroutine == null)
        {
            coroutine = StartCoroutine(TakeScreenShotAndShare());
        }

    }
        
    

    private IEnumerator TakeScreenShotAndShare()
    {


        var screenshotPath = Path.Combine(Application.persistentDataPath, "screenshot.png");

        // The old file is deleted so the polling below can only detect the new capture.
        if (File.Exists(screenshotPath))
        {
            File.Delete(screenshotPath);
            
        }

        ScreenCapture.CaptureScreenshot("screenshot.png");

        // Polls for up to 100 frames; i is the number of frames waited minus one, so "Created
        // screenshot (0)" means the file appeared after one frame. Sharing runs after the loop
        // either way.
        for (int i = 0; i < 100; ++i)
        {
            yield return null;
            if (File.Exists(screenshotPath))
            {
                Log.Debug(string.Format("Created screenshot ({0})", i));
                break;
            }
        }
        
        NativeShare.ShareImage(screenshotPath, string.Empty, "Share with App: ");

        coroutine = null;

    }

}
