// Stand-in for the Unity engine (UnityEngine.SystemInfo): a headless device without a graphics device.
using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.Null; } }

        public static string graphicsDeviceVersion { get { return "Null Device (headless)"; } }

        public static NPOTSupport npotSupport { get { return NPOTSupport.Full; } }

        public static bool SupportsTextureFormat(TextureFormat format) { return true; }

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }

        // Stable per machine and user, as Unity's hash of the hardware is.
        public static string deviceUniqueIdentifier
        {
            get { return Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant(); }
        }
    }
}
