/*
 * Maps the running Unity platform to a name string.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
  public class DeploymentPlatform
  {
    private static readonly Core.Logger.ILogger Log = Core.Logger.LoggerFactory.GetLoggerForClass();
    /// <summary>
    /// The editor check comes first, so the editor yields Editor whatever the build target. Only
    /// Android, iPhone and Windows players are mapped. Any other platform logs an error and returns
    /// null, which callers must handle.
    /// </summary>
    public static string GetPlatformName()
    {
      if (Application.isEditor) {
        return "Editor";
      }
      if (Application.platform == RuntimePlatform.Android) {
        return "Android";
      } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
        return "iOS";
      }
      if (Application.platform == RuntimePlatform.WindowsPlayer) {
        return "Windows";
      }
      Log.ErrorFormat("Unknown platform {0}", Application.platform);
      return null;
    }
  }
}
