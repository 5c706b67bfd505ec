/*
 * Reports the app's version string as set in Unity's player settings.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.Core.SystemUtils
{
    public class DeviceInfo : IDeviceInfo
    {
        public string BundleVersionShort
        {
            get { return Application.version; }
        }
    }
}
