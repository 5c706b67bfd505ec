/*
 * Maps a file name or resource id to a FileType by its extension alone, compared without regard to
 * case.
 */
using System.IO;

namespace Lorsavo.MagicLens.Core.Utils
{
    /// <summary>
    /// Classifies files by the extension of their name or resource id.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// The kinds of files the app shows; the callers use two spellings for some kinds.
        /// </summary>
        public enum FileType
        {
            Unknown = 0,
            Image = 1,
            /// <summary>
            /// These aliases share the value of Image, so comparing or switching on either name
            /// gives the same result; converting such a value to text may give either name.
            /// </summary>
            PICTURE = Image,
            Video = 2,
            VIDEO = Video,
            PDF = 3,
            Word = 4,
            Excel = 5,
            PPT = 6,
            WebView = 7,
            Dae = 8,
            Unity = 9
        }

        public static FileType GetFileType(string nameOrResourceId)
        {
            // A null argument becomes empty. GetExtension returns the part from the last dot, so
            // "scene.backup.PNG" gives ".png" after lowering and maps to Image, while a name
            // without a dot gives an empty string and falls to Unknown.
            switch (Path.GetExtension(nameOrResourceId ?? string.Empty).ToLowerInvariant())
            {
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".gif":
                case ".bmp":
                case ".tga":
                    return FileType.Image;
                case ".mp4":
                case ".m4v":
                case ".mov":
                case ".avi":
                    return FileType.Video;
                case ".pdf":
                    return FileType.PDF;
                case ".doc":
                case ".docx":
                    return FileType.Word;
                case ".xls":
                case ".xlsx":
                    return FileType.Excel;
                case ".ppt":
                case ".pptx":
                    return FileType.PPT;
                case ".html":
                case ".htm":
                    return FileType.WebView;
                case ".dae":
                    return FileType.Dae;
                case ".unity3d":
                    return FileType.Unity;
                default:
                    return FileType.Unknown;
            }
        }
    }
}
