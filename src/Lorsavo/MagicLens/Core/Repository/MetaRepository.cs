/*
 * Resolves resource ids against an ordered list of folders and, when a leading part of an id names
 * a file, against the entries of that zip package. Every Load method hands a creation function to
 * Load, which runs it through the Unity provider's dispatcher and turns any failure into a
 * rejected promise carrying a ResourceException. The creation functions read through ReadBytes or
 * GetExistingFilePath, and both rest on GetFilePath. Writes go to the first folder, while folder
 * listings merge what every folder holds under the same id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.Utils;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Repository
{
    /// <summary>
    /// A repository over several folders laid on top of each other: an id names the file of the first folder
    /// that has it. The first folder is RootPath, where new content is written. A file inside a zip package is
    /// named by the package's id followed by the entry's path. Loads read and create their resource in the next
    /// frame, through the Unity provider's dispatcher.
    /// </summary>
    public class MetaRepository : IRepository
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private readonly IUnityProvider unityProvider;
        /// <summary>
        /// Searched in this order; index 0 is also RootPath.
        /// </summary>
        private readonly string[] folders;

        /// <param name="folders">The folders, the one that wins first.</param>
        public MetaRepository(IUnityProvider unityProvider, params string[] folders)
        {
            this.unityProvider = unityProvider;
            this.folders = folders;
        }

        public string RootPath
        {
            get { return folders[0]; }
        }

        #region Loading

        public IPromise<string> LoadText(string resourceId, bool generateMipMaps = false, bool uncompressed = false)
        {
            return Load(resourceId, () =>
            {
                // With byte-order-mark detection on, a leading BOM picks the encoding and is
                // dropped from the text; without one the bytes are read as UTF-8.
                using (var reader = new StreamReader(new MemoryStream(ReadBytes(resourceId)), Encoding.UTF8, true))
                {
                    return reader.ReadToEnd();
                }
            });
        }

        public IPromise<Sprite> LoadSprite(string resourceId, bool generateMipMaps = false, bool uncompressed = false)
        {
            return Load(resourceId, () =>
            {
                Texture2D texture = CreateTexture(resourceId, generateMipMaps);
                // The sprite spans the whole decoded texture, with its pivot at the centre.
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprite.name = resourceId;
                return sprite;
            });
        }

        public IPromise<Texture> LoadTexture(string resourceId, bool generateMipMaps = false, bool uncompressed = false)
        {
            return Load<Texture>(resourceId, () => CreateTexture(resourceId, generateMipMaps));
        }

        public IPromise<Video> LoadVideo(string resourceId, bool generateMipMaps = false, bool uncompressed = false)
        {
            // The Video only keeps the path, so the file is not read here; a video must be a plain
            // file in a folder, because GetExistingFilePath never looks inside zip packages.
            return Load(resourceId, () => new Video(resourceId, GetExistingFilePath(resourceId)));
        }

        public IPromise<AssetBundleResource> LoadAssetBundle(string resourceId, bool generateMipMaps = false, bool uncompressed = false)
        {
            // Like videos, asset bundles need a real file path, so they cannot come from a zip
            // entry.
            return Load(resourceId, () => new AssetBundleResource(AssetBundle.LoadFromFile(GetExistingFilePath(resourceId))));
        }

        public Stream LoadStream(string resourceId)
        {
            // Runs on the caller's thread and throws the ResourceException directly instead of
            // rejecting a promise.
            return new MemoryStream(ReadBytes(resourceId));
        }

        private IPromise<T> Load<T>(string resourceId, Func<T> create)
        {
            // The reads happen inside the dispatched action, so a missing file shows only as a
            // rejection, never as an exception from the Load call itself.
            return Promise<T>.Create((resolve, reject) => unityProvider.Dispatcher.Dispatch(() =>
            {
                T resource;
                try
                {
                    resource = create();
                }
                catch (Exception e)
                {
                    Log.Warn("Can not load the resource " + resourceId + ": " + e.Message);
                    // IO or zip errors are wrapped so callers only ever see a ResourceException;
                    // the original message is kept in the new one.
                    reject(e is ResourceException ? e : new ResourceException("Can not load the resource " + resourceId + ": " + e.Message));
                    // Returning here keeps resolve from running after reject.
                    return;
                }
                resolve(resource);
            }));
        }

        private Texture2D CreateTexture(string resourceId, bool generateMipMaps)
        {
            // The 2x2 size is only a start: LoadImage replaces the size and the format with those
            // of the decoded image.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, generateMipMaps);
            texture.name = resourceId;
            if (!texture.LoadImage(ReadBytes(resourceId)))
            {
                // Destroyed so a failed decode leaves no orphan texture behind.
                UnityEngine.Object.Destroy(texture);
                throw new ResourceException("Not an image: " + resourceId);
            }
            return texture;
        }

        /// <summary>
        /// The bytes of the resource's file, or of the zip entry when a leading part of the id names a file.
        /// </summary>
        private byte[] ReadBytes(string resourceId)
        {
            // A plain file of that id wins over any zip package.
            string filePath = GetFilePath(resourceId);
            if (filePath != null)
            {
                return File.ReadAllBytes(filePath);
            }
            string[] segments = resourceId.Split('/');
            // Longest prefix first: for "browser/sessions/x.mls/session.json" it tries
            // "browser/sessions/x.mls" as the package and "session.json" as the entry, then
            // shorter prefixes; at least one segment always stays as the entry path.
            for (int i = segments.Length - 1; i > 0; i--)
            {
                string archivePath = GetFilePath(string.Join("/", segments, 0, i));
                if (archivePath == null)
                {
                    continue;
                }
                using (var file = File.OpenRead(archivePath))
                using (var archive = new ZipArchive(file, ZipArchiveMode.Read))
                {
                    ZipArchiveEntry entry = archive.GetEntry(string.Join("/", segments, i, segments.Length - i));
                    if (entry == null)
                    {
                        // The first prefix that is a file decides; if it lacks the entry, shorter
                        // prefixes are not tried and the id counts as missing.
                        break;
                    }
                    using (Stream entryStream = entry.Open())
                    {
                        // Copied into memory so the bytes outlive the archive and file closed by
                        // the using blocks.
                        var bytes = new MemoryStream();
                        entryStream.CopyTo(bytes);
                        return bytes.ToArray();
                    }
                }
            }
            throw new ResourceException("Resource not found: " + resourceId);
        }

        #endregion

        #region Files

        public void SaveStream(string resourceId, Stream stream)
        {
            // Always under RootPath, so a new file shadows one of the same id in a later folder.
            string filePath = Path.Combine(RootPath, resourceId);
            // Missing parent folders are created; FileMode.Create overwrites an existing file.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (var file = new FileStream(filePath, FileMode.Create))
            {
                stream.CopyTo(file);
            }
        }

        public string GetFilePath(string resourceId, bool mustExist = true, ResourceType resourceType = ResourceType.Auto)
        {
            if (string.IsNullOrEmpty(resourceId))
            {
                // Null or empty gives null even when mustExist is false.
                return null;
            }
            // a resource may be named by its path under RootPath ("<RootPath>/meetingDataForm/index.html")
            if (resourceId.StartsWith(RootPath + "/", StringComparison.Ordinal))
            {
                // With RootPath "/data", "/data/meetingDataForm/index.html" becomes
                // "meetingDataForm/index.html" and is then searched in every folder.
                resourceId = resourceId.Substring(RootPath.Length + 1);
            }
            // File.Exists is false for folders, so an id naming a folder finds no path here.
            string filePath = folders.Select(folder => Path.Combine(folder, resourceId)).FirstOrDefault(File.Exists);
            // With mustExist false a missing file gets the path SaveStream would write to.
            return filePath ?? (mustExist ? null : Path.Combine(RootPath, resourceId));
        }

        private string GetExistingFilePath(string resourceId)
        {
            string filePath = GetFilePath(resourceId);
            if (filePath == null)
            {
                // Unlike ReadBytes this has no zip fallback.
                throw new ResourceException("Resource not found: " + resourceId);
            }
            return filePath;
        }

        public IList<string> GetResourceList(string folderId, string pattern)
        {
            // A name present in several folders is listed once; ids use forward slashes and are
            // sorted ordinally. A folder found nowhere gives an empty list.
            return FolderPaths(folderId)
                .SelectMany(folder => Directory.GetFiles(folder, pattern))
                .Select(file => PathUtils.CombinePathForward(folderId, Path.GetFileName(file)))
                .Distinct()
                .OrderBy(id => id, StringComparer.Ordinal)
                .ToList();
        }

        public FileSystemObject GetFileSystemObject(string folderId, bool recursive, string nameRegex)
        {
            List<string> folderPaths = FolderPaths(folderId);
            if (folderPaths.Count == 0)
            {
                return null;
            }
            // A null nameRegex becomes an empty pattern, which matches every name.
            return CreateFolderObject(folderId, folderPaths, null, recursive, new Regex(nameRegex ?? string.Empty));
        }

        /// <summary>
        /// The folder with its entries from every layer, the first layer's entry winning for each name.
        /// </summary>
        private FileSystemObject CreateFolderObject(string folderId, List<string> folderPaths, FileSystemObject parent, bool recursive, Regex nameRegex)
        {
            // The folder node's Path is the folder's location in the first folder that has it.
            var folder = new FileSystemObject(folderId, folderPaths[0], FileSystemObject.FileSystemType.Directory, parent);
            var entries = new SortedDictionary<string, string>(StringComparer.Ordinal);
            // Folders are walked in order and ContainsKey keeps the first entry per name, so the
            // earlier folder wins; the sorted dictionary orders children by ordinal name.
            foreach (string entry in folderPaths.SelectMany(Directory.EnumerateFileSystemEntries))
            {
                string name = Path.GetFileName(entry);
                // The pattern also filters folders, so a folder whose name does not match is left
                // out with everything under it; IsMatch matches anywhere in the name unless the
                // pattern is anchored.
                if (nameRegex.IsMatch(name) && !entries.ContainsKey(name))
                {
                    entries[name] = entry;
                }
            }
            foreach (KeyValuePair<string, string> entry in entries)
            {
                string childId = PathUtils.CombinePathForward(folderId, entry.Key);
                // The winning entry decides the kind: a file in an earlier folder hides a folder
                // of the same name in a later one.
                if (Directory.Exists(entry.Value) && recursive)
                {
                    // The child folder merges that name's folders from every layer; the list is
                    // never empty, since the winning entry is one of them.
                    List<string> childPaths = folderPaths.Select(path => Path.Combine(path, entry.Key)).Where(Directory.Exists).ToList();
                    folder.AddChild(CreateFolderObject(childId, childPaths, folder, recursive, nameRegex));
                }
                else if (Directory.Exists(entry.Value))
                {
                    // Without recursion a subfolder is a node with no children.
                    folder.AddChild(new FileSystemObject(childId, entry.Value, FileSystemObject.FileSystemType.Directory, folder));
                }
                else
                {
                    // ".dae" is matched in any letter case.
                    FileSystemObject.FileSystemType type = entry.Key.EndsWith(".dae", StringComparison.OrdinalIgnoreCase)
                        ? FileSystemObject.FileSystemType.dae
                        : FileSystemObject.FileSystemType.File;
                    folder.AddChild(new FileSystemObject(childId, entry.Value, type, folder));
                }
            }
            return folder;
        }

        private List<string> FolderPaths(string folderId)
        {
            // Only the layers where the folder exists, in search order; an empty folderId gives
            // the layers' roots.
            return folders.Select(folder => Path.Combine(folder, folderId)).Where(Directory.Exists).ToList();
        }

        #endregion
    }
}
