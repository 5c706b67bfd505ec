// Stand-in for the Unity engine (UnityEngine.Input): keys pressed by the host (EngineHost.PressKey) are down during the
// next frame and up during the frame after.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        private static readonly object keyLock = new object();
        private static HashSet<KeyCode> pressedKeys = new HashSet<KeyCode>();
        private static HashSet<KeyCode> downKeys = new HashSet<KeyCode>();
        private static HashSet<KeyCode> upKeys = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key)
        {
            return downKeys.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return upKeys.Contains(key);
        }

        /// <summary>No key is down or up for the rest of this frame.</summary>
        public static void ResetInputAxes()
        {
            lock (keyLock)
            {
                downKeys = new HashSet<KeyCode>();
                upKeys = new HashSet<KeyCode>();
            }
        }

        internal static void PressKey(KeyCode key)
        {
            lock (keyLock)
            {
                pressedKeys.Add(key);
            }
        }

        // At frame start: last frame's down keys go up, keys pressed since go down.
        internal static void BeginFrameKeys()
        {
            lock (keyLock)
            {
                upKeys = downKeys;
                downKeys = pressedKeys;
                pressedKeys = new HashSet<KeyCode>();
            }
        }

        internal static void ResetKeys()
        {
            lock (keyLock)
            {
                pressedKeys = new HashSet<KeyCode>();
                downKeys = new HashSet<KeyCode>();
                upKeys = new HashSet<KeyCode>();
            }
        }
    }
}
