using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    public static class SystemInfoUtils
    {
        /// <summary>
        /// An identifier of this device that stays the same across runs.
        /// </summary>
        public static string DeviceUniqueIdentifier
        {
            get { return SystemInfo.deviceUniqueIdentifier; }
        }
    }
}
