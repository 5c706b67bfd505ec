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


        var screenShot_path = Path.Combine(Application.persistentDataPath, "screenshot.png");

        if (File.Exists(screenShot_path))
        {
            File.Delete(screenShot_path);
            
        }

        ScreenCapture.CaptureScreenshot("screenshot.png");

        for (int i = 0; i < 100; ++i)
        {
            yield return null;
            if (File.Exists(screenShot_path))
            {
                Log.Debug(string.Format("Created screenshot ({0})", i));
                break;
            }
        }
        
        NativeShare.ShareImage(screenShot_path, string.Empty, "Share with App: ");

        coroutine = null;

    }

}
