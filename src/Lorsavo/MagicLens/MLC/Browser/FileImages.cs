using System;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Browser
{
    /// <summary>
    /// Defines the images used by the FileBrowser.
    /// </summary>
    [Serializable]
    public struct FileImages
    {
        /// <summary>
        /// Gets, the sprite for the "folder" icon.
        /// </summary>
        public Sprite Directory;
        
        /// <summary>
        /// Gets, the sprite for the "powerpoint" icon.
        /// </summary>
        public Sprite Ppt;

        /// <summary>
        /// Gets, the sprite for the "pdf" icon.
        /// </summary>
        public Sprite Pdf;

        /// <summary>
        /// Gets, the sprite for the "image" icon.
        /// </summary>
        public Sprite Picture;

        /// <summary>
        /// Gets, the sprite for the "Video" icon
        /// </summary>
        public Sprite Video;
    }
}
