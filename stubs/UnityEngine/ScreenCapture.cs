// Stand-in for the Unity engine (UnityEngine.ScreenCapture): at the end of the frame, writes a blank (opaque black)
// PNG of the screen's size to the file, a relative path being under persistentDataPath as on a device.
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            string path = Path.Combine(Application.persistentDataPath, filename);
            EngineHost.FrameEnded += Write;

            void Write()
            {
                EngineHost.FrameEnded -= Write;
                Texture2D screen = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
                screen.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
                File.WriteAllBytes(path, screen.EncodeToPNG());
            }
        }
    }
}
